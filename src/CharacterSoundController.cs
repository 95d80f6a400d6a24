/*
 * Plays sound clips for a Spine-animated character. After Subscribe hooks OnEvent to the animation
 * state, each SndJump, SndLeftStep or SndRightStep event does the same steps: it picks a clip
 * array from the name of the animation playing on the event's track, then hands that array and the
 * mixer group to SoundEmitter.PlayOneShotRandom. PlayHurt and PlayScreaming send their arrays the
 * same way when called directly. Start must run before Subscribe or Unsuscribe, because both use
 * the SkeletonAnimation that Start caches.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.Audio;
using SweetMeat;

/// <summary>
/// Guarantees that the GetComponent call in Start finds a SkeletonAnimation on this object.
/// </summary>
[RequireComponent (typeof (SkeletonAnimation))]
public class CharacterSoundController : MonoBehaviour 
{
	/// <summary>
	/// Mixer group passed with every clip this component plays, both from animation events and from
	/// PlayHurt and PlayScreaming.
	/// </summary>
	[SerializeField]
	public AudioMixerGroup audioMixerGroup;

	/// <summary>
	/// OnEvent chooses among these arrays by animation name: jumpingOneLeg serves both the l-leg
	/// and r-leg jumps, and creeping serves both running-creeping variants.
	/// </summary>
	[Header("Steps sounds")]
	public AudioClip[] normalStep;
	public AudioClip[] bonesStep;
	public AudioClip[] mutilatedStep;
	public AudioClip[] creeping;
	public AudioClip[] jumpingNormal;
	public AudioClip[] jumpingOneLeg;
	public AudioClip[] jumpingNoLegs;
	public AudioClip[] jumpingCreeping;
	public AudioClip[] jumpingCreepingNoArms;
	public AudioClip[] screaming;
	public AudioClip[] damage;

	private SkeletonAnimation anim;

	void Start () 
	{
		anim = GetComponent<SkeletonAnimation>();
	}

    /// <summary>
    /// Each call adds OnEvent once more, so two calls with no Unsuscribe between them play every
    /// event sound twice.
    /// </summary>
    public void Subscribe()
    {
        anim.state.Event += OnEvent;
    }

    /// <summary>
    /// Removes one registration of OnEvent; when none is registered, nothing changes.
    /// </summary>
    public void Unsuscribe()
    {
        anim.state.Event -= OnEvent;
    }

	/// <summary>
	/// Switches on the event name first, then on the animation of the track entry that raised the
	/// event, so one step event sounds different for each way of moving. Events with any other name
	/// are ignored.
	/// </summary>
	private void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) 
	{
		switch (e.Data.Name)
		{
			case "SndJump":
				// There is no default branch here, so a jump event during an animation not listed
				// below plays nothing.
				switch (state.GetCurrent(trackIndex).Animation.Name)
				{
                    case "jumping-creeping-no-arms":
                        SoundEmitter.PlayOneShotRandom(jumpingCreepingNoArms, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    case "jumping-creeping":
                        SoundEmitter.PlayOneShotRandom(jumpingCreeping, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-no-legs":
                        SoundEmitter.PlayOneShotRandom(jumpingNoLegs, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-l-leg":
                        SoundEmitter.PlayOneShotRandom(jumpingOneLeg, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    case "jumping-r-leg":
                        SoundEmitter.PlayOneShotRandom(jumpingOneLeg, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-normal":
                        SoundEmitter.PlayOneShotRandom(jumpingNormal, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
				}
				break;
			
			// A step event falls back to normalStep for any animation not named below.
			case "SndLeftStep":
				switch (state.GetCurrent(trackIndex).Animation.Name)
				{
                    case "jumping-creeping-no-arms":
                        SoundEmitter.PlayOneShotRandom(jumpingCreepingNoArms, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    case "jumping-creeping":
                        SoundEmitter.PlayOneShotRandom(jumpingCreeping, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-no-legs":
                        SoundEmitter.PlayOneShotRandom(jumpingNoLegs, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    // Only left-leg variants are listed in this block, so jumping-r-leg or
                    // running-r-leg with a left step event takes the default and plays normalStep.
                    case "jumping-l-leg":
                        SoundEmitter.PlayOneShotRandom(jumpingOneLeg, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-normal":
                        SoundEmitter.PlayOneShotRandom(jumpingNormal, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    // Both running-creeping variants, with arms and without, share the creeping
                    // array.
                    case "running-creeping-no-arms":
                    case "running-creeping":
                        SoundEmitter.PlayOneShotRandom(creeping, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "running-no-legs":
                        SoundEmitter.PlayOneShotRandom(mutilatedStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "running-l-leg":
                        SoundEmitter.PlayOneShotRandom(bonesStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                
                    default:
                        SoundEmitter.PlayOneShotRandom(normalStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                }
				break;
			
			case "SndRightStep":
				switch (state.GetCurrent(trackIndex).Animation.Name)
				{
                    case "jumping-creeping-no-arms":
                        SoundEmitter.PlayOneShotRandom(jumpingCreepingNoArms, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    case "jumping-creeping":
                        SoundEmitter.PlayOneShotRandom(jumpingCreeping, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-no-legs":
                        SoundEmitter.PlayOneShotRandom(jumpingNoLegs, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    // Mirrors the left step block: only right-leg variants appear, so an l-leg
                    // animation with a right step event plays normalStep.
                    case "jumping-r-leg":
                        SoundEmitter.PlayOneShotRandom(jumpingOneLeg, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "jumping-normal":
                        SoundEmitter.PlayOneShotRandom(jumpingNormal, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "running-creeping-no-arms":
                    case "running-creeping":
                        SoundEmitter.PlayOneShotRandom(creeping, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "running-no-legs":
                        SoundEmitter.PlayOneShotRandom(mutilatedStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;

                    case "running-r-leg":
                        SoundEmitter.PlayOneShotRandom(bonesStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                    default:
                        SoundEmitter.PlayOneShotRandom(normalStep, audioMixerGroup, 1.0f, 1.0f, 128);
                        break;
                }
				break;
		}
	}

    /// <summary>
    /// Needs no Subscribe and no Spine event; it reads only the damage array and the mixer group.
    /// </summary>
    public void PlayHurt()
    {
        SoundEmitter.PlayOneShotRandom(damage, audioMixerGroup, 1.0f, 1.0f, 128);
    }

    /// <summary>
    /// Like PlayHurt, this works without Subscribe and plays from the screaming array.
    /// </summary>
    public void PlayScreaming()
    {
        SoundEmitter.PlayOneShotRandom(screaming, audioMixerGroup, 1.0f, 1.0f, 128);
    }
}
