/*
 * Pushes edge UI objects outward horizontally once at Start, so they follow a root screen wider
 * than the designed width; null entries are skipped.
 */
using EvbeDor;
using UnityEngine;

public class AnchorSides : MonoBehaviour
{
    public GameObject[] AnchorLeft;

    public GameObject[] AnchorRight;

    [SerializeField]
    private float sideValue;

    private void Start()
    {
        for (int i = 0; i < AnchorLeft.Length; i++)
        {
            if (AnchorLeft[i] != null)
            {
                // Offset is (root width − designed width) × sideValue; e.g. 1200 against 960 with
                // 0.5 moves the object 120 units left. A narrower screen gives a negative
                // difference and moves it inward.
                AnchorLeft[i].transform.localPosition -= new Vector3((EvbeDorUtilities.RootScreenWidth() - EvbeDorUtilities.designedWidth) * sideValue, 0f, 0f);
            }
        }
        for (int i = 0; i < AnchorRight.Length; i++)
        {
            if (AnchorRight[i] != null)
            {
                AnchorRight[i].transform.localPosition += new Vector3((EvbeDorUtilities.RootScreenWidth() - EvbeDorUtilities.designedWidth) * sideValue, 0f, 0f);
            }
        }
    }
}
