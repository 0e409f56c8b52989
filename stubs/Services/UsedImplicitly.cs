/*
 * Stands in for JetBrains.Annotations' UsedImplicitly, a marker for code analysis.
 */
using System;

namespace JetBrains.Annotations
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class UsedImplicitlyAttribute : Attribute
	{
	}
}
