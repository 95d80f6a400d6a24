/*
 * Drives a Spine-animated runner character in Unity. It loads the chosen character's skeleton,
 * tracks per-limb strength and loss, and offers movement primitives (Move, Jump, LongJump, Stop)
 * and animation setters to the body and movement state machines, which are ticked in FixedUpdate.
 * Update ramps speed with run time and fades the temporary immunity shield. It also kills the
 * character when a short rightward ray hits floor geometry, and sweeps rays below the foot to set
 * onFloor, closeToFloor and a smoothed ground normal that Move follows. Initialize must run before
 * play, since it fills the body-part lists and sets the first states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;
using Spine;
using Spine.Unity;
using SweetMeat;

public class CharacterController : MonoBehaviour
{

    /// <summary>
    /// Body-shape state (normal, one leg, no legs, creeping); its changes are relayed to
    /// changeBodyStateListeners.
    /// </summary>
    private StateMachine<CharacterController, CharacterBodyStateMachine> bodyStateMachine;
    public Action<CharacterBodyStateMachine, CharacterBodyStateMachine> changeBodyStateListeners;

    public StateMachine<CharacterController, CharacterBodyStateMachine> BodyStateMachine
    {
        get { return bodyStateMachine; }
    }

    /// <summary>
    /// Movement state (idle, on ground, jump, fall, dead); IsDead, Update, StartRun and Kill all
    /// consult it.
    /// </summary>
    private StateMachine<CharacterController, CharacterMovementStateMachine> movementStateMachine;
    public Action<CharacterMovementStateMachine, CharacterMovementStateMachine> changeMovementStateListeners;

    public StateMachine<CharacterController, CharacterMovementStateMachine> MovementStateMachine
    {
        get { return movementStateMachine; }
    }

    /// <summary>
    /// Raised by BurnBodyPartWith and StopBurningBodyPart with the affected part index.
    /// </summary>
    public Action<int> characterBurnedWithFire;
    public Action<int> characterBurnedWithAcid;
    public Action<int> characterStopedBurning;

    /// <summary>
    /// Smoothed, unit-length floor normal built in Update; it stays zero until the first ground ray
    /// hits, and Move walks along its tangent.
    /// </summary>
    private Vector2 groundNormal;

    /// <summary>
    /// These tuning values are cached from Game.MovementInfo by MovementInfoUpdated and refreshed
    /// whenever Game raises movementInfoListeners.
    /// </summary>
    private float initialAnimationTimeScale;
    private float maxAnimationTimeScale;
    private float animationTimeScaleMultiplier;

    private float initialSpeed;
    private float maxSpeed;
    private float maxSpeedInSeconds;
    private float jumpForce;
    private float fallGravityScale;

    /// <summary>
    /// Scales the LongJump impulse relative to the normal jump force.
    /// </summary>
    private float longJumpForceRatio;

    [SerializeField] private SpriteRenderer shieldSprite;
    [SerializeField] private Transform shieldGlow;

    /// <summary>
    /// Awake reads both CameraController and CameraSetter from this object, so it must be assigned
    /// in the inspector.
    /// </summary>
    [SerializeField] private GameObject secondaryCameraObejct;
    private CameraController cameraController;
    private CameraSetter cameraSetter;

    [SerializeField] private SkeletonAnimation movementEffectsSpine;
    [SerializeField] private SkeletonAnimation hitSpine;

    [SerializeField] UnityEvent onDead;
    [SerializeField] UnityEvent onDeadUpdate;
    public UnityEvent OnDead
    {
        get { return onDead; }
    }

    public UnityEvent OnDeadUpdate
    {
        get { return onDeadUpdate; }
    }

    private int floorLayer;
    private int floorMockupLayer;

    private SkeletonAnimation skeletonAnimation;
    private Ragdoll ragdoll;
    private CollisionsDetectorsController collisionsDetectorsController;
    private Rigidbody2D body;
    private CircleCollider2D footCollider;
    private Transform headTransform;

    private CharacterSoundController soundController;

    /// <summary>
    /// Read-only view indexed by the Ragdoll part constants; entries become false only through
    /// DeactivateBodyPart.
    /// </summary>
    public ReadOnlyCollection<bool> BodyPartsActive
    {
        get { return bodyPartsActive.AsReadOnly(); }
    }

    /// <summary>
    /// Parallel lists of nine entries each, filled by Initialize; HurtBodyPart lowers strength, and
    /// a part is lost once its strength reaches zero or below.
    /// </summary>
    private List<bool> bodyPartsActive = new List<bool>();
    private List<float> bodyPartsStrength = new List<float>();

    /// <summary>
    /// Indices of the lower head and the upper and lower torso parts.
    /// </summary>
    public static int[] deadlyParts = new int[] { Ragdoll.LOWER_HEAD, Ragdoll.UPPER_TORSO, Ragdoll.LOWER_TORSO };

    /// <summary>
    /// Static, so every controller uses the same state instances; each machine is constructed with
    /// its controller as owner.
    /// </summary>
    public static readonly NormalState NORMAL_STATE = new NormalState();
    public static readonly LeftLegState LEFT_LEG_STATE = new LeftLegState();
    public static readonly RightLegState RIGHT_LEG_STATE = new RightLegState();
    public static readonly NoLegsState NO_LEGS_STATE = new NoLegsState();
    public static readonly CreepingState CREEPING_STATE = new CreepingState();
    public static readonly CreepingNoArmsState CREEPING_NO_ARMS_STATE = new CreepingNoArmsState();

    public static readonly IdleState IDLE_STATE = new IdleState();
    public static readonly OnGroundState ON_GROUND_STATE = new OnGroundState();
	public static readonly JumpState JUMP_STATE = new JumpState();
	public static readonly FallState FALL_STATE = new FallState();
    public static readonly DeadState DEAD_STATE = new DeadState();

    private Character character;
    private Spine.AnimationState animationState;
    /// <summary>
    /// Per-body-state multipliers and step mode read by Move, Jump and LongJump; it is public and
    /// not assigned in this class.
    /// </summary>
    public BodyStateMovementInfo bodyStateMovementInfo;

    private string runAnimationName;
    private string jumpAnimationName;
    private string fallAnimationName;

    /// <summary>
    /// The setters below store the name and switch track 0 at once only when the matching movement
    /// state is active; otherwise the name waits for the next Set*Animation call.
    /// </summary>
    public string RunAnimationName
    {
        set
        {
            runAnimationName = value;
            if (movementStateMachine.IsInState(ON_GROUND_STATE))
            {
                SetRunAnimation();
            }
        }
    }

    public string JumpAnimationName
    {
        set
        {
            jumpAnimationName = value;
            if (movementStateMachine.IsInState(JUMP_STATE))
            {
                SetJumpAnimation();
            }
        }
    }

    public string FallAnimationName
    {
        set
        {
            fallAnimationName = value;
            if (movementStateMachine.IsInState(FALL_STATE))
            {
                SetFallAnimation();
            }
        }
    }

    /// <summary>
    /// Set by the DoStep Spine event and consumed by Move when steps are not continuous.
    /// </summary>
    private bool step;
    /// <summary>
    /// Seconds spent running since Initialize; it drives the speed ramp.
    /// </summary>
    private float runTime;
    private float speed;
    private float difficultyMultiplier;

    /// <summary>
    /// desiredSpeed is the target for the current Move call; actualSpeed trails it with exponential
    /// smoothing and also drives the animation time scale.
    /// </summary>
    private float desiredSpeed;
    private float actualSpeed;

    public float ActualSpeed
    {
        get { return actualSpeed; }
    }

    private bool closeToFloor;
    private bool onFloor;
    /// <summary>
    /// While immune, the character ignores Floor and collides with FloorMockup, ground checks use
    /// FloorMockup, and the wall check is skipped; Update ends it after five seconds of running.
    /// </summary>
    private bool immune;
    private float immuneAccum;
    /// <summary>
    /// Latched true by the wall check so the fatal hit is handled once; only Initialize clears it.
    /// </summary>
    private bool hittingWall;

    public bool IsCloseFloor
    {
        get { return closeToFloor; }
    }

    public bool IsOnFloor
    {
        get { return onFloor; }
    }

    public bool IsImmune
    {
        get { return immune; }
    }

    public bool IsDead
    {
        get { return movementStateMachine.IsInState(DEAD_STATE); }
    }

    /// <summary>
    /// True while moving downward and not touching the floor.
    /// </summary>
    public bool IsFalling
    {
        get { return body.velocity.y < 0f && !IsOnFloor; }
    }

    /// <summary>
    /// Caches components and reads the movement tuning once, before OnEnable subscribes to later
    /// changes.
    /// </summary>
    void Awake()
    {
        soundController = GetComponent<CharacterSoundController>();
        bodyStateMachine = new DefaultStateMachine<CharacterController, CharacterBodyStateMachine>(this);
        movementStateMachine = new DefaultStateMachine<CharacterController, CharacterMovementStateMachine>(this);

        footCollider = GetComponent<CircleCollider2D>();

        floorLayer = LayerMask.GetMask("Floor");
        floorMockupLayer = LayerMask.GetMask("FloorMockup");

        skeletonAnimation = GetComponent<SkeletonAnimation>();
        ragdoll = GetComponent<Ragdoll>();
        collisionsDetectorsController = GetComponent<CollisionsDetectorsController>();
        body = GetComponent<Rigidbody2D>();
        cameraController = secondaryCameraObejct.GetComponent<CameraController>();
        cameraSetter = secondaryCameraObejct.GetComponent<CameraSetter>();

        MovementInfoUpdated();
    }

    /// <summary>
    /// Subscriptions mirror OnDisable, so repeated enable cycles never stack handlers.
    /// </summary>
    void OnEnable()
    {
        bodyStateMachine.changedStateListeners += BodyStateChanged;
        movementStateMachine.changedStateListeners += MovementStateChanged;
        Game.movementInfoListeners += MovementInfoUpdated;
    }

    void OnDisable()
    {
        bodyStateMachine.changedStateListeners -= BodyStateChanged;
        movementStateMachine.changedStateListeners -= MovementStateChanged;
        Game.movementInfoListeners -= MovementInfoUpdated;
    }

    void BodyStateChanged(CharacterBodyStateMachine prevState, CharacterBodyStateMachine currentState)
    {
        if (changeBodyStateListeners != null)
        {
            changeBodyStateListeners(prevState, currentState);
        }
    }

    void MovementStateChanged(CharacterMovementStateMachine prevState, CharacterMovementStateMachine currentState)
    {
        if (changeMovementStateListeners != null)
        {
            changeMovementStateListeners(prevState, currentState);
        }
    }

    private void MovementInfoUpdated() {
        initialAnimationTimeScale = Game.MovementInfo.InitialAnimationTimeScale;
        maxAnimationTimeScale = Game.MovementInfo.MaxAnimationTimeScale;
        initialSpeed = Game.MovementInfo.InitialSpeed;
        maxSpeed = Game.MovementInfo.MaxSpeed;
        maxSpeedInSeconds = Game.MovementInfo.MaxSpeedInSeconds;
        // Maps speed above initialSpeed to extra time scale; time scales 1 to 2 over speeds 5 to
        // 10 give 0.2, so actualSpeed 7.5 plays at 1.5. InitialSpeed and MaxSpeed must differ, or
        // the float division yields infinity or NaN.
        animationTimeScaleMultiplier = (maxAnimationTimeScale - initialAnimationTimeScale) / (maxSpeed - initialSpeed);
        jumpForce = Game.MovementInfo.JumpForce;
        fallGravityScale = Game.MovementInfo.FallGravityScale;
        longJumpForceRatio = Game.MovementInfo.LongJumpForceRatio;
    }

    /// <summary>
    /// Skips reloading when the session character is already loaded; a different one goes through
    /// the full reload.
    /// </summary>
    public void Initialize()
    {
        if(character == Session.Character)
        {
            return;
        }
        Initialize(Session.Character);
    }

    /// <summary>
    /// Rebuilds the character for a new run: loads and resets its Spine data, rebinds the DoStep
    /// listener, restores all nine body parts at full strength, and resets both state machines to
    /// normal and idle. It then reinitializes the ragdoll, collision detectors, and sound and
    /// particle controllers.
    /// </summary>
    public void Initialize(Character character)
    {
        // Reactivar colliders
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("FreeRagdoll"), LayerMask.NameToLayer("Floor"), false);
        // A dead character is moved back to the camera setter's main position before the reset.
        if (IsDead)
        {
            // Reseteo la posicion del personaje
            transform.position = cameraSetter.MainPosition;
        }

        // Clearing these re-arms the wall check and restarts the speed ramp from the beginning.
        hittingWall = false;
        runTime = 0f;
        this.character = character;
        // Cargar SkeletonData del personje
        string characterId = character.Handler;

        // The resource path repeats the handler; handler h loads
        // Characters/Spines/h/h_SkeletonData.
        SkeletonDataAsset skeletonDataAsset = (SkeletonDataAsset)Resources.Load(string.Format("Characters/Spines/{0}/{0}_SkeletonData", characterId), typeof(SkeletonDataAsset));
        // Mix and scale are written on the asset before the Reset and Initialize calls below
        // rebuild from it.
        skeletonDataAsset.defaultMix = 0.4f;
        skeletonDataAsset.scale = 0.002f;

        skeletonAnimation.skeletonDataAsset = skeletonDataAsset;
        if (skeletonAnimation.skeletonDataAsset != null)
        {
            foreach (var item in skeletonAnimation.skeletonDataAsset.atlasAssets)
            {
                if (item != null)
                    item.Reset();
            }

            skeletonAnimation.skeletonDataAsset.Reset();
        }

        skeletonAnimation.Initialize(true);


        // Detaches from the previous AnimationState, then removes before adding on the new one, so
        // AnimationState_Event is attached exactly once even when the same state object comes
        // back.
        if (animationState != null)
        {
            animationState.Event -= AnimationState_Event;
        }
        animationState = GetComponent<SkeletonAnimation>().state;
        animationState.Event -= AnimationState_Event;
        animationState.Event += AnimationState_Event;

        bodyPartsActive.Clear();
        bodyPartsStrength.Clear();

        // One entry per Ragdoll part index; each starts at the game default strength scaled by the
        // character's multiplier, so 100 times 1.5 gives 150.
        for (int i = 0, l = 9; i < l; i++)
        {
            bodyPartsActive.Add(true);
            bodyPartsStrength.Add(Game.CharacterDefaultStrength * character.StrengthMultiplier);
        }

        bodyStateMachine.State = NORMAL_STATE;
        movementStateMachine.State = IDLE_STATE;

        ragdoll.Initialize();
        collisionsDetectorsController.Initialize();

        GetComponent<CharacterSoundController>().Subscribe();
        GetComponent<CharacterParticlesController>().Subscribe();
        GetComponent<CharacterParticlesController>().ChangeCharacterParticle();
        GetComponent<CharacterParticlesController>().Initialized();

        // Head bone transform used by CheckIsUnderFloorMockupLayer, looked up after the ragdoll is
        // initialized.
        headTransform = ragdoll.GetBoneTransform(skeletonAnimation.skeleton.FindBone("head_lower"));
    }

    /// <summary>
    /// Only the DoStep event matters; it arms one impulse for the next Move.
    /// </summary>
    void AnimationState_Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name == "DoStep")
        {
            step = true;
        }
    }


    void Update()
    {
        // Nothing below runs while idle or dead, so speed, the immunity timer, the wall check and
        // the floor probes all freeze.
        if (movementStateMachine.IsInState(IDLE_STATE) || movementStateMachine.IsInState(DEAD_STATE))
        {
            return;
        }

        runTime += Time.deltaTime;
        // Ramp progress is runTime over maxSpeedInSeconds, clamped to 0..1; 5 s into a 10 s ramp
        // gives 0.5, and after the ramp time it stays at 1.
        speed = Interpolation.SineOut(initialSpeed, maxSpeed, Mathf.Clamp(runTime / maxSpeedInSeconds, 0f, 1f));

        // Shield alpha and glow scale follow 1 - (0.2t)^5 plus a sine wobble of amplitude 1/15,
        // clamped to 0..1. At t = 0 this is 1; at t = 5 the ease term is 0 and the wobble
        // sin(6^2.5 degrees)/15 is about 0.067, just as immunity ends.
        if (immune)
        {
            immuneAccum += Time.deltaTime;
            float x = immuneAccum * 0.2f;
            float ease = -Mathf.Pow(x, 5f);
            float easeAndOne = ease + 1;

            float x2 = 1.2f * immuneAccum;
            float x2Acc = Mathf.Pow(x2, 2.5f);
            float sinCal = Mathf.Sin(Mathf.Deg2Rad * x2Acc);
            float sinDiv15 = sinCal / 15f;
            float sumAndAbs = Mathf.Clamp(Mathf.Abs(easeAndOne + sinDiv15), 0, 1);

            shieldSprite.color = new Color(shieldSprite.color.r, shieldSprite.color.g, shieldSprite.color.b, sumAndAbs);
            shieldGlow.transform.localScale = new Vector3(sumAndAbs, sumAndAbs, 1);

            // Restores the collision setup that Immune changed and hides the shield.
            if (immuneAccum >= 5f)
            {
                UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("Character"), UnityEngine.LayerMask.NameToLayer("Floor"), false);
                UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("Character"), UnityEngine.LayerMask.NameToLayer("FloorMockup"), true);
                UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("CollisionDetector"), UnityEngine.LayerMask.NameToLayer("Obstacle"), false);
                immune = false;
                shieldSprite.gameObject.SetActive(false);
            }
        }

        // Check si el personaje esá chocando contra un pincho

        if (!hittingWall && !immune)
        {
            // Two rightward rays from the foot: one at its centre reaching 1.15 radii, one 0.8
            // radii higher reaching 1.25 radii; any Floor hit in front counts as fatal.
            Vector2 castingPoint = transform.position;
            castingPoint += footCollider.offset;

            RaycastHit2D raycastHit2D = Physics2D.Raycast(castingPoint, Vector2.right, footCollider.radius * 1.15f, floorLayer);
            RaycastHit2D raycastHit2D2 = Physics2D.Raycast(castingPoint + Vector2.up * footCollider.radius * 0.8f, Vector2.right, footCollider.radius * 1.25f, floorLayer);

            hittingWall = raycastHit2D || raycastHit2D2;

            if (hittingWall)
            {
                soundController.PlayHurt();
                AddTrauma(1f);

                string chunkKiller = string.Empty;
                // The lower ray takes precedence when both hit.
                GameObject obj = raycastHit2D ? raycastHit2D.transform.gameObject : raycastHit2D2.transform.gameObject;
                Vector3 colliderPos = raycastHit2D ? raycastHit2D.point : raycastHit2D2.point;

                // For an obstacle, the killer chunk is the nearest ancestor with a Chunk
                // component, and the loop expects one to exist; other floor pieces report their
                // direct parent's name and clear killerObstacle.
                if (obj.GetComponent<ObstacleController>() != null)
                {
                    Transform dad = obj.transform.parent;
                    while (dad.GetComponent<Chunk>() == null)
                    {
                        dad = dad.parent;
                    }
                    chunkKiller = dad.name;
                    Session.killerObstacle = obj.transform.name;
                }
                else
                {
                    chunkKiller = obj.transform.parent.name;
                    Session.killerObstacle = string.Empty;
                }

                // The cause is recorded in Session before the hit effect and the switch to dead.
                Session.killerChunkName = chunkKiller;
                PlayHit(colliderPos);
                Kill();
            }
        }

        Vector2 origin = transform.position;
        origin += footCollider.offset;

        if (animationState != null)
        {
            // Time scale grows linearly with actualSpeed, using the multiplier from
            // MovementInfoUpdated.
            animationState.TimeScale = initialAnimationTimeScale + (actualSpeed - initialSpeed) * animationTimeScaleMultiplier;
        }

        // A zero-distance circle cast of 1.1 foot radii acts as an overlap test around the foot;
        // while immune it tests FloorMockup instead of Floor.
        onFloor = Physics2D.CircleCast(origin, footCollider.radius * 1.1f, Vector2.down, 0f, immune ? floorMockupLayer : floorLayer);

        closeToFloor = false;

        Vector2 closeGroundNormal = Vector2.zero;
        int closeGroundNormalCount = 0;

        // Nine rays (i = 0..8) at 30, 45 ... 150 degrees, each Vector2.left rotated
        // counterclockwise, fan beneath the foot from lower left through straight down at 90 to
        // lower right.
        float startAngle = 30f;
        float endAngle = 150f;
        int sweeps = 8;

        float sweepAngle = (endAngle - startAngle) / sweeps;

        for (int i = 0; i <= sweeps; i++)
        {
            float angle = startAngle + sweepAngle * i;
            // The easing input is the angle folded about 90, divided by 90: 1 straight down and
            // 1/3 at the outer rays; the length factor is interpolated between 1 and 1.5 radii
            // from it.
            float easingEndRatio = Interpolation.Sine(1, 1.5f, (angle > 90 ? Mathf.Abs(angle - 180) : angle) / 90);
            float finalRadio = footCollider.radius * easingEndRatio;
            Vector2 finalPos = Quaternion.Euler(0, 0, angle) * Vector2.left;
            RaycastHit2D[] raycastHit2Ds = Physics2D.RaycastAll(origin, finalPos, finalRadio, immune ? floorMockupLayer : floorLayer);
            for (int j = 0, l = raycastHit2Ds.Length; j < l; j++)
            {
                RaycastHit2D raycastHit2D = raycastHit2Ds[j];
                // Trigger colliders neither count as floor nor affect the normal.
                if (raycastHit2D.collider.isTrigger) continue;
                closeToFloor = true;
                closeGroundNormal += raycastHit2D.normal;
                closeGroundNormalCount++;
            }
        }

        // The mean of this frame's hit normals is blended 35% into the running normal and
        // renormalized; with no hits the previous normal is kept. Starting from zero, the first
        // hit sets it to that mean's direction.
        if (closeGroundNormalCount > 0)
        {
            closeGroundNormal /= closeGroundNormalCount;
            groundNormal = groundNormal * 0.65f + closeGroundNormal * 0.35f;
            groundNormal.Normalize();
        }
    }

    /// <summary>
    /// True when no FloorMockup collider lies within 100 units straight below the head; the debug
    /// line is yellow for true, red for false.
    /// </summary>
    public bool CheckIsUnderFloorMockupLayer()
    {
        Vector3 position = headTransform.position;
        RaycastHit2D[] raycastHit2Ds = Physics2D.RaycastAll(position, Vector2.down, 100, floorMockupLayer);
        if (raycastHit2Ds.Length == 0)
        {
            Debug.DrawLine(position, position + Vector3.down * 100, Color.yellow);
        }
        else
        {
            Debug.DrawLine(position, position + Vector3.down * 100, Color.red);
        }

        return raycastHit2Ds.Length == 0;
    }

    void FixedUpdate()
    {
        // Both state machines advance on the physics step, body before movement.
        bodyStateMachine.Update();
        movementStateMachine.Update();
    }

    /// <summary>
    /// Starts a five-second immunity: shows the shield at full alpha and scale, restarts the timer,
    /// and swaps collisions so the character passes through Floor, lands on FloorMockup, and
    /// collision detectors ignore obstacles. Calling it again during immunity restarts the timer.
    /// </summary>
    public void Immune()
    {
        shieldSprite.gameObject.SetActive(true);
        shieldSprite.color = new Color(shieldSprite.color.r, shieldSprite.color.g, shieldSprite.color.b, 1);
        shieldGlow.transform.localScale = new Vector3(1, 1, 1);
        
        immune = true;
        immuneAccum = 0f;
        UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("Character"), UnityEngine.LayerMask.NameToLayer("Floor"), true);
        UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("Character"), UnityEngine.LayerMask.NameToLayer("FloorMockup"), false);
        UnityEngine.Physics2D.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("CollisionDetector"), UnityEngine.LayerMask.NameToLayer("Obstacle"), true);
    }

    public void AddTrauma(float trauma)
    {
        // Trauma accumulates on the camera controller; nothing here limits it.
        cameraController.trauma += trauma;
    }

    public void FallIntoPit()
    {
        ragdoll.ClearHipXVelocity();
    }

    public void StopBurningBodyPart(int partIndex)
    {
        if (characterStopedBurning != null)
        {
            characterStopedBurning(partIndex);
        }
    }

    /// <summary>
    /// Returns false while idle or when the part is already lost. Otherwise it tells the ragdoll to
    /// burn that part, raises the fire or acid listener and returns true. Indices outside the list
    /// throw.
    /// </summary>
    public bool BurnBodyPartWith(int partIndex, BurnTypes burnType)
    {
        if (movementStateMachine.IsInState(IDLE_STATE))
        {
            return false;
        }
        if (bodyPartsActive[partIndex])
        {
            switch (partIndex)
            {
                case Ragdoll.UPPER_HEAD:
                    ragdoll.BurnUpperHead();
                    break;
                case Ragdoll.LOWER_HEAD:
                    ragdoll.BurnLowerHead();
                    break;
                case Ragdoll.UPPER_TORSO:
                    ragdoll.BurnUpperTorso();
                    break;
                case Ragdoll.MID_TORSO:
                    ragdoll.BurnMidTorso();
                    break;
                case Ragdoll.LOWER_TORSO:
                    ragdoll.BurnLowerTorso();
                    break;
                case Ragdoll.LEFT_ARM:
                    ragdoll.BurnLeftArm();
                    break;
                case Ragdoll.RIGHT_ARM:
                    ragdoll.BurnRightArm();
                    break;
                case Ragdoll.LEFT_LEG:
                    ragdoll.BurnLeftLeg();
                    break;
                case Ragdoll.RIGHT_LEG:
                    ragdoll.BurnRightLeg();
                    break;
            }

            switch (burnType)
            {
                case BurnTypes.FIRE:
                    if (characterBurnedWithFire != null)
                    {
                        characterBurnedWithFire(partIndex);
                    }
                    break;
                case BurnTypes.ACID:
                    if (characterBurnedWithAcid != null)
                    {
                        characterBurnedWithAcid(partIndex);
                    }
                    break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Damage is subtracted even from lost parts, and strength may go below zero; 150 strength is
    /// lost after two hits of 75.
    /// </summary>
    public bool HurtBodyPart(int partIndex, int damage)
    {
        if (movementStateMachine.IsInState(IDLE_STATE))
        {
            return false;
        }
        bodyPartsStrength[partIndex] -= damage;

        // The active flag is not cleared here; until DeactivateBodyPart runs, another hit on the
        // same part takes this branch again.
        if (bodyPartsActive[partIndex] && bodyPartsStrength[partIndex] <= 0)
        {
            switch (partIndex)
            {
                case Ragdoll.UPPER_HEAD:
                    ragdoll.LoseUpperHead();
                    break;
                case Ragdoll.LOWER_HEAD:
                    ragdoll.LoseLowerHead();
                    break;
                case Ragdoll.UPPER_TORSO:
                    ragdoll.LoseUpperTorso();
                    break;
                case Ragdoll.MID_TORSO:
                    ragdoll.LoseMidTorso();
                    break;
                case Ragdoll.LOWER_TORSO:
                    ragdoll.LoseLowerTorso();
                    // Losing the lower torso switches to creeping, or to creeping without arms
                    // when both arm flags are already false.
                    if (bodyPartsActive[Ragdoll.LEFT_ARM] || bodyPartsActive[Ragdoll.RIGHT_ARM])
                    {
                        bodyStateMachine.State = CREEPING_STATE;
                    }
                    else
                    {
                        bodyStateMachine.State = CREEPING_NO_ARMS_STATE;
                    }
                    break;
                case Ragdoll.LEFT_ARM:
                    ragdoll.LoseLeftArm();
                    break;
                case Ragdoll.RIGHT_ARM:
                    ragdoll.LoseRightArm();
                    break;
                case Ragdoll.LEFT_LEG:
                    ragdoll.LoseLeftLeg();
                    // The remaining-leg state is chosen from the other leg's active flag, which
                    // reflects whether DeactivateBodyPart has been called for it.
                    if (bodyPartsActive[Ragdoll.RIGHT_LEG])
                    {
                        bodyStateMachine.State = RIGHT_LEG_STATE;
                    }
                    else
                    {
                        bodyStateMachine.State = NO_LEGS_STATE;
                    }
                    break;
                case Ragdoll.RIGHT_LEG:
                    ragdoll.LoseRightLeg();
                    if (bodyPartsActive[Ragdoll.LEFT_LEG])
                    {
                        bodyStateMachine.State = LEFT_LEG_STATE;
                    }
                    else
                    {
                        bodyStateMachine.State = NO_LEGS_STATE;
                    }
                    break;
            }
            return true;
        }

        return false;
    }

    public void DeactivateBodyPart(int partIndex)
    {
        bodyPartsActive[partIndex] = false;
    }

    public bool Stop()
    {
        // Zeroing actualSpeed makes the next Move ramp up again from zero through the smoothing.
        actualSpeed = 0;
        body.velocity = Vector2.zero;

        return true;
    }

    /// <summary>
    /// Fails when not on the floor. Otherwise it moves along the ground tangent (groundNormal
    /// turned 90 degrees clockwise, so flat ground (0,1) gives (1,0)), tilted a further 5 degrees
    /// downward.
    /// </summary>
    public bool Move()
    {
        if (!onFloor)
        {
            return false;
        }
        float slowOnFire = 1f;

        Vector2 direction = new Vector2(groundNormal.y, -groundNormal.x);
        direction = Quaternion.Euler(0, 0, -5) * direction;

        desiredSpeed = speed * character.SpeedMultiplier * slowOnFire * bodyStateMovementInfo.SpeedMultiplier;
        // Exponential smoothing toward desiredSpeed: from 0 toward 10 it gives 2, then 3.6, then
        // 4.88.
        actualSpeed = actualSpeed * 0.8f + desiredSpeed * 0.2f;

        direction *= actualSpeed;

        Debug.DrawRay(body.position, direction);

        // An impulse of (target - velocity) times mass changes velocity by exactly that
        // difference, so the body's velocity becomes the target. Continuous bodies do this on
        // every call; stepping bodies only after a DoStep event, which is then consumed.
        if (bodyStateMovementInfo.ContinuousStep)
        {
            Vector2 force = (direction - body.velocity) * body.mass;

            body.AddForce(force, ForceMode2D.Impulse);
        }
        else if (step)
        {
            body.AddForce((direction - body.velocity) * body.mass, ForceMode2D.Impulse);
            step = false;
        }


        return true;
    }

    /// <summary>
    /// Needs closeToFloor rather than onFloor. Velocity is set outright to the target: vertically
    /// jumpForce times the body-state multiplier, horizontally speed remapped from
    /// initialSpeed..maxSpeed onto a range ending 35% of the way up, so speeds 5..15 map onto
    /// 5..8.5.
    /// </summary>
    public bool Jump()
    {
        if (!IsCloseFloor)
        {
            return false;
        }

        Vector2 forceVector = (new Vector2(
            MathUtils.Map(speed, initialSpeed, maxSpeed, initialSpeed, initialSpeed + (maxSpeed - initialSpeed) * 0.35f),
            jumpForce * bodyStateMovementInfo.JumpForceMultiplier
        ) - body.velocity) * body.mass;

        body.AddForce(forceVector, ForceMode2D.Impulse);

        return true;
    }

    /// <summary>
    /// Unlike Jump, this adds to the current velocity without cancelling it and has no floor check;
    /// the vertical velocity gain is jumpForce times the body-state multiplier times
    /// longJumpForceRatio.
    /// </summary>
    public void LongJump()
    {
        Vector2 forceVector =new Vector2(0, jumpForce * body.mass * bodyStateMovementInfo.JumpForceMultiplier) * longJumpForceRatio;

        body.AddForce(forceVector, ForceMode2D.Impulse);
    }

    public void JumpBackForce() {
    }

    /// <summary>
    /// The animation setters all use track 0; idle and run loop, while jump and fall play once.
    /// </summary>
    public void SetIdleAnimation()
    {
        animationState.SetAnimation(0, "idle", true);
    }

    public void SetRunAnimation()
    {
        animationState.SetAnimation(0, runAnimationName, true);
    }

    public void SetJumpAnimation()
    {
        animationState.SetAnimation(0, jumpAnimationName, false);
    }

    public void SetFallAnimation()
    {
        // A null fall name leaves the current animation playing.
        if (fallAnimationName != null)
        {
            animationState.SetAnimation(0, fallAnimationName, false);
        }
    }

    public void StopAnimations()
    {
        animationState.ClearTracks();
    }

    public void PlayMovementEffect(string animationName)
    {
        // The effect plays 1.5 units to the right of the character.
        movementEffectsSpine.transform.position = transform.position + new Vector3(1.5f, 0, 0);
        movementEffectsSpine.state.SetAnimation(0, animationName, false);
    }

    public void PlayHit(Vector3 position)
    {
        hitSpine.transform.position = position;
        hitSpine.state.SetAnimation(0, "hit", false);
    }

    public void SetNormalGravityScale()
    {
        // A scale of 1 is normal gravity; the fall scale comes from MovementInfo.
        body.gravityScale = 1f;
    }

    public void SetFallGravityScale()
    {
        body.gravityScale = fallGravityScale;
    }

    public void StartRun()
    {
        // Running starts only from idle; any other state ignores the call.
        if (!movementStateMachine.IsInState(IDLE_STATE))
        {
            return;
        }

        movementStateMachine.State = ON_GROUND_STATE;
    }

    public bool Kill()
    {
        // Returns false when idle or already dead, so death is entered only once even when the
        // wall check and other callers both trigger it.
        if (movementStateMachine.IsInState(IDLE_STATE) || movementStateMachine.IsInState(DEAD_STATE))
        {
            return false;
        }

        movementStateMachine.State = DEAD_STATE;

        return true;
    }

    internal void PlayHitAnimation()
    {
        // Uses track 1, so the hit plays over whatever runs on track 0.
        animationState.SetAnimation(1, "hit", false);
    }
}
