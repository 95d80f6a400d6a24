/*
 * Enter sets the controller's creeping run and jump animations and the Creeping movement settings.
 */
using static SweetMeat.Game;

public class CreepingState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-creeping";
		controller.JumpAnimationName = "jumping-creeping";
		// Creeping has no fall animation.
		controller.FallAnimationName = null;
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["Creeping"];
	}

}
