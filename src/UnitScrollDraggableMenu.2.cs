/*
 * A draggable unit list panel that copies its bounds every frame from a DynamicListHandler<Unit>
 * on the same object. When any of four list handlers raises RESET_POS, it restores its start
 * position and clip range.
 */
using UnityEngine;
using EvbeDor;

public class UnitScrollDraggableMenu : DraggablePanel 
{
	[SerializeField]private UIPanel m_panel;
	[SerializeField]private Vector4 m_initpanel;
	[SerializeField]private Vector3 m_constraint;
	[SerializeField]private Vector3 m_initPos;

	[SerializeField]private Vector4 m_iphone5;

	/// <summary>
	/// Found in Start; while it is null, the bounds are left as they are.
	/// </summary>
	private DynamicListHandler<Unit> m_udm;

	protected override void OnEnable()
	{
		UnitScrollListItem.OnUnitScrollMenuSelected += CalculateConstrain;	
		UnitSellDynamicListHandler.RESET_POS += ResetPos;
		SquadDynamicListHandler.RESET_POS += ResetPos;
		SquadEditDynamicListHandler.RESET_POS += ResetPos;
		UnitDynamicListHandler.RESET_POS += ResetPos;
	}
	
	protected override void OnDisable()
	{
		UnitScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
		SquadScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
		UnitSellDynamicListHandler.RESET_POS -= ResetPos;
		SquadDynamicListHandler.RESET_POS -= ResetPos;
		SquadEditDynamicListHandler.RESET_POS -= ResetPos;
		UnitDynamicListHandler.RESET_POS -= ResetPos;
	}

	void Start()
	{
		m_udm = GetComponent<DynamicListHandler<Unit>>();
	}

	void Update()
	{
		if(m_udm != null)
		{
			bounds = m_udm.m_bound;
		}
	}
	
	private void ResetPos(params object[] data)
	{
		m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1f);
		transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1f);

		
		// Taller screens get the m_iphone5 clip range instead of m_initpanel.
		if(!EvbeDorUtilities.IsHigherScreen())
		{
			m_panel.clipRange = m_initpanel;
		}
		else
		{
			m_panel.clipRange = m_iphone5;
		}
	}

	private void CalculateConstrain(object[] param)
	{
		// Index 1 carries the distance that UnitScrollListItem passes with its selection event.
		// Only the y of the constraint changes; x is kept.
		float distShow = (float)param[1];

		D.Log("Constraint Pos: " + m_constraint);
		m_constraint = new Vector3(m_constraint.x , distShow, -1f);
	}
}
