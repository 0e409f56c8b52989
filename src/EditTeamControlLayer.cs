/*
 * Forwards the ID of a tapped unit to the SquadSetup on the parent object, and subscribing in
 * OnEnable and unsubscribing in OnDisable limits this to the time the page is active.
 */
using UnityEngine;

public class EditTeamControlLayer : MonoBehaviour {

	void Start () {
	
	}

	void Update () {
	
	}

    private void OnEnable()
    {
        QTEDragContent.OnUnitSelected += OnUnitSelected;
    }

    private void OnDisable()
    {
        QTEDragContent.OnUnitSelected -= OnUnitSelected;
    }

    private void OnUnitSelected(object[] param)
    {
        QTEDragContent content = param[0] as QTEDragContent;
        System.UInt32 unitID = content.UnitData.ID;
        transform.parent.GetComponent<SquadSetup>().UnitSelectedAtEditTeamPage(unitID);
    }
}
