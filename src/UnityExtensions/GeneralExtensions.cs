/*
 * Helpers for NGUI labels and buttons: ConstraintSize shrinks a label until its text fits, and
 * SetButtonEnable turns a button on or off.
 */
using UnityEngine;

namespace UnityExtensions
{
	public static class GeneralExtensions
	{
		/// <summary>
		/// Scales the label down, keeping its proportions, until its printed text is no wider than
		/// maxWidth pixels (its lineWidth when 0) and no taller than maxHeight (no limit when 0).
		/// </summary>
		public static void ConstraintSize(this UILabel label, int maxWidth = 0, int maxHeight = 0)
		{
			if (maxWidth <= 0)
			{
				maxWidth = label.lineWidth;
			}
			Vector3 scale = label.transform.localScale;
			Vector2 size = new Vector2(label.relativeSize.x * scale.x, label.relativeSize.y * scale.y);
			float factor = 1f;
			if (maxWidth > 0 && size.x > maxWidth)
			{
				factor = maxWidth / size.x;
			}
			if (maxHeight > 0 && size.y * factor > maxHeight)
			{
				factor = maxHeight / size.y;
			}
			if (factor < 1f)
			{
				label.transform.localScale = new Vector3(scale.x * factor, scale.y * factor, scale.z);
			}
		}

		/// <summary>
		/// Fits the label of a button or other object within maxWidth the same way.
		/// </summary>
		public static void ConstraintSize(this GameObject go, int maxWidth = 0)
		{
			UILabel label = go.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.ConstraintSize(maxWidth);
			}
		}

		/// <summary>
		/// Enables or disables the button; with tint, its label takes the colour given for that
		/// state, where one is given.
		/// </summary>
		public static void SetButtonEnable(this UIButton button, bool enable, bool tint = false, Color enabledColor = default(Color), Color disabledColor = default(Color))
		{
			button.isEnabled = enable;
			Color color = enable ? enabledColor : disabledColor;
			UILabel label = button.GetComponentInChildren<UILabel>();
			if (tint && label != null && color != default(Color))
			{
				label.color = color;
			}
		}

		/// <summary>
		/// Enables or disables the object's button; an enabled button shows spriteName when given.
		/// </summary>
		public static void SetButtonEnable(this GameObject go, bool enable, string spriteName = null)
		{
			if (go == null)
			{
				return;
			}
			UIButton button = go.GetComponentInChildren<UIButton>();
			if (button != null)
			{
				button.isEnabled = enable;
			}
			UISprite sprite = go.GetComponentInChildren<UISprite>();
			if (enable && sprite != null && !string.IsNullOrEmpty(spriteName))
			{
				sprite.spriteName = spriteName;
			}
		}
	}
}
