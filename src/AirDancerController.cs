/*
 * Places a high-score marker at the world x matching the saved high score, and each frame eases
 * its height toward the player character until the character reaches it. On that first reach it
 * plays the Spine "active" animation and a one-shot sound, then freezes in place. Spine
 * "particles" events raised by the animation pick one of the fireworks systems, move it to the
 * bone named by the event and play it.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using SweetMeat;

public class AirDancerController : MonoBehaviour
{
    [SerializeField]
    private PlayerGameplayStatus playerGameplayStatus;
    [SerializeField]
    private CharacterController characterController;
    [SerializeField]
    private ParticleSystem[] fireworksParticles;
    [SerializeField]
    private AudioMixerGroup audioMixerGroup;
    [SerializeField]
    private AudioClip sndAirDancer;

    private SkeletonAnimation skeletonAnimation;

    private bool newHighScore;

    private float accum;

    private void Awake()
    {
        // High scores below 30 deactivate the marker object.
        if (SweetMeat.Player.HighScore < 30)
        {
            gameObject.SetActive(false);
        }

        skeletonAnimation = GetComponent<SkeletonAnimation>();
        skeletonAnimation.AnimationState.Event += SpineEvent;

        // World x equals the score divided by the gameplay scale factor, e.g. 300 with a factor of
        // 10 gives x = 30.
        transform.position = new Vector3(SweetMeat.Player.HighScore / playerGameplayStatus.ScaleFactor, 0, 0);
    }

    private void SpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        // Only events whose data name is "particles" spawn fireworks; the event's string value
        // names both the particle slot and the bone.
        if (e.Data.Name != "particles")
        {
            return;
        }

        int particleIndex = 0;
        // Strings outside the six cases leave particleIndex at 0, so they reuse the first particle
        // system.
        switch (e.String)
        {
            case "fire1":
                particleIndex = 0;
                break;
            case "fire2":
                particleIndex = 1;
                break;
            case "rocket_b_l":
                particleIndex = 2;
                break;
            case "rocket_l":
                particleIndex = 3;
                break;
            case "rocket_r":
                particleIndex = 4;
                break;
            case "rocket_b_r":
                particleIndex = 5;
                break;
        }
        // The bone looked up is the one whose name equals the event string, and its skeleton-space
        // position becomes the system's local position.
        fireworksParticles[particleIndex].transform.localPosition = skeletonAnimation.Skeleton.FindBone(e.String).GetSkeletonSpacePosition();
        fireworksParticles[particleIndex].Play();
    }
    
    // Update is called once per frame
    private void Update()
    {
        // Once the character has reached the marker, the marker stops following and cannot trigger
        // again.
        if (newHighScore)
        {
            return;
        }

        // The height target sits 1.15 below the character; x never changes after Awake.
        transform.position = new Vector3(transform.position.x, Interpolation.Linear(transform.position.y, characterController.transform.position.y - 1.15f, 0.05f), 0);

        // Triggers one unit before the marker: with the marker at x = 30, a character at x = 29
        // sets it off.
        if (characterController.transform.position.x >= transform.position.x - 1)
        {
            skeletonAnimation.AnimationState.SetAnimation(0, "active", false);

            SoundEmitter.PlayOneShot(sndAirDancer, audioMixerGroup, 1f, 1f, 128);

            newHighScore = true;
        }
    }
}
