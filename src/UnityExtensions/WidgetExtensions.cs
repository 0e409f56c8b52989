/*
 * Helpers the screens call on NGUI widgets: localized label text, label sizes, a counting label,
 * and setting a texture or sprite. Declared outside any namespace, as their callers expect.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityExtensions;

public static class WidgetExtensions
{
	/// <summary>
	/// Shows the text for key (text that is no key shows as it is), formatted with args when
	/// given; with fit the label is then shrunk to its width.
	/// </summary>
	public static void SetLocalizedText(this UILabel label, string key, bool fit = false, params object[] args)
	{
		string localized = Text.Get(key);
		label.text = (args != null && args.Length > 0) ? string.Format(localized, args) : localized;
		if (fit)
		{
			label.ConstraintSize();
		}
	}

	/// <summary>
	/// The same for the label of a button or other object.
	/// </summary>
	public static void SetLocalizedText(this GameObject go, string key, bool fit = false, params object[] args)
	{
		UILabel label = go.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.SetLocalizedText(key, fit, args);
		}
	}

	public static float GetLabelWidth(this UILabel label)
	{
		return label.relativeSize.x * label.transform.localScale.x;
	}

	public static float GetLabelHeight(this UILabel label)
	{
		return label.relativeSize.y * label.transform.localScale.y;
	}

	/// <summary>
	/// Counts the label from one number to another over duration seconds, with thousands
	/// separators.
	/// </summary>
	public static IEnumerator LerpNumber(this UILabel label, int from, int to, float duration)
	{
		for (float time = 0f; time < duration; time += Time.deltaTime)
		{
			label.text = Mathf.RoundToInt(Mathf.Lerp(from, to, time / duration)).ToString("#,0", CultureInfo.InvariantCulture);
			yield return null;
		}
		label.text = to.ToString("#,0", CultureInfo.InvariantCulture);
	}

	public static void SetTexture(this UITexture widget, Texture texture, bool pixelPerfect = true)
	{
		widget.mainTexture = texture;
		if (pixelPerfect)
		{
			widget.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Shows the named sprite; with pixelPerfect the widget takes the sprite's size, grown by
	/// padding pixels on each side.
	/// </summary>
	public static void SetSprite(this UISprite sprite, string spriteName, bool pixelPerfect = false, int padding = 0)
	{
		sprite.spriteName = spriteName;
		if (pixelPerfect)
		{
			sprite.MakePixelPerfect();
			Vector3 scale = sprite.transform.localScale;
			sprite.transform.localScale = new Vector3(scale.x + 2 * padding, scale.y + 2 * padding, scale.z);
		}
	}
}
