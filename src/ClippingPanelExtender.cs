using EvbeDor;
using UnityEngine;

/// <summary>
/// Handles the extension of clipping panels to cover superwide screens (e.g iPhone X) - to invoke the mehtod, call ExtendClippingPanel inside the child script.
/// </summary>
public class ClippingPanelExtender : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_frameObjects;

    [SerializeField]
    private GameObject[] m_movableObjects;

    [SerializeField]
    private bool m_extendOnStart = true;

    /// <summary>
    /// Runs in Awake so the panel is sized before any Start code reads it.
    /// </summary>
    void Awake()
    {
        if(m_extendOnStart)
            ExtendClippingPanel();
    }

    // Use this for initialization
    void Start()
    {
    }


    public void ExtendClippingPanel()
    {
        // Adds the extra screen height (root height minus designed height) to the clip height
        // only; a shorter screen gives a negative delta and shrinks the panel.
        gameObject.GetComponent<UIPanel>().clipRange += new Vector4(0, 0, 0, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight);
        // Re-snaps the draggable content to the new clip bounds so it does not sit offset after
        // the resize.
        gameObject.GetComponent<UIDraggablePanel>().ResetPosition();

        foreach (var frame in m_frameObjects)
        {
            if (frame == null) continue;
            frame.transform.localScale += new Vector3(0, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight, 0);
        }

        foreach (var movable in m_movableObjects)
        {
            if (movable == null) continue;
            // Half the delta, because the clip grows about its centre; e.g. 200 extra units moves
            // each object up by 100.
            movable.transform.localPosition += new Vector3(0, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
        }

    }
}
