/*
 * Forwards press, drag and scroll events from a list entry to the DraggablePanel, so dragging any
 * entry scrolls the whole list. Awake converts a serialized panel reference into a DraggablePanel
 * reference. Otherwise the panel is found among the parents at Start.
 */
using UnityEngine;

/// <summary>
/// This script should be attached to a child of your scroll view. It will make it so that when you click and drag this
/// object, instead of moving this object it will instead drag the entire panel.
/// </summary>

[ExecuteInEditMode]
public class DragPanelContents : MonoBehaviour
{
	/// <summary>
	/// Scroll view component that will be dragged by the script.
	/// </summary>

	public DraggablePanel draggablePanel;

	[HideInInspector][SerializeField] private UIPanel panel;

	void Awake()
	{
		// When a serialized panel is set, its DraggablePanel is taken, or added if it has none.
		// The panel reference is then cleared so this step does not run again.
		if (panel != null)
		{
			if (draggablePanel == null)
			{
				draggablePanel = panel.GetComponent<DraggablePanel>();
				if (draggablePanel == null) draggablePanel = panel.gameObject.AddComponent<DraggablePanel>();
			}
			panel = null;
		}
	}

	void Start ()
	{
		// Instances come from a template deactivated in Awake, and RefreshList parents them before
		// turning them on. By Start, the parent search therefore reaches the list's panel.
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
	}

	/// <summary>
	/// Press event, Processed by UICamera
	/// </summary>

	void OnPress (bool pressed)
	{
		// Events are forwarded only while this component is enabled, the object is active and a
		// panel was found.
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Press(pressed);
	}
	
	/// <summary>
	/// Drag event, Processed by UICamera
	/// </summary>

	void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Drag(delta);
	}
	
	/// <summary>
	/// Scroll event, Processed by UICamera
	/// </summary>

	void OnScroll (float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Scroll(delta);
	}
}
