/*
 * Manages states stored in a dictionary keyed by id and switches at once inside ChangeState rather
 * than on a later frame. The old state's onExitState runs before the previous and current ids are
 * updated, and the new state's onEnterState runs afterward.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstFSMManager {

	private int m_iStateArraySize;
	private Dictionary<int, InstFiniteState> m_stateIDMap;
	private static int m_iStateID_Invalid = -1;
	private int m_iStateID_Prev = m_iStateID_Invalid;
	private int m_iStateID_Curr = m_iStateID_Invalid;
	private int m_iStateID_Next = m_iStateID_Invalid;

	private InstFiniteState m_currentState;

	// public:
	public InstFSMManager(int stateCount)
	{
		m_iStateArraySize = stateCount;
    m_stateIDMap = new Dictionary<int, InstFiniteState>();
		m_currentState = null;
	}

	public InstFSMManager()
	{
    m_stateIDMap = new Dictionary<int, InstFiniteState>();
		m_currentState = null;
	}

  public void AddState(InstFiniteState finiteState)
	{
		int iStateId = finiteState.GetId();
    // Negative or already-registered ids are logged and rejected, so the first state added for an
    // id is kept.
    if ((iStateId < 0) || m_stateIDMap.ContainsKey(iStateId)){
    Debug.LogError("[ERROR]InstFSMManager->AddState Error: Invalid state ID "+iStateId);
			return;
		}
    m_stateIDMap.Add(iStateId, finiteState);
	}

	public void ChangeState(int stateId)
	{
		if( stateId < 0 ){
    Debug.LogError("[ERROR]InstFSMManager->ChangeState Error: Invalid state ID "+stateId);
			return;
		}
		m_iStateID_Next = stateId; //次のステートをセット	

    // An unregistered id leaves the current state untouched. Changing to the current id exits and
    // re-enters the same state.
    if(m_iStateID_Next != m_iStateID_Invalid && m_stateIDMap.ContainsKey(m_iStateID_Next)){
      if(m_currentState != null){
        m_currentState.onExitState();
      }

      m_iStateID_Prev = m_iStateID_Curr;
      m_iStateID_Curr = m_iStateID_Next;
      m_currentState = m_stateIDMap[m_iStateID_Next];
      m_currentState.onEnterState();
      m_iStateID_Next = m_iStateID_Invalid;
    }

	}

	public int GetCurrentStateId()
	{
		return m_iStateID_Curr;
	}

	public int GetPreviousStateId()
	{
		return m_iStateID_Prev;
	}

	public InstFiniteState GetCurrentState()
	{
		return GetState(m_iStateID_Curr);
	}

	/// <summary>
	/// Returns null for negative or unregistered ids, including when no state has been entered yet.
	/// </summary>
	public InstFiniteState GetState(int StateID){
    if ((StateID < 0) || (!m_stateIDMap.ContainsKey(StateID))){
			return null;
		}
    return m_stateIDMap[StateID];
	}
}
