/*
 * Character movement as a set of states (idle, on ground, jump, fall, dead), each with Enter,
 * Update and Exit hooks that receive the CharacterController. The states hand control to one
 * another by assigning a state constant to controller.MovementStateMachine.State. Ground goes to
 * jump on a touch or to fall when the floor is gone, jump goes to ground or fall, and fall returns
 * to ground. FallState times the fall and turns it into leg damage on Exit.
 */
using UnityEngine;
using DG.Tweening;
using SweetMeat;

public class IdleState : CharacterMovementStateMachine
{
	public override void Enter (CharacterController controller)
	{
		controller.SetIdleAnimation ();
        // Idle lets gravity act but holds the body still horizontally; Exit lifts only the X
        // freeze and keeps rotation locked.
        controller.GetComponent<Rigidbody2D>().isKinematic = false;
        controller.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
    }

	public override void Exit (CharacterController controller)
	{
        controller.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
	}
}

public class OnGroundState : CharacterMovementStateMachine
{
	/// <summary>
	/// False on the first Enter, so the landing effect is skipped the first time; every later Enter
	/// plays it.
	/// </summary>
	private bool playEffect = false;

	public override void Enter (CharacterController controller)
	{
		if (playEffect)
		{
			controller.PlayMovementEffect("landing");
		}
		
		controller.SetRunAnimation ();

		playEffect = true;
	}
	
	public override void Update (CharacterController controller)
	{
		// A new touch takes priority over losing the floor, and the character only keeps running
		// when neither happens.
		if (SweetMeat.Input.JustTouched)
		{
			controller.MovementStateMachine.State = CharacterController.JUMP_STATE;
		}
		else if (!controller.IsCloseFloor)
		{
			controller.MovementStateMachine.State = CharacterController.FALL_STATE;
		}
		else
		{
            controller.Move();
        }
	}
}

public class JumpState : CharacterMovementStateMachine
{
	private float enterTime;
    private float longJumpCountdown;
    private int jumpCount = 0;

    public override void Enter (CharacterController controller)
	{
        enterTime = Time.time;

        controller.SetJumpAnimation();   
        controller.PlayMovementEffect("jumping");
        controller.Jump();
        longJumpCountdown = SweetMeat.Game.MovementInfo.LongJumpTimeout;
    }

    public override void Update(CharacterController controller)
    {
        if (!SweetMeat.Input.IsTouching)
        {
            // Once zeroed the countdown is only reset in Enter, so releasing the touch ends the
            // extra lift for the rest of this jump even if touching resumes.
            longJumpCountdown = 0;
        }

        if (longJumpCountdown > 0)
        {
            longJumpCountdown -= Time.deltaTime;
            controller.LongJump();
        }

        // The floor is not checked for the first 0.1 s, so the frames right after Jump(), when the
        // body can still touch the floor, do not send it straight back to ground.
        if (Time.time-enterTime >= 0.1f)
        {
            if (controller.IsOnFloor)
            {
                controller.MovementStateMachine.State = CharacterController.ON_GROUND_STATE;
            }
        } 

		// This runs after the floor check, so if both hold in one update the fall state is
		// assigned last.
		if (controller.IsFalling)
		{
			controller.MovementStateMachine.State = CharacterController.FALL_STATE;
		}
	}
}

public class FallState : CharacterMovementStateMachine
{
    private float enterTime;

    public override void Enter(CharacterController controller)
    {
        controller.SetFallGravityScale();
        controller.SetFallAnimation();
        enterTime = Time.time;
    }

	public override void Update (CharacterController controller)
	{
		if (controller.IsCloseFloor)
		{
			controller.MovementStateMachine.State = CharacterController.ON_GROUND_STATE;
		}
	}

    public override void Exit(CharacterController controller)
    {
        // Seconds spent falling. With |gravity.y| of 20, a 2 s fall gives 2*20/40 = 1, so each leg
        // takes 200 hp and trauma grows by 4. With a broken leg the time is tripled and damage
        // applies whatever the fall length.
        float damage = Time.time - enterTime;

        var legBroken = (controller.BodyStateMachine.State == CharacterController.LEFT_LEG_STATE ||
                        controller.BodyStateMachine.State == CharacterController.RIGHT_LEG_STATE);

        if (legBroken)
        {
            damage *= 3;
        } 

        if (damage * Mathf.Abs(Physics2D.gravity.y) / 40 >= 1 || legBroken)
        {
            int hp = (int)(100f * damage);
            controller.HurtBodyPart(Ragdoll.LEFT_LEG, hp);
            controller.HurtBodyPart(Ragdoll.RIGHT_LEG, hp);
            controller.AddTrauma(damage * 2);   
        }

        controller.SetNormalGravityScale();
    }
}

public class DeadState : CharacterMovementStateMachine
{
    public override void Enter(CharacterController controller)
    {
        controller.GetComponent<Rigidbody2D>().isKinematic = true;
        controller.GetComponent<Ragdoll>().Kill();
        controller.StopAnimations();

        if (controller.OnDead != null)
            controller.OnDead.Invoke();
    }

    public override void Update(CharacterController controller)
    {
        if (controller.OnDeadUpdate != null)
            controller.OnDeadUpdate.Invoke();
    }
}
