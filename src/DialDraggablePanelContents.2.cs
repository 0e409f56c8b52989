/*
 * Forwards NGUI press and drag messages from a content object to a DialDraggablePanel, so touching
 * items inside the panel drags it. Awake moves a serialized panel reference into draggablePanel,
 * adding the component if it is missing, then clears the old field; failing that, Start searches
 * the parents for a panel.
 */
using UnityEngine;

public class DialDraggablePanelContents : MonoBehaviour
{
	public DialDraggablePanel draggablePanel;

	[SerializeField]
	[HideInInspector]
	private UIPanel panel;

	private void Awake()
	{
		if (this.panel != null)
		{
			if (null == this.draggablePanel)
			{
				this.draggablePanel = this.panel.GetComponent<DialDraggablePanel>();
				if (null == this.draggablePanel)
				{
					this.draggablePanel = this.panel.gameObject.AddComponent<DialDraggablePanel>();
				}
			}
			this.panel = null;
		}
	}

	private void Start()
	{
		if (this.draggablePanel == null)
		{
			this.draggablePanel = NGUITools.FindInParents<DialDraggablePanel>(base.gameObject);
		}
	}

	private void OnPress(bool pressed)
	{
		if (base.enabled && NGUITools.GetActive(base.gameObject) && this.draggablePanel != null)
		{
			this.draggablePanel.Press(pressed);
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (base.enabled && NGUITools.GetActive(base.gameObject) && this.draggablePanel != null)
		{
			this.draggablePanel.Drag(delta);
		}
	}
}
