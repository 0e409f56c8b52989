/*
 * Turns touch or mouse input into a one-axis unit swipe vector, polled once per frame. Touch and
 * mouse share the same start point, start time and isSwipe flag. A nonzero vector comes only on
 * release, and only when the gesture took under 0.5 seconds and moved farther than 1% of the
 * screen height. Every other call returns zero.
 */
using UnityEngine;


public class Swipe {
    public Vector2 swipeStart { get; set; }
    private float fingerStartTime = 0.0f;
    private bool isSwipe = false;
    /// <summary>
    /// Screen.height is read when the object is built. For example, a 1080-pixel screen gives 10.8
    /// pixels.
    /// </summary>
    private float minSwipeDist  = Screen.height * 0.01f;  // 1 percent of the screen height
    private float maxSwipeTime = 0.5f; 

    public Swipe() {
        swipeStart = Vector2.zero;
    }
    
    public Vector2 GetSwipeDirection() {

        Vector2 swipeDir = Vector2.zero;

        if (Input.touchCount > 0) {
            // Every touch uses the one shared start point, so with several fingers a later Began
            // overwrites an earlier finger's start.
            foreach (Touch touch in Input.touches) {
                
                switch(touch.phase) {
                    case TouchPhase.Began:
                        isSwipe = true;
                        fingerStartTime = Time.time;                    
                        swipeStart = touch.position;
                        break;
                    case TouchPhase.Canceled:
                        // A cancelled touch clears isSwipe, so its Ended check fails until the
                        // next Began.
                        isSwipe = false;
                        break;
                    case TouchPhase.Ended:
                        float gestureTime = Time.time - fingerStartTime;
                        float gestureDist = (touch.position - swipeStart).magnitude;
                        
                        // For example, a release 0.3 seconds after the press and 40 pixels away
                        // passes, while a 0.6-second drag does not.
                        if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist) {
                            Vector2 direction = touch.position - swipeStart;
                            
                            // Only act on swipe in the horizontal or vertical direction.
                            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)){
                                // The larger axis decides the result. For example, a movement of
                                // (30, -10) gives (1, 0). Equal magnitudes go to the vertical
                                // branch.
                                swipeDir = Vector2.right * Mathf.Sign(direction.x);
                            } else {
                                swipeDir = Vector2.up * Mathf.Sign(direction.y);
                            }
                        }
                        
                        break;
                }
            }
        }
    
        return swipeDir;
    }


    public Vector2 GetMouseSwipeDirection() {

        Vector3 mousePos = Input.mousePosition;
        Vector2 mousePressData = new Vector2(mousePos.x, mousePos.y);
        
        Vector2 swipeDir = Vector2.zero;
        // On a press the start is recorded. A release in the same frame as a press is skipped
        // because the press branch runs first.
        if (Input.GetButtonDown("Fire1")) {
            isSwipe = true;
            fingerStartTime = Time.time;
            swipeStart = mousePressData;
        } else if (Input.GetButtonUp("Fire1")) {
            float gestureTime = Time.time - fingerStartTime;
            // The mouse position at the moment of release is compared with the stored start point.
            float gestureDist = (mousePressData - swipeStart).magnitude;
            if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist) {
                Vector2 direction = mousePressData - swipeStart;
                if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)){
                    swipeDir = Vector2.right * Mathf.Sign(direction.x);
                } else {
                    swipeDir = Vector2.up * Mathf.Sign(direction.y);
                }
            }
        }

        return swipeDir;
    }
}
