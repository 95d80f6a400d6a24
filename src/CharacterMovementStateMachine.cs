/// <summary>
/// Base type for movement states whose owner is a CharacterController.
/// </summary>
public abstract class CharacterMovementStateMachine : StateAdapter<CharacterController>
{
    protected CharacterMovementStateMachine() { }
}
