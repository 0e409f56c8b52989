/*
 * Replacement of the NGUI 2.x user-interface plug-in: the widgets (UIWidget, UISprite and its sliced and filled
 * kinds, UITexture, UILabel), their atlas and font, UIPanel, UIDrawCall.Clipping, UIRoot and UIAnchor. Widgets hold
 * and give back what the game sets and reads; nothing is drawn. Sizes are NGUI's: a widget's relativeSize is 1x1
 * (a label's is its printed text in font units) and its transform's scale holds the pixel size.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	/// <summary>Size in the widget's own space, before its transform's scale.</summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>Where the pivot sits in the widget's rectangle: x 0 left to 1 right, y 0 top to 1 bottom.</summary>
	internal Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, (p / 3) * 0.5f);
		}
	}

	/// <summary>Sizes come from the art, which isn't loaded: nothing to fit.</summary>
	public virtual void MakePixelPerfect () { }
}

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UISlicedSprite : UISprite { }

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMaterial;
	[SerializeField] Shader mShader;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Material material { get { return mMaterial; } set { mMaterial = value; } }
	public Shader shader { get { return mShader; } set { mShader = value; } }
	public Rect uvRect { get { return mRect; } set { mRect = value; } }
}

public class UILabel : UIWidget
{
	public enum Effect { None }

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;

	/// <summary>The label's font; the font art isn't loaded, so a label with none gets a blank one.</summary>
	public UIFont font { get { if (mFont == null) mFont = gameObject.AddComponent<UIFont>(); return mFont; } }
	public string text { get { return mText; } set { mText = value ?? ""; } }
	public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }

	/// <summary>Wrapping width in pixels; 0 doesn't wrap.</summary>
	public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }

	/// <summary>The text broken into lines at spaces so that no line is wider than lineWidth.</summary>
	public string processedText
	{
		get
		{
			float glyph = UIFont.glyphWidth * transform.localScale.x;
			if (mLineWidth <= 0 || glyph <= 0f) return mText;
			int max = Mathf.Max(1, (int)(mLineWidth / glyph));
			StringBuilder sb = new StringBuilder();
			foreach (string line in mText.Split('\n'))
			{
				if (sb.Length > 0) sb.Append('\n');
				int col = 0;
				foreach (string word in line.Split(' '))
				{
					if (col > 0 && col + 1 + word.Length > max) { sb.Append('\n'); col = 0; }
					else if (col > 0) { sb.Append(' '); col++; }
					sb.Append(word);
					col += word.Length;
				}
			}
			return sb.ToString();
		}
	}

	public override Vector2 relativeSize
	{
		get
		{
			Vector2 size = UIFont.Measure(processedText, true);
			return new Vector2(Mathf.Max(size.x, 1f), Mathf.Max(size.y, 1f));
		}
	}
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;

	/// <summary>The names of the atlas's sprites; the art isn't loaded, so none unless added.</summary>
	internal System.Collections.Generic.List<string> spriteNames = new System.Collections.Generic.List<string>();
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None }

	/// <summary>Width of one character in font units (the font's height being 1).</summary>
	internal const float glyphWidth = 0.5f;

	public UIFont replacement;

	/// <summary>Width of the longest line times the line count, in font units.</summary>
	public Vector2 CalculatePrintedSize (string text, bool encoding, SymbolStyle symbolStyle)
	{
		return Measure(text, encoding);
	}

	internal static Vector2 Measure (string text, bool encoding)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		// With encoding on, [rrggbb] and [-] colour codes take no room.
		if (encoding) text = Regex.Replace(text, @"\[([0-9a-fA-F]{6}|-)\]", "");
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
		return new Vector2(longest * glyphWidth, lines.Length);
	}
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);
	[SerializeField] float mAlpha = 1f;
	bool mChanged;
	bool mChangedLastFrame;

	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }

	/// <summary>Clipped area in the panel's space: centre x, y and size z (width), w (height).</summary>
	public Vector4 clipRange { get { return mClipRange; } set { if (mClipRange != value) mChanged = true; mClipRange = value; } }
	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }
	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>Whether the clip range changed during the previous frame.</summary>
	public bool changedLastFrame { get { return mChangedLastFrame; } }

	void LateUpdate ()
	{
		mChangedLastFrame = mChanged;
		mChanged = false;
	}

	/// <summary>Offset that brings the box min..max (panel space) inside the clipped area, less the soft edges.</summary>
	public Vector3 CalculateConstrainOffset (Vector2 min, Vector2 max)
	{
		Vector2 half = new Vector2(mClipRange.z, mClipRange.w) * 0.5f;
		if (mClipping == UIDrawCall.Clipping.SoftClip) half -= mClipSoftness;
		return new Vector3(
			Constrain(min.x, max.x, mClipRange.x - half.x, mClipRange.x + half.x),
			Constrain(min.y, max.y, mClipRange.y - half.y, mClipRange.y + half.y), 0f);
	}

	static float Constrain (float min, float max, float viewMin, float viewMax)
	{
		// Content larger than the view must cover it; smaller content must stay inside it.
		if (max - min > viewMax - viewMin)
		{
			if (min > viewMin) return viewMin - min;
			if (max < viewMax) return viewMax - max;
		}
		else
		{
			if (min < viewMin) return viewMin - min;
			if (max > viewMax) return viewMax - max;
		}
		return 0f;
	}
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 0;

	/// <summary>The height the UI is laid out for: manualHeight when set, else the screen's.</summary>
	public int activeHeight { get { return manualHeight > 0 ? manualHeight : Screen.height; } }
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
}
