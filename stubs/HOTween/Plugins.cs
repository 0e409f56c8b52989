/*
 * Stands in for HOTween's plug-ins, which name how one property is tweened: PlugFloat, PlugInt,
 * PlugColor (an end value, optionally with its own ease) and PlugVector3Path (moves a Vector3
 * along the given points, piecewise straight). The Tweener does the interpolation.
 */
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		internal object endValue;
		internal EaseType? easeType;
		internal Vector3[] path;
	}

	public class PlugColor : ABSTweenPlugin
	{
		public PlugColor(Color endVal)
		{
			endValue = endVal;
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	public class PlugFloat : ABSTweenPlugin
	{
		public PlugFloat(float endVal)
		{
			endValue = endVal;
		}

		public PlugFloat(float endVal, EaseType easeType)
		{
			endValue = endVal;
			this.easeType = easeType;
		}
	}

	public class PlugInt : ABSTweenPlugin
	{
		public PlugInt(int endVal)
		{
			endValue = endVal;
		}
	}

	public class PlugVector3Path : ABSTweenPlugin
	{
		public PlugVector3Path(Vector3[] path, EaseType easeType, bool isRelative, PathType pathType)
		{
			this.path = path;
			this.easeType = easeType;
		}
	}
}
