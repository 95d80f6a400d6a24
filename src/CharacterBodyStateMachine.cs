/// <summary>
/// Base type for body states that act on a CharacterController via StateAdapter.
/// </summary>
public abstract class CharacterBodyStateMachine : StateAdapter<CharacterController> {	
}
