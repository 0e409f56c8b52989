/*
 * Turns a short touch or mouse drag into a single axis direction for moving gems. Call
 * GetSwipeDirection for touch input or GetMouseSwipeDirection for the mouse once per frame. Each
 * method records the start time and position when a press begins, and judges the gesture only on
 * the frame it is released. Both methods share the start fields, so they should not be mixed
 * within one gesture.
 */
using UnityEngine;

public class Swipe
{
    /// <summary>
    /// Start time and the isSwipe flag are set on press and read on release. A cancelled touch
    /// clears isSwipe, so its release never counts.
    /// </summary>
    private float fingerStartTime = 0.0f;
    private bool isSwipe = false;
    /// <summary>
    /// The threshold is read once, when the object is constructed. On a 1080-pixel-high screen it
    /// is 10.8 pixels; a drag must be longer than that, and shorter than maxSwipeTime seconds, to
    /// count.
    /// </summary>
    private float minSwipeDist = Screen.height * 0.01f;
    private float maxSwipeTime = 0.5f;

    public Vector2 swipeStart { get; set; }

    public Swipe()
    {
        swipeStart = Vector2.zero;
    }

    /// <summary>
    /// Returns Vector2.zero on every frame except the one where a qualifying touch ends. On that
    /// frame it returns a unit vector along one axis.
    /// </summary>
    public Vector2 GetSwipeDirection()
    {
        Vector2 dragDir = Vector2.zero;

        if (Input.touchCount > 0)
        {
            // All touches share one start time and position, so a second finger that begins later
            // overwrites the first finger's start.
            foreach (Touch touch in Input.touches)
            {
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        /* this is a new touch */
                        isSwipe = true;
                        fingerStartTime = Time.time;
                        swipeStart = touch.position;

                        break;
                    case TouchPhase.Canceled:
                        /* The touch is being canceled */
                        isSwipe = false;
                        break;

                    case TouchPhase.Ended:

                        float gestureTime = Time.time - fingerStartTime;
                        float gestureDist = (touch.position - swipeStart).magnitude;

                        if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
                        {
                            Vector2 direction = touch.position - swipeStart;

                            // The longer axis wins. A drag from (100,100) to (160,120) gives
                            // (1,0), and one to (80,40) gives (0,-1). When both axes are equal,
                            // the vertical branch is taken.
                            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                            {
                                dragDir = Vector2.right * Mathf.Sign(direction.x);
                            }
                            else
                            {
                                dragDir = Vector2.up * Mathf.Sign(direction.y);
                            }
                        }

                        break;
                }
            }
        }

        return dragDir;
    }

    public Vector2 GetMouseSwipeDirection()
    {
        Vector3 theMousePosition = Input.mousePosition;
        Vector2 currentMousePosition = new Vector2(theMousePosition.x, theMousePosition.y);

        Vector2 dragDir = Vector2.zero;

        // Fire1 down and up stand in for touch Began and Ended. There is no cancel case, so any
        // release after a press is judged.
        if (Input.GetButtonDown("Fire1"))
        {
            isSwipe = true;
            fingerStartTime = Time.time;
            swipeStart = currentMousePosition;
        }
        else if (Input.GetButtonUp("Fire1"))
        {
            float gestureTime = Time.time - fingerStartTime;
            float gestureDist = (currentMousePosition - swipeStart).magnitude;

            if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
            {
                Vector2 direction = currentMousePosition - swipeStart;

                if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                {
                    dragDir = Vector2.right * Mathf.Sign(direction.x);
                }
                else
                {
                    dragDir = Vector2.up * Mathf.Sign(direction.y);
                }
            }
        }
        return dragDir;
    }
}
