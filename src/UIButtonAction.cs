using UnityEngine;

using UnityExtensions;

/// <summary>
/// Turns a chosen UI input event into a SendMessage call. Each handler checks enabled and
/// m_trigger; Send then raises OnButtonClicked and sends m_functionName to m_target, or to every
/// object under it, passing this button's object as the argument.
/// </summary>
public class UIButtonAction : MonoBehaviour
{
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        OnDoubleClick,
    }

    #region events

    public static GalnovoAction OnButtonClicked;

    #endregion

    #region member variables

    public GameObject m_target;
    public string m_functionName;
    public Trigger m_trigger;
    public bool m_includeChildren;

    #endregion

    #region local variables

    bool m_started = false;
    bool m_highlighted = false;

    #endregion

    #region Unity lifecycle

    void Start()
    {
        m_started = true;
    }

    /// <summary>
    /// Re-checks hover on re-enable, but only after Start has run and if the button was highlighted
    /// before it was disabled.
    /// </summary>
    void OnEnable()
    {
        if (m_started && m_highlighted)
        {
            OnHover(UICamera.IsHighlighted(gameObject));
        }
    }

    #endregion

    #region events

    void OnHover(bool isOver)
    {
        if (enabled)
        {
            // Only a hover change that matches the chosen trigger sends; the highlight state is
            // tracked either way.
            if ((isOver && m_trigger == Trigger.OnMouseOver) || (!isOver && m_trigger == Trigger.OnMouseOut))
                Send();

            m_highlighted = isOver;
        }
    }

    void OnPress(bool isPressed)
    {
        if (enabled && ((isPressed && m_trigger == Trigger.OnPress) || (!isPressed && m_trigger == Trigger.OnRelease)))
            Send();
    }

    void OnClick() { if (enabled && m_trigger == Trigger.OnClick) Send(); }

    void OnDoubleClick() { if (enabled && m_trigger == Trigger.OnDoubleClick) Send(); }

    #endregion

    #region funcs

    /// <summary>
    /// OnButtonClicked fires even when no function name is set. A null target falls back to this
    /// object and stays set. DontRequireReceiver keeps SendMessage from logging an error when no
    /// receiver has the method.
    /// </summary>
    void Send()
    {
        OnButtonClicked.InvokeEvent();

        if (string.IsNullOrEmpty(m_functionName))
            return;

        if (m_target == null)
            m_target = gameObject;

        if (m_includeChildren)
        {
            // GetComponentsInChildren includes m_target itself and skips inactive children.
            Transform[] transforms = m_target.GetComponentsInChildren<Transform>();
            for (int i = 0, imax = transforms.Length; i < imax; ++i)
            {
                Transform t = transforms[i];
                t.gameObject.SendMessage(m_functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            m_target.SendMessage(m_functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    #endregion
}
