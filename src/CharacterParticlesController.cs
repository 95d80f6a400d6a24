/*
 * Shows particle effects on the character: dust on each step event from the Spine animation, and
 * fire and acid effects per body part driven by the CharacterController's burning events. Start
 * caches the skeleton animation, ragdoll and controller, so Initialized and Subscribe must run
 * after it. Initialized attaches each fire and acid emitter to a ragdoll bone and leaves it
 * hidden. The burning events then switch one part's emitter on, or switch both of that part's
 * emitters off. Unsuscribe detaches the same handlers Subscribe attached.
 */
using Spine;
using Spine.Unity;


using UnityEngine;

public class CharacterParticlesController : MonoBehaviour
{
	/// <summary>
	/// Played together with groundParticle on each "DoStep" animation event.
	/// </summary>
	[SerializeField]
	private ParticleSystem dustParticle;

	[SerializeField]
	private ParticleSystem groundParticle;

    // #fire
    [SerializeField]
    private ParticleSystem fireParticle_head;

    /// <summary>
    /// Like fireParticle_head, each fire and acid emitter serves one body part. A Ragdoll body-part
    /// constant picks which one plays or stops.
    /// </summary>
    [SerializeField]
    private ParticleSystem fireParticle_torso;

    [SerializeField]
    private ParticleSystem fireParticle_l_leg;

    [SerializeField]
    private ParticleSystem fireParticle_l_arm;

    [SerializeField]
    private ParticleSystem fireParticle_r_leg;

    [SerializeField]
    private ParticleSystem fireParticle_r_arm;
    // #endfire
    
    // #acid
    [SerializeField]
    private ParticleSystem acidParticle_head;

    [SerializeField]
    private ParticleSystem acidParticle_torso;

    [SerializeField]
    private ParticleSystem acidParticle_l_leg;

    [SerializeField]
    private ParticleSystem acidParticle_l_arm;

    [SerializeField]
    private ParticleSystem acidParticle_r_leg;

    [SerializeField]
    private ParticleSystem acidParticle_r_arm;
    // #endacid

    [SerializeField]
    ParticleSystem changeCharacterParticle;

    /// <summary>
    /// Supplies the skeleton bones the emitters attach to and the animation events that trigger
    /// dust.
    /// </summary>
    SkeletonAnimation anim;
	
	CharacterController characterController;
	Ragdoll ragdoll;


    private void Start ()
	{
		anim = this.GetComponent<SkeletonAnimation>();
		ragdoll = this.GetComponent<Ragdoll>();
		characterController = this.GetComponent<CharacterController>();
	}

    /// <summary>
    /// All twelve emitters are switched on, moved under their bones, then switched off again. After
    /// this call each sits at its bone but stays hidden until a burning event activates it.
    /// SetParent with worldPositionStays false keeps each emitter's local offset, so it is placed
    /// relative to the bone rather than at its old world position. Head emitters go under the
    /// "blood_torso_upper" bone and torso emitters under "blood_torso_lower". Reads ragdoll and
    /// anim, so it must follow Start.
    /// </summary>
    public void Initialized()
    {
        // #fire
        fireParticle_head.gameObject.SetActive(true);
        fireParticle_torso.gameObject.SetActive(true);
        fireParticle_l_arm.gameObject.SetActive(true);
        fireParticle_r_arm.gameObject.SetActive(true);
        fireParticle_l_leg.gameObject.SetActive(true);
        fireParticle_r_leg.gameObject.SetActive(true);
        // #endfire

        // #acid
        acidParticle_head.gameObject.SetActive(true);
        acidParticle_torso.gameObject.SetActive(true);
        acidParticle_l_arm.gameObject.SetActive(true);
        acidParticle_r_arm.gameObject.SetActive(true);
        acidParticle_l_leg.gameObject.SetActive(true);
        acidParticle_r_leg.gameObject.SetActive(true);
        // #endacid

        // #fire
        
        fireParticle_head.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_torso_upper")), false);
        fireParticle_torso.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_torso_lower")), false);
        fireParticle_l_arm.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_l_arm")), false);
        fireParticle_r_arm.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_r_arm")), false);
        fireParticle_l_leg.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_l_leg")), false);
        fireParticle_r_leg.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_r_leg")), false);
        // #endfire

        // #acid
        acidParticle_head.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_torso_upper")), false);
        acidParticle_torso.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_torso_lower")), false);
        acidParticle_l_arm.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_l_arm")), false);
        acidParticle_r_arm.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_r_arm")), false);
        acidParticle_l_leg.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_l_leg")), false);
        acidParticle_r_leg.transform.SetParent(ragdoll.GetBoneTransform(anim.skeleton.FindBone("blood_r_leg")), false);
        // #endacid

        // #fire
        fireParticle_head.gameObject.SetActive(false);
        fireParticle_torso.gameObject.SetActive(false);
        fireParticle_l_arm.gameObject.SetActive(false);
        fireParticle_r_arm.gameObject.SetActive(false);
        fireParticle_l_leg.gameObject.SetActive(false);
        fireParticle_r_leg.gameObject.SetActive(false);
        // #endfire

        // #acid
        acidParticle_head.gameObject.SetActive(false);
        acidParticle_torso.gameObject.SetActive(false);
        acidParticle_l_arm.gameObject.SetActive(false);
        acidParticle_r_arm.gameObject.SetActive(false);
        acidParticle_l_leg.gameObject.SetActive(false);
        acidParticle_r_leg.gameObject.SetActive(false);
        // #endacid
    }

    /// <summary>
    /// Stops fire and acid together for one body part. Only the six part constants listed are
    /// handled; any other value returns without touching an emitter.
    /// </summary>
    private void StopBurningParticles(int bodyPart)
    {
        ParticleSystem fireParticleSys = null;

        ParticleSystem acidParticleSys = null;

        switch (bodyPart)
        {
            // #fire
            case Ragdoll.LOWER_HEAD:
                fireParticleSys = fireParticle_head;
                acidParticleSys = acidParticle_head;
                break;
            case Ragdoll.MID_TORSO:
                fireParticleSys = fireParticle_torso;
                acidParticleSys = acidParticle_torso;
                break;
            case Ragdoll.LEFT_ARM:
                fireParticleSys = fireParticle_l_arm;
                acidParticleSys = acidParticle_l_arm;
                break;
            case Ragdoll.RIGHT_ARM:
                fireParticleSys = fireParticle_r_arm;
                acidParticleSys = acidParticle_r_arm;
                break;
            case Ragdoll.LEFT_LEG:
                fireParticleSys = fireParticle_l_leg;
                acidParticleSys = acidParticle_l_leg;
                break;
             case Ragdoll.RIGHT_LEG:
                fireParticleSys = fireParticle_r_leg;
                acidParticleSys = acidParticle_r_leg;
                break;
            default:
                return;
        }

        // Deactivating the object hides it as well as stopping emission; a later Play call
        // reactivates it first.
        fireParticleSys.gameObject.SetActive(false);
        fireParticleSys.Stop();


        acidParticleSys.gameObject.SetActive(false);
        acidParticleSys.Stop();
        // #endfire
    }


    /// <summary>
    /// Activates and plays the fire emitter for one part, leaving that part's acid emitter as it
    /// is. Unknown part values are ignored.
    /// </summary>
    public void PlayFireParticle(int bodyPart)
    {
        ParticleSystem ps = null;

        switch (bodyPart)
        {
            // #fire
            case Ragdoll.LOWER_HEAD:
                ps = fireParticle_head;
                break;
            case Ragdoll.MID_TORSO:
                ps = fireParticle_torso;
                break;
            case Ragdoll.LEFT_ARM:
                ps = fireParticle_l_arm;
                break;
            case Ragdoll.RIGHT_ARM:
                ps = fireParticle_r_arm;
                break;
            case Ragdoll.LEFT_LEG:
                ps = fireParticle_l_leg;
                break;
            case Ragdoll.RIGHT_LEG:
                ps = fireParticle_r_leg;
                break;
            default:
                return;
        }

        ps.gameObject.SetActive(true);
        ps.Play();

        // #endfire
    }

    /// <summary>
    /// Acid counterpart of PlayFireParticle, with the same part mapping and the same early return
    /// on unknown parts.
    /// </summary>
    public void PlayAcidParticle( int bodyPart)
    {
        ParticleSystem ps = null;

        switch (bodyPart)
        {
            // #acid
            case Ragdoll.LOWER_HEAD:
                ps = acidParticle_head;
                break;
            case Ragdoll.MID_TORSO:
                ps = acidParticle_torso;
                break;
            case Ragdoll.LEFT_ARM:
                ps = acidParticle_l_arm;
                break;
            case Ragdoll.RIGHT_ARM:
                ps = acidParticle_r_arm;
                break;
            case Ragdoll.LEFT_LEG:
                ps = acidParticle_l_leg;
                acidParticle_l_leg.Play();
                break;
            case Ragdoll.RIGHT_LEG:
                ps = acidParticle_r_leg;
                break;
             default:
                return;
        }

        ps.gameObject.SetActive(true);
        ps.Play();

        // #endacid
    }

    public void ChangeCharacterParticle()
    {
        // Passing true also plays any child particle systems.
        changeCharacterParticle.Play(true);
    }

    /// <summary>
    /// Each call adds the handlers once more, so calling it twice with no Unsuscribe in between
    /// runs every handler twice per event. It reads anim and characterController, so Start must
    /// have run.
    /// </summary>
    public void Subscribe ()
	{
		anim.state.Event += OnEvent;

		characterController.characterBurnedWithFire += PlayFireParticle;
        characterController.characterBurnedWithAcid += PlayAcidParticle;
        characterController.characterStopedBurning += StopBurningParticles;
    }

	/// <summary>
	/// Removes the same method groups Subscribe added, so the matching delegates come off each
	/// event.
	/// </summary>
	public void Unsuscribe ()
	{
		anim.state.Event -= OnEvent;

        characterController.characterBurnedWithFire -= PlayFireParticle;
        characterController.characterBurnedWithAcid -= PlayAcidParticle;
        characterController.characterStopedBurning -= StopBurningParticles;
    }

    void OnEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// Only "DoStep" has an effect; other Spine events pass through with no action.
		switch (e.Data.Name)
		{
			case "DoStep":
				dustParticle.Play(true);
				groundParticle.Play();
				break;
		}
	}
}
