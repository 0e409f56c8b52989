using UnityEngine;

/// <summary>
/// The purpose of this script is to relay OnPress, OnDrag and OnScroll calls to the panel it's under.
/// </summary>

[ExecuteInEditMode]
public class DragPanelContents : MonoBehaviour
{
	public DraggablePanel draggablePanel;

	/// <summary>
	/// Older serialized reference. Awake moves its DraggablePanel into draggablePanel, adding one
	/// if none exists, then clears it so this happens only once.
	/// </summary>
	[SerializeField][HideInInspector] UIPanel panel;

	void Awake ()
	{
		// Upgrade from: version 1.55 and earlier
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

	/// <summary>
	/// If no target is specified, try to find the panel.
	/// </summary>

	void Start ()
	{
		// When nothing is assigned or migrated, the nearest DraggablePanel among the parents is
		// used.
		if (draggablePanel == null)
			draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
	}

	/// <summary>
	/// Relay the press event to the panel.
	/// </summary>

	void OnPress (bool pressed) { if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Press(pressed); }

	/// <summary>
	/// Relay the drag event to the panel.
	/// </summary>

	void OnDrag (Vector2 delta) { if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Drag(delta); }

	/// <summary>
	/// Relay the scroll event to the panel.
	/// </summary>

	void OnScroll (float delta) { if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Scroll(delta); }
}
