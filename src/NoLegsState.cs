/*
 * Enter sets the legless run, jump and fall animations and looks up the NoLegs movement settings
 * by key.
 */
using static SweetMeat.Game;

public class NoLegsState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-no-legs";
		controller.JumpAnimationName = "jumping-no-legs";
		controller.FallAnimationName = "falling-no-legs";
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["NoLegs"];
	}
}
