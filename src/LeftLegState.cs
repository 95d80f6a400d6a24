/*
 * Enter switches the controller to left-leg-only animations for running, jumping and falling.
 */
using static SweetMeat.Game;

public class LeftLegState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-l-leg";
		controller.JumpAnimationName = "jumping-l-leg";
		controller.FallAnimationName = "falling-l-leg";
		// Shares the OneLeg movement settings with RightLegState.
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["OneLeg"];
	}

}
