/*
 * Base component for material lists, holding a flag that records whether an event banner was
 * launched.
 */
using UnityEngine;

public class UnitEvolveMaterialContainer : MonoBehaviour 
{
    bool m_eventBanner = false;

    public bool EventBannerLaunched
    {
        get { return m_eventBanner; }
        set { m_eventBanner = value; }
    }
	
}
