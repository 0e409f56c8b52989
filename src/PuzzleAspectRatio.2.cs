using UnityEngine;
using EvbeDor;

public class PuzzleAspectRatio : MonoBehaviour
{
    void Awake()
    {
        Camera cam = GetComponentInChildren<Camera>();
        UIRoot root = gameObject.GetComponent<UIRoot>();

        if (cam && root) {
            float rootScreenHeight = EvbeDorUtilities.RootScreenHeight();
            float factor = rootScreenHeight/cam.orthographicSize;

            // Ratio of the configured height to the rounded one, taken before manualHeight is
            // overwritten. For example, 960 over 800 gives 1.2.
            AROffset = root.manualHeight/Mathf.Round(factor);

            // forcing to adjust to round height
            root.manualHeight = (int)Mathf.Round(factor);
        }
    }

    // handles various ratio device screens (causes grabbing incorrect tile padding)
    public float AROffset { get; set; }
}
