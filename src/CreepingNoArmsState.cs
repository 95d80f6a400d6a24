/*
 * Enter points the controller at armless creeping animations and its movement settings.
 */
using static SweetMeat.Game;

public class CreepingNoArmsState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-creeping-no-arms";
		controller.JumpAnimationName = "jumping-creeping-no-arms";
		// Null leaves this state with no fall animation.
		controller.FallAnimationName = null;
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["CreepingNoArms"];
	}

}
