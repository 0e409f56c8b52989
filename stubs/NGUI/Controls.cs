/*
 * Replacement of the NGUI 2.x user-interface plug-in: the controls and their events. UICamera holds the touch
 * that the host's input describes; the host delivers a tap as SendMessage("OnClick") (OnPress, OnDrag, OnSelect,
 * OnInput likewise) on the touched object, and the components here take it as NGUI's own would: UIButtonMessage
 * and UIEventListener hand it on, UICheckbox toggles, UIInput types, UIImageButton swaps its sprite.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public ClickNotification clickNotification;
	}

	/// <summary>The touch being handled; the host fills it in before it delivers a press or drag.</summary>
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static int currentTouchID = -1;
	public static RaycastHit lastHit;
	public static Camera currentCamera;
	public static GameObject hoveredObject;

	/// <summary>Layers whose objects take events, one bit a layer.</summary>
	public int eventReceiverMask = -1;

	public static bool IsHighlighted (GameObject go) { return go != null && hoveredObject == go; }

	void Awake ()
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null) currentCamera = cam;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);

	public VoidDelegate onClick;

	void OnClick () { if (onClick != null) onClick(gameObject); }

	public static UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	public bool includeChildren = false;

	/// <summary>Sends functionName, with this object, to the target (this object when unset) and, when asked, its children.</summary>
	void OnClick ()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		if (includeChildren)
		{
			foreach (Transform t in go.GetComponentsInChildren<Transform>())
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>Tints its target on hover and press in NGUI; here it only stands on the button.</summary>
public class UIButtonColor : MonoBehaviour { }

public class UIButton : UIButtonColor
{
	/// <summary>A disabled button takes no touches: its collider is off.</summary>
	public bool isEnabled
	{
		get { Collider c = GetComponent<Collider>(); return c != null && c.enabled; }
		set { Collider c = GetComponent<Collider>(); if (c != null) c.enabled = value; }
	}
}

/// <summary>Plays a click sound in NGUI; there's no sound output here.</summary>
public class UIButtonSound : MonoBehaviour { }

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;

	void Awake () { if (target == null) target = GetComponentInChildren<UISprite>(); }
	void OnEnable () { Show(normalSprite); }
	void OnPress (bool pressed) { if (enabled) Show(pressed ? pressedSprite : normalSprite); }

	void Show (string sprite)
	{
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char Validator (string currentText, char nextChar);
	public delegate void OnSubmit (string inputString);
	public delegate void OnSelected (bool selected);

	public Validator validator;
	public OnSubmit onSubmit;
	public OnSelected onSelected;

	[SerializeField] string mText = "";

	/// <summary>The typed text; it is shown by the label under the input.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			UILabel label = GetComponentInChildren<UILabel>();
			if (label != null) label.text = mText;
		}
	}

	void OnSelect (bool isSelected) { if (onSelected != null) onSelected(isSelected); }

	/// <summary>Typed characters: backspace removes one, a line end submits, others go through the validator.</summary>
	void OnInput (string input)
	{
		string s = mText;
		foreach (char c in input)
		{
			if (c == '\b') { if (s.Length > 0) s = s.Substring(0, s.Length - 1); }
			else if (c == '\n' || c == '\r')
			{
				text = s;
				if (onSubmit != null) onSubmit(s);
				s = mText;
			}
			else
			{
				char ch = validator != null ? validator(s, c) : c;
				if (ch != 0) s += ch;
			}
		}
		text = s;
	}
}

public class UISlider : MonoBehaviour
{
	public Transform foreground;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	[SerializeField] float rawValue = 1f;

	/// <summary>0 to 1; a change is sent (functionName, the value) to eventReceiver.</summary>
	public float sliderValue
	{
		get { return rawValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == rawValue) return;
			rawValue = v;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIScrollBar : MonoBehaviour
{
	public delegate void OnScrollBarChange (UIScrollBar sb);

	public OnScrollBarChange onChange;

	[SerializeField] float mScroll = 0f;
	[SerializeField] float mSize = 1f;
	float mAlpha = 1f;

	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mScroll) return;
			mScroll = v;
			if (onChange != null) onChange(this);
		}
	}

	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }

	/// <summary>The bar's widgets fade together.</summary>
	public float alpha
	{
		get { return mAlpha; }
		set
		{
			mAlpha = Mathf.Clamp01(value);
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.alpha = mAlpha;
		}
	}

	/// <summary>Redraws the bar in NGUI; nothing is drawn here.</summary>
	public void ForceUpdate () { }
}

public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName;

	[SerializeField] bool mChecked = false;

	/// <summary>A change is sent (functionName, the new state) to eventReceiver.</summary>
	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (value == mChecked) return;
			mChecked = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnClick () { if (enabled) isChecked = !isChecked; }
}
