/*
 * Plays one-shot Spine animations on track 0 of the button skeleton for the intro, outro, and
 * switches between the play and pause states. Each call replaces whatever track 0 was playing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;

public class PauseButtonController : MonoBehaviour
{
    [SerializeField]
    private SkeletonGraphic skeleton = null;

    public void Show()
    {
        skeleton.AnimationState.SetAnimation(0, "intro", false);
    }

    public void ShowPause()
    {
        skeleton.AnimationState.SetAnimation(0, "playToPause", false);
    }

    public void ShowPlay()
    {
        skeleton.AnimationState.SetAnimation(0, "pauseToPlay", false);
    }

    public void Hide()
    {
        skeleton.AnimationState.SetAnimation(0, "outro", false);
    }
}
