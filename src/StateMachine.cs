using System;

/// <summary>
/// Holds the current state of an owner. Setting State exits the old state and enters the new one;
/// changedStateListeners hears (previous, current) after each change.
/// </summary>
public interface StateMachine<E, S> where S : State<E>
{
    S State { get; set; }
    Action<S, S> changedStateListeners { get; set; }

    void Update();
    bool IsInState(S state);
}
