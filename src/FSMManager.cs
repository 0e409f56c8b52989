/*
 * Runs a frame-driven state machine over a fixed-size array of FiniteState objects indexed by
 * their ids. ChangeState only records the requested id. The next Update does the switch: it calls
 * EndState on the old state and BeginState on the new one, resets the per-state timer and frame
 * count, and then calls the current state's Update every frame. At least one ChangeState must come
 * before the first Update so that a current state exists.
 */
using UnityEngine;
 
 public class FSMManager
 {
     private int m_iStateArraySize;
     private FiniteState[] m_States;
     private static int m_iStateID_Invalid = -1;
     private int m_iStateID_Prev = m_iStateID_Invalid;
     private int m_iStateID_Curr = m_iStateID_Invalid;
     private int m_iStateID_Next = m_iStateID_Invalid;
     private float m_fStateTime = 0.0f;
     private int m_iStateClick = 0;
 
     private FiniteState m_currentState;
 
     // public:
     public FSMManager(int stateCount)
     {
         m_iStateArraySize = stateCount;
         m_States = new FiniteState[stateCount];
     }
 
     public void AddState(FiniteState finiteState)
     {
         int iStateId = finiteState.GetId();
         // Ids must lie in 0..stateCount-1. Out-of-range states are logged and not stored, and a
         // later state with the same id replaces the earlier one.
         if( (iStateId < 0) || (iStateId >= m_iStateArraySize) ){
             Debug.LogError("AddState Error: Invalid state ID");
             return;
         }
         m_States[iStateId] = finiteState;
     }
 
     public void ChangeState(int stateId)
     {
         if( (stateId < 0) || (stateId >= m_iStateArraySize) ){
             Debug.LogError("ChangeState Error: Invalid state ID");
             return;
         }
         m_iStateID_Next = stateId; //次のステートをセット	
     }
 
     public int GetCurrentStateId()
     {
         return m_iStateID_Curr;
     }
 
     public int GetPreviousStateId()
     {
         return m_iStateID_Prev;
     }
 
     public FiniteState GetCurrentState()
     {
         return GetState(m_iStateID_Curr);
     }
 
     public FiniteState GetState(int StateID){
         if( (StateID < 0) || (StateID >= m_iStateArraySize) ){
             return null;
         }
         return m_States[StateID];
     }
 
     public float GetStateTime(){
         return m_fStateTime;
     }
 
     public int GetStateClick(){
         return m_iStateClick;
     }
 
     public void Update()
     {
         m_fStateTime += Time.deltaTime;
         m_iStateClick++;
 
         if(m_iStateID_Next != m_iStateID_Invalid){
             if(m_currentState != null){
                 m_currentState.EndState();
             }
 
             m_iStateID_Prev = m_iStateID_Curr;
             m_iStateID_Curr = m_iStateID_Next;
             m_currentState = m_States[m_iStateID_Next];
             m_iStateID_Next = m_iStateID_Invalid;
             m_currentState.BeginState();
             m_fStateTime = 0.0f;
             // On a state's first frame its click count is 1 and its time is 0, because both were
             // advanced before this reset.
             m_iStateClick = 1;
         }
 
         m_currentState.Update();
     }
 }
