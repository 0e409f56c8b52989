using UnityEngine;

/// <summary>
/// Base state for FSMManager; subclasses override the hooks, which do nothing here.
/// </summary>
public class FiniteState {

	protected FSMManager	m_FSM;
	protected int			m_iId = -1;

	/// <summary>A disabled state is neither entered nor updated by StateMachine.</summary>
	public bool				enabled = true;

  public FiniteState(int id, FSMManager FSM)
	{
		m_iId = id;
		m_FSM = FSM;
	}

  virtual public void BeginState()
	{
	}

	virtual public void Update()
	{
	}

	virtual public void EndState()
	{
	}

	public int GetId()
	{
		return m_iId;
	}
}
