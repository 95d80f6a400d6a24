/*
 * Enter switches the controller to right-leg-only run, jump and fall animations.
 */
using static SweetMeat.Game;

public class RightLegState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-r-leg";
		controller.JumpAnimationName = "jumping-r-leg";
		controller.FallAnimationName = "falling-r-leg";
		// Same OneLeg movement settings as LeftLegState.
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["OneLeg"];
	}

}
