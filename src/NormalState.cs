/*
 * Enter restores the controller's normal run, jump and fall animations and the Normal movement
 * settings.
 */
using static SweetMeat.Game;

public class NormalState : CharacterBodyStateMachine {

	public override void Enter(CharacterController controller) {
		controller.RunAnimationName = "running-normal";
		controller.JumpAnimationName = "jumping-normal";
		controller.FallAnimationName = "falling-normal";
		controller.bodyStateMovementInfo = MovementInfo.statesInfos["Normal"];
	}

}
