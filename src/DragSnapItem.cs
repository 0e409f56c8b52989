/*
 * Forwards NGUI press and drag events from an item to the assigned DragSnapHandler, so the list
 * can be dragged from any item. When m_lockTutorial is set, presses are dropped until the tutorial
 * is complete, and drags are dropped while IsLocked is true.
 */
using EvbeDor;
using UnityEngine;

// Add this script to an item in the scroll view.
public class DragSnapItem : MonoBehaviour 
{
	[SerializeField] private DragSnapHandler m_handler;

    bool m_locked = false;
    [SerializeField] bool m_lockTutorial = true;
	
	public bool IsLocked 
	{
		get {return m_locked;}
		set {m_locked = value;}
	}

	void Start () 
	{
	
	}

	void OnPress(bool pressed)
	{
        if (Service.Get<TutorialService>().TutorialComplete == false && m_lockTutorial)
        {
            return;
        }
		if (this.enabled && gameObject.activeInHierarchy && m_handler != null) 
			m_handler.Press(pressed);
	}

	void OnDrag(Vector2 delta)
    {
		if (IsLocked)
			return;
		
		if (this.enabled && gameObject.activeInHierarchy && m_handler != null)			
			m_handler.Drag(delta);
    }

}
