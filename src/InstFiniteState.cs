/*
 * Base for states of InstFSMManager, whose ChangeState calls onEnterState and onExitState;
 * subclasses override those hooks.
 */
using UnityEngine;

public class InstFiniteState {

	protected InstFSMManager	m_FSM;
	protected int			m_iId = -1;

    public InstFiniteState(int id, InstFSMManager FSM)
	{
		m_iId = id;
		m_FSM = FSM;
	}

    virtual public void onEnterState()
	{
    }

    virtual public void onExitState()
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
