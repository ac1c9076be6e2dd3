using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State that carries a reference to the MonoBehaviour it drives, fixed at construction.
/// </summary>
public class OLBehaviorState<StateEnum, BehaviorType> : OLState<StateEnum> where StateEnum : System.IConvertible, System.IComparable where BehaviorType : MonoBehaviour
{
    protected BehaviorType myBehavior
    {
        get;
        private set;
    }
    public OLBehaviorState(StateEnum myStateEnumVal, BehaviorType behavior) : base(myStateEnumVal)
    {
        myBehavior = behavior;
    }
}

/// <summary>
/// Runs Coroutine() as a nested iterator stack: yielding another IEnumerator pushes it and resumes
/// the parent when it ends, and yielding WaitForFixedUpdate moves stepping to OnFixedTick.
/// </summary>
public class OLCoroutineState<StateEnum, BehaviorType> : OLBehaviorState<StateEnum, BehaviorType> where StateEnum : System.IConvertible, System.IComparable where BehaviorType : MonoBehaviour
{
    private Stack<System.Collections.IEnumerator> coroutineStack;
    private System.Collections.IEnumerator addCoroutine;
    public OLCoroutineState(StateEnum myStateEnumVal, BehaviorType behavior) : base(myStateEnumVal, behavior)
    {
        coroutineStack = new Stack<System.Collections.IEnumerator>();
    }

    public override void OnStateEnter()
    {
        base.OnStateEnter();
        coroutineStack.Clear();
        // The coroutine is only queued here and pushed on the next tick, so the first step happens
        // during a tick rather than inside SetState.
        addCoroutine = Coroutine();
    }
    public override void OnStateExit(StateEnum nextState)
    {
        base.OnStateExit(nextState);
        coroutineStack.Clear();
        addCoroutine = null;
    }

    public virtual System.Collections.IEnumerator Coroutine()
    {
        yield return null;
    }

    // OnTick occurs when script updates normally (not tied to fixed update)
    public override void OnTick()
    {
        base.OnTick();
        // Is there a coroutine to add? Add it.
        if (addCoroutine != null) {
            coroutineStack.Push(addCoroutine);
            addCoroutine = null;
        }
        if (coroutineStack.Count == 0) {
            // No coroutines at all, do nothing
            return;
        }

        // Have a coroutine, see if current coroutine yielded WaitForFixedUpdate
        System.Collections.IEnumerator cur = coroutineStack.Peek();
        // A WaitForFixedUpdate yield is skipped here and stepped in OnFixedTick instead.
        if (cur.Current != null && cur.Current is WaitForFixedUpdate) {
            // Waiting for fixed update, return early, will be back later!
            return;
        }
        StepCoroutine();
    }

    // OnFixedTick occurs when Physics Update, which is the same as FixedUpdate, occurs in the game
    public override void OnFixedTick()
    {
        base.OnFixedTick();

        // Is there a coroutine to add? Add it.
        if (addCoroutine != null) {
            coroutineStack.Push(addCoroutine);
            addCoroutine = null;
        }
        if (coroutineStack.Count == 0) {
            // No coroutines at all, do nothing
            return;
        }

        // Have a coroutine, see if current coroutine is waiting for WaitForFixedUpdate
        System.Collections.IEnumerator cur = coroutineStack.Peek();
        // Only steps when the last yield was WaitForFixedUpdate; any other yield is stepped by
        // OnTick.
        if (cur.Current != null && cur.Current is WaitForFixedUpdate) {
            // Waiting for a fixed update, continue!
            StepCoroutine();
        }
    }

    // Step the current coroutine to its next Yield
    private void StepCoroutine()
    {
        System.Collections.IEnumerator cur = null;
        // Pops finished iterators until one advances, so the parent resumes in the same step its
        // child ends.
        while (coroutineStack.Count > 0) {
            cur = coroutineStack.Peek();
            if (!cur.MoveNext()) {
                // If the current coroutine is finished,
                // step to the next one, if it exists; otherwise, there will be no current
                if (coroutineStack.Count > 0) {
                    coroutineStack.Pop();
                }
            } else {
                // Coroutine has not finished, wait for any queued wait commands
                break;
            }
        }

        // cur can be non-null with an empty stack when the last iterator just finished.
        if (cur == null || coroutineStack.Count == 0) {
            // No current coroutine at all, do nothing
            return;
        }

        // Coroutine stack still has coroutines to run, or a new coroutine is added
        if (cur.Current is System.Collections.IEnumerator) {
            // New coroutine given
            coroutineStack.Push(cur.Current as System.Collections.IEnumerator);
        }
    }
}

///<summary>Base state for a statemachine
///
///</summary>
public class OLState<StateEnum> where StateEnum : System.IConvertible, System.IComparable
{
    private OLStateMachine<StateEnum> _myMachine;

    /// <summary>
    /// Runs once per closed type, so using a non-enum StateEnum fails on first use rather than at
    /// compile time.
    /// </summary>
    static OLState()
    {
        if (!typeof(StateEnum).IsEnum) {
            throw new System.ArgumentException("OLState<something that isn't an enum> is invalid");
        }
    }

    public StateEnum stateVal
    {
        get;
        private set;
    }

    // Should only be getting set once on addstate
    public OLStateMachine<StateEnum> myMachine
    {
        get { return _myMachine; }
        set {
            // A state can belong to only one machine; adding it to a second one throws.
            if (_myMachine != null) {
                throw new System.InvalidOperationException("myMachine should only get set once!  Something is wrong here.");
            }
            _myMachine = value;
        }
    }

    public OLState(StateEnum myStateEnumVal)
    {
        stateVal = myStateEnumVal;
    }

    private System.Collections.IEnumerator currentTick;

    // Called when a state becomes active
    public virtual void OnStateEnter()
    {
    }

    // Called when a state is no longer active -- nextState is the state being moved into from this one
    public virtual void OnStateExit(StateEnum nextState)
    {
    }

    // Called when the state machine ticks and this state is active
    public virtual void OnTick() { }

    // Called when the state machine fixed ticks and this state is active
    public virtual void OnFixedTick()
    {
    }
}

///<summary>Base class for a statemachine
///Requires an enum listing StateEnums for all states
/// </summary>
public class OLStateMachine<StateEnum> where StateEnum : System.IConvertible, System.IComparable
{
    public OLState<StateEnum> currentState
    {
        get;
        private set;
    }

    public StateEnum previousState
    {
        get;
        private set;
    }

    public StateEnum state
    {
        get {
            return currentState.stateVal;
        }
    }

    private Dictionary<StateEnum, OLState<StateEnum>> states;

    static OLStateMachine()
    {
        if (!typeof(StateEnum).IsEnum) {
            throw new System.ArgumentException("OLStateMachine<something that isn't an enum> is invalid");
        }
    }

    public OLStateMachine(int startingCapacity)
    {
        states = new Dictionary<StateEnum, OLState<StateEnum>>(startingCapacity);
    }

	public void AddState(OLState<StateEnum> state)
	{
		// Dictionary.Add throws on a duplicate state value, so each enum value may be added once.
		states.Add(state.stateVal, state);
		state.myMachine = this;
	}

    public void Startup(StateEnum startState)
    {
        // Set before the running check, so previousState equals the start state until the first
        // real transition.
        previousState = startState;
        if (currentState != null) {
            throw new System.InvalidOperationException("State machine is already running!");
        }
        SetState(startState);
    }

	public void SetState(StateEnum newState)
	{
        // Throws KeyNotFoundException if the state was never added.
        OLState<StateEnum> next = states[newState];
        // Setting the current state again does nothing: no exit or enter callbacks.
        if(currentState != null && currentState == next)
        {
            return;
        }

        // Exit runs before currentState changes, so OnStateExit still sees the old state as
        // current and gets the new value.
        UnsetState(newState);
		currentState = next;
		currentState.OnStateEnter();
	}

	// Called from MonoBehaviour.Update()
	public void Tick()
	{
		if(currentState != null)
		{
			currentState.OnTick();
		}
	}

	// Called from MonoBehaviour.FixedUpdate()
	public void FixedTick()
	{
		if(currentState != null)
		{
			currentState.OnFixedTick();
		}
	}

    private void UnsetState(StateEnum nextState)
    {
        if (currentState != null)
        {
            currentState.OnStateExit(nextState);
            previousState = currentState.stateVal;
            currentState = null;
        }
    }
}
