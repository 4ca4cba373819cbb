using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finite state machine: states are registered under their name and entered by name, with an
/// argument handed to the new state's Begin.
/// </summary>
public class FSM
{
	public event Action<State, State> SignalOnStateChanged;

	private Dictionary<string, State> m_states = new Dictionary<string, State>();

	public bool IsPaused { get; set; }

	public State CurrentState { get; private set; }

	public State PrevState { get; private set; }

	public void AddState(State state)
	{
		State old;
		if (m_states.TryGetValue(state.Name, out old) && old != state)
		{
			old.Destroy();
		}
		state.FSM = this;
		m_states[state.Name] = state;
	}

	public State GetState(string name)
	{
		State state;
		return (name != null && m_states.TryGetValue(name, out state)) ? state : null;
	}

	/// <summary>
	/// Ends every state and forgets them; the current and previous states are cleared.
	/// </summary>
	public void Clear()
	{
		State current = CurrentState;
		CurrentState = null;
		PrevState = null;
		if (current != null)
		{
			current.End();
		}
		foreach (State state in m_states.Values)
		{
			state.Destroy();
		}
		m_states.Clear();
	}

	/// <summary>
	/// Ends the current state and begins the named one with arg. Entering the current state again
	/// only happens with forceChange. May be called from inside a state's Begin, End or Update.
	/// </summary>
	public void ChangeState(string name, object arg = null, bool forceChange = false)
	{
		State next = GetState(name);
		if (next == null)
		{
			Debug.LogError("[FSM] Unknown state " + name);
			return;
		}
		if (next == CurrentState && !forceChange)
		{
			return;
		}

		State prev = CurrentState;
		if (prev != null)
		{
			prev.End();
		}
		PrevState = prev;
		CurrentState = next;

		if (SignalOnStateChanged != null)
		{
			SignalOnStateChanged(prev, next);
		}

		next.Begin(arg);
	}

	public void Update()
	{
		if (IsPaused || CurrentState == null)
			return;

		CurrentState.Update();
	}
}
