/*
 * Relays NGUI press and drag messages from a content object to the DialDraggablePanel that moves
 * it, so items inside the panel can start a drag. Awake upgrades an older serialized UIPanel
 * reference into the panel reference, and Start falls back to searching the parents.
 */
using UnityEngine;

/// <summary>
/// Put this script on the contents of a draggable scroll panel to activate it.
/// </summary>

public class DialDraggablePanelContents : MonoBehaviour
{
	public DialDraggablePanel draggablePanel;
	[SerializeField][HideInInspector]UIPanel panel;

	void Awake ()
	{
		// Check for backwards compatibility
		if (panel != null)
		{
			if (draggablePanel == null)
			{
				draggablePanel = panel.GetComponent<DialDraggablePanel>();

				if (draggablePanel == null)
					draggablePanel = panel.gameObject.AddComponent<DialDraggablePanel>();
			}
			// Cleared so the upgrade runs only once.
			panel = null;
		}
	}

	void Start ()
	{
		if (draggablePanel == null)
			draggablePanel = NGUITools.FindInParents<DialDraggablePanel>(gameObject);
	}

	void OnPress (bool pressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Drag(delta);
	}
}
