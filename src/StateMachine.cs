/*
 * Runs one active FiniteState at a time for its GameObject, with states registered by integer id
 * through AddState. Each Update forwards to the current state's Update while that state is
 * enabled. ChangeState only queues the target in nextState, and LateUpdate makes the switch after
 * all Updates of the frame: OnExit on the old state, then OnEnter on the new one.
 * ChangeStateImmediate does the same switch at once. prevState keeps the state just left, so
 * callers can ask which state they came from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finite State Machine.
/// Standard GoF state pattern. Game-specific special condition is not included here.
/// </summary>
/// <remarks>
/// Every state machine must inherit this class.
/// </remarks>
public class StateMachine : MonoBehaviour
{
    public FiniteState currentState { get; private set; }

    public FiniteState prevState { get; private set; }

    public FiniteState nextState { get; private set; }

    /// <summary>
    /// Id-FiniteState pairs
    /// </summary>
    Dictionary<int, FiniteState> m_states = new Dictionary<int, FiniteState>();

    protected bool logStateChange
    {
        get
        {
            return false;
        }

        set
        {
        }
    }

    /// <summary>
    ///  Order the state machine to change state by id, in next update.
    /// </summary>
    /// <param name="next">Id of the state you want to switch to.</param>
    public void ChangeState(int next)
    {
        // Clearing first means that a request for an unknown or disabled id also cancels any
        // change queued earlier in the same frame.
        nextState = null;

        FiniteState state = GetState(next);
        if (state != null)
        {
            if (!state.enabled)
            {
                D.Warn(string.Format("Unable to change state. State {0} is not enabled.", state));
                return;
            }

            nextState = state;
        }
        else
        {
            D.Error("null == state");
        }

        if (logStateChange)
        {
            D.Log(string.Format("{0} is trying to change state from {1} to {2}", this, currentState, nextState));
        }
    }

    /// <summary>
    /// Order the state machine to change state by id, in this frame.
    /// </summary>
    /// <param name="next">Id of the state you want to switch to.</param>
    public void ChangeStateImmediate(int next)
    {
        // This also drops any queued change, so a pending ChangeState never fires after an
        // immediate switch.
        nextState = null;

        FiniteState state = GetState(next);
        if (state != null)
        {
            if (!state.enabled)
            {
                D.Warn(string.Format("Unable to change state. State {0} is not enabled.", state));
                return;
            }

            DoStateChange(state);
        }
        else
        {
            D.Error("null == state");
        }

        if (logStateChange)
        {
            D.Log(string.Format("{0} has changed state from {1} to {2}", this, prevState, currentState));
        }
    }

    /// <summary>
    /// The order matters. While OnExit runs, currentState is still the state being left. By the
    /// time OnEnter runs, prevState already holds that old state and currentState points at the new
    /// one.
    /// </summary>
    private void DoStateChange(FiniteState next)
    {
        if (currentState != null)
        {
            currentState.EndState();

            if (logStateChange)
            {
                D.Log(string.Format("{0} has exited state {1}", this, currentState));
            }
        }

        prevState = currentState;
        currentState = next;

        if (currentState != null)
        {
            currentState.BeginState();
        }

        if (logStateChange)
        {
            D.Log(string.Format("{0} has entered state {1}", this, currentState));
        }
    }

    public bool IsPreviousState(int id)
    {
        return prevState != null && prevState.GetId() == id;
    }

    public bool IsCurrentState(int id)
    {
        return currentState != null && currentState.GetId() == id;
    }

    public bool IsNextState(int id)
    {
        return nextState != null && nextState.GetId() == id;
    }

    /// <summary>
    /// Add FiniteState to the state machine.
    /// All sub-class of FiniteState await this finding out its mother.
    /// </summary>
    /// <param name="state">To be added FiniteState class</param>
    public void AddState(FiniteState state)
    {
        if (state == null)
        {
            D.Error("null == state");
            return;
        }

        if (m_states == null)
        {
            D.Error("null == m_states");
            return;
        }

        // States are keyed by stateID, so a second state with the same id replaces the first after
        // this warning.
        if (m_states.ContainsKey(state.GetId()))
        {
            D.Warn(string.Format("State with the specified ID {0} was already registered.", state.GetId()));
        }

        m_states[state.GetId()] = state;
    }

    /// <summary>
    /// Get a state of a specified stateID.
    /// </summary>
    /// <param name="id">Specified state id.</param>
    /// <returns>return null if not found.</returns>
    public FiniteState GetState(int id)
    {
        if (m_states == null)
        {
            D.Error("null == m_states");
            return null;
        }

        // A missing id only warns and yields null, which ChangeState and ChangeStateImmediate then
        // report as an error.
        FiniteState state = null;
        if (!m_states.ContainsKey(id))
        {
            D.Warn(string.Format("State with the specified ID {0} does not exist.", id));
        }
        else
        {
            state = m_states[id];
        }

        return state;
    }

    protected virtual void Awake()
    {
        currentState = prevState = nextState = null;
    }

    protected virtual void Update()
    {
        // A disabled current state stays current but gets no Update calls until it is enabled
        // again.
        if (currentState != null && currentState.enabled)
        {
            currentState.Update();
        }
    }

    protected virtual void LateUpdate()
    {
        // Example: ChangeState(2) during Update sets nextState, and at LateUpdate state 2 is
        // entered and nextState cleared, so IsNextState(2) is true only for the rest of that
        // frame.
        if (nextState != null)
        {
            FiniteState next = nextState;
            nextState = null;
            DoStateChange(next);
        }
    }

    public override string ToString()
    {
        return string.Format("[StateMachine: currentState={0}, prevState={1}, nextState={2}]",
            currentState, prevState, nextState);
    }
}
