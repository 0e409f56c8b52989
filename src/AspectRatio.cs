using EvbeDor;
using UnityEngine;

public class AspectRatio : MonoBehaviour
{
    private void Awake()
    {
        // Must sit directly under a UIRoot, whose manual height is then set to the screen height.
        UIRoot component = base.transform.parent.GetComponent<UIRoot>();
		if (component != null)
        {
            component.manualHeight = EvbeDorUtilities.RootScreenHeight();
        }
    }
}
