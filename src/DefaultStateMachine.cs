using System;

/// <summary>
/// The plain StateMachine. The new state is already current while the old one runs its Exit, so an
/// Exit can read where the machine is going.
/// </summary>
public class DefaultStateMachine<E, S> : StateMachine<E, S> where S : State<E>
{
    private E owner;
    private S currentState;
    private S previousState;
    private Action<S, S> listeners;

    public DefaultStateMachine(E owner)
    {
        this.owner = owner;
    }

    public S State
    {
        get
        {
            return currentState;
        }
        set
        {
            S oldState = currentState;
            previousState = oldState;
            currentState = value;

            if (oldState != null)
            {
                oldState.Exit(owner);
            }
            if (value != null)
            {
                value.Enter(owner);
            }

            if (listeners != null)
            {
                listeners(oldState, value);
            }
        }
    }

    public Action<S, S> changedStateListeners
    {
        get
        {
            return listeners;
        }
        set
        {
            listeners = value;
        }
    }

    public void Update()
    {
        if (currentState != null)
        {
            currentState.Update(owner);
        }
    }

    public bool IsInState(S state)
    {
        return currentState != null && ReferenceEquals(currentState, state);
    }

    public S GetPreviousState()
    {
        return previousState;
    }
}
