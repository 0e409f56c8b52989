/*
 * In Awake, sets the parent's UIRoot manual height to the root screen height, if that component is
 * present.
 */
using EvbeDor;
using UnityEngine;

public class AspectRatio : MonoBehaviour
{
    private void Awake()
    {
        UIRoot uiRoot = base.transform.parent.GetComponent<UIRoot>();
		if (uiRoot != null)
        {
            uiRoot.manualHeight = EvbeDorUtilities.RootScreenHeight();
        }
    }
}
