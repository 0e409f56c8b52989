/*
 * At Start, moves top objects up and bottom objects down by how far the root screen height exceeds
 * the designed height, each side scaled by its own factor; null entries are skipped.
 */
using EvbeDor;
using UnityEngine;

public class AnchorTopBottom : MonoBehaviour
{
    [SerializeField]
    private GameObject[] AnchorTop;

    [SerializeField]
    private GameObject[] AnchorBottom;

    [SerializeField]
    private float topValue = 0.5f;

    [SerializeField]
    private float bottomValue = 0.5f;

    private void Start()
    {
        for (int i = 0; i < AnchorTop.Length; i++)
        {
            if (AnchorTop[i] != null)
            {
                // With the 0.5 defaults, a root height of 800 against 640 designed moves each
                // object by 80 units.
                AnchorTop[i].transform.localPosition += new Vector3(0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * topValue, 0f);
            }
        }
        for (int i = 0; i < AnchorBottom.Length; i++)
        {
            if (AnchorBottom[i] != null)
            {
                AnchorBottom[i].transform.localPosition -= new Vector3(0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * bottomValue, 0f);
            }
        }
    }
}
