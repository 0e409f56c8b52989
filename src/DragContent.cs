/*
 * Tells a short tap on a list entry apart from a press-and-hold, and passes every press and drag
 * on to a DraggablePanel so the list still scrolls. A press records where the touch met the z=0
 * plane and starts HoldTimer. If the press lasts longer than m_holdTimerThreshold, HoldTimer sets
 * m_active and raises OnUnitHold. OnClick raises OnUnitSelected only when no hold fired. A
 * vertical drift past m_dragThresholdForHold clears m_pressed, which stops the timer, so the
 * gesture scrolls the list instead of selecting.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;

public class DragContent : MonoBehaviour
{
    #region events

    public static GalnovoAction OnUnitSelected;
    public static GalnovoAction OnUnitHold;

    #endregion

    #region member variables

    [SerializeField]
    public UILabel m_label;

    [SerializeField]
    public UITexture m_texture;

    [SerializeField]
    private float m_dragThresholdForHold = 50f;

    [SerializeField]
    private float m_holdTimerThreshold = 0.5f;

    #endregion

    #region

    /// <summary>
    /// Receives every press and drag from OnPress and OnDrag, so it must be assigned before any
    /// input arrives.
    /// </summary>
    protected DraggablePanel m_draggablePanel;

    /// <summary>
    /// The payload sent with both OnUnitHold and OnUnitSelected.
    /// </summary>
    protected object m_objectData;

    private bool m_pressed = false;

    //has the button been held for some time
    private bool m_active = false;

    private Vector3 m_touchStartDragLocation = Vector3.zero;
    #endregion
    #region properties

    /// <summary>
    /// Get the image to display for this item.
    /// </summary>
    public UITexture Image { get { return m_texture; } set { m_texture = value; } }

    #endregion

    #region private

    /// <summary>
    /// Casts a ray from the current UI camera through the current touch onto the plane z=0, whose
    /// normal is Vector3.back; if the ray misses the plane, Vector3.zero is returned.
    /// </summary>
    private Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
    {
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float distance = 0.0f;
        Plane plane = new Plane(Vector3.back, Vector3.zero);
        Vector3 planePoint = Vector3.zero;
        if (plane.Raycast(ray, out distance))
        {
            planePoint = ray.GetPoint(distance);
        }

        return planePoint;
    }

    /// <summary>
    /// Polls once per frame. With a threshold of 0.5, a press held for 0.6 s raises the hold once
    /// and ends the loop; releasing sooner ends the loop with m_active still false.
    /// </summary>
    private IEnumerator HoldTimer()
    {
        float startTime = Time.time;
        float timeElapsed = 0.0f;
        // Cleared on each new press so a hold from an earlier gesture does not block the next
        // click.
        m_active = false;

        while (m_pressed)
        {
            timeElapsed = Time.time - startTime;
            if (timeElapsed > m_holdTimerThreshold)
            {
                m_active = true;
                if (OnUnitHold != null)
                {
                    OnUnitHold.InvokeEvent(this, m_objectData);
                }

                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    #endregion

    #region events

    public virtual void OnPress(bool pressed)
    {
        m_pressed = pressed;
        // The timer starts on the press only, so the release leaves m_active as a hold set it; OnDrag
        // measures the finger's drift from where it went down.
        if (pressed)
        {
            m_touchStartDragLocation = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
            this.StartTask(HoldTimer());
        }
        m_draggablePanel.Press(pressed);
    }

    public virtual void OnClick()
    {
        if (!m_active)
        {
            OnUnitSelected.InvokeEvent(this, m_objectData);
        }

        EvbeDor.Service.Get<SoundService>().Play(Sound.ButtonClick);
    }

    public virtual void OnDrag(Vector2 delta)
    {
        if (m_pressed)
        {
            Vector3 currentTouchPos = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
            Vector3 dragDelta = this.transform.InverseTransformPoint(currentTouchPos) - this.transform.InverseTransformPoint(m_touchStartDragLocation);

            // The drift is measured in local space: with a threshold of 50, a local y change of 60
            // stops the hold timer.
            if (Mathf.Abs(dragDelta.y) > m_dragThresholdForHold)
            {
                m_pressed = false;
            }

        }
        m_draggablePanel.Drag(delta);
    }

    #endregion
}
