/*
 * While this object is enabled, forwards unit selections from QTEDragContent items to the parent's
 * SquadSetup as the selected unit's ID.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class EditTeamControlLayer : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
	
	private void OnEnable()
	{
		QTEDragContent.OnUnitSelected += new GalnovoAction(this.OnUnitSelected);
	}

	private void OnDisable()
	{
		QTEDragContent.OnUnitSelected -= new GalnovoAction(this.OnUnitSelected);
	}

	/// <summary>
	/// Expects param[0] to be a QTEDragContent. Anything else makes the cast null, and reading the
	/// ID then throws.
	/// </summary>
	private void OnUnitSelected(params object[] param)
	{
		QTEDragContent qtedragContent = param[0] as QTEDragContent;
		uint uid = qtedragContent.UnitData.ID;
		this.gameObject.transform.parent.GetComponent<SquadSetup>().UnitSelectedAtEditTeamPage(uid);
	}
}
