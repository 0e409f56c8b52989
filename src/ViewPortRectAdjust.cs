/*
 * In Awake, scales the viewport's bottom edge by TargetSize over the root screen height and
 * stretches the rect to the top. For example, 960 over 1920 with y 0.2 gives y 0.1 and height 0.9.
 */
using UnityEngine;

public class ViewPortRectAdjust : MonoBehaviour {

    public float TargetSize = 960.0f;

    void Awake() {
        var RootScreenHeight = EvbeDor.EvbeDorUtilities.RootScreenHeight();
        var ScaleRatio = TargetSize / RootScreenHeight;
        var cameraRect = camera.rect;
        var revisedY = ScaleRatio * cameraRect.y;
        camera.rect = new Rect(cameraRect.x, revisedY, cameraRect.width, 1.0f - revisedY);
    }
}
