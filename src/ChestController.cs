/*
 * Drives a reward chest drawn with a Spine skeleton. Set resets the chest to its intro and idle
 * loop and hides the reward text. Each Tap advances the chest one animation stage, and the third
 * tap hands off to the play scene controller's GoToChestOpen. Open plays the opening sound and
 * animation, slides and fades the reward text in, and records the chest tutorial as done the first
 * time. Two seconds later it sends the play scene to its dead state. Start must run before Set,
 * because it caches the text transform, its resting position and the animation state.
 */
using SweetMeat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using DG.Tweening;
using Spine;
using WeltaTro;

public class ChestController : MonoBehaviour {

    [SerializeField] private GameObject chestGO;
    [SerializeField] private CanvasGroup textGroup;
    [SerializeField] private Text text;
    private RectTransform textRectTransform;
    private Vector2 textAnchoredPosition;


    [SerializeField] private AudioMixerGroup output;
    [SerializeField] private AudioClip openedClip;
    [SerializeField] private AudioClip tappedClip;

    [SerializeField] private float textIntroTime = 1;
    [SerializeField] private float textIntroTimeDelay = 1;

    private Spine.AnimationState skeletonAnimation;
    private int tapCount;
    private bool opened;

    // Use this for initialization
    void Start() {
        textRectTransform = textGroup.gameObject.GetComponent<RectTransform>();
        // The resting anchored position is saved once, so Set can push the text aside and Open can
        // tween it back to the same spot.
        textAnchoredPosition = textRectTransform.anchoredPosition;
        skeletonAnimation = chestGO.GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState;
    }

    public void Set(int reward) {
        // Clearing the tracks drops whatever tap or idle stage an earlier chest left running
        // before the intro starts.
        skeletonAnimation.ClearTracks();
        skeletonAnimation.SetAnimation(0, "intro", false);
        skeletonAnimation.AddAnimation(0, "idle-1", true, 0);
        text.text = reward.ToString();
        // Killing the tweens stops a fade or slide from an earlier Open from carrying on after
        // this reset.
        textGroup.DOKill();
        textRectTransform.DOKill();
        // The text starts 50 units right of its rest spot and fully transparent, and Open slides
        // it left into place.
        textRectTransform.anchoredPosition = textAnchoredPosition + new Vector2(50, 0);
        textGroup.alpha = 0;
        opened = false;
        tapCount = 0;
    }

    public void Open() {
        SoundEmitter.PlayOneShot(openedClip, output);
        skeletonAnimation.SetAnimation(0, "tap-3", false);
        skeletonAnimation.AddAnimation(0, "idle-4", true, 0);
        // Both tweens wait textIntroTimeDelay and then run for textIntroTime. With the defaults of
        // 1 and 1, the text moves and fades in from one to two seconds after Open.
        textRectTransform.DOAnchorPos(textAnchoredPosition, textIntroTime).SetDelay(textIntroTimeDelay);
        textGroup.DOFade(1, textIntroTime).SetDelay(textIntroTimeDelay);
        // The local flag and the backend call happen only while the tutorial is not yet done, so
        // later chests do not send completion again.
        if(!Player.ChestTutorialDone) {
            Player.SetChestTutorialDone(true);
            Backend.CompleteChestTutorial();
        }
        Tutorial.Stop();
        // Once opened is set, Tap returns at once, so extra taps neither play sound nor change the
        // animation.
        opened = true;
        StartCoroutine(GoToDead());
    }

    public void Tap() {
        if(opened) {
            return;
        }
        SoundEmitter.PlayOneShot(tappedClip, output);
        ++tapCount;
        // Tap 1 plays "tap-1" and then loops "idle-2", and tap 2 plays "tap-2" and then loops
        // "idle-3". Tap 3 calls the scene controller. A fourth tap before opening matches no
        // branch and only plays the tap sound.
        if(tapCount == 3) {
            (Scenes.CurrentController as PlaySceneController).GoToChestOpen();
        }else if(tapCount == 2) {
            skeletonAnimation.SetAnimation(0, "tap-2", false);
            skeletonAnimation.AddAnimation(0, "idle-3", true, 0);
        } else if(tapCount == 1) {
            skeletonAnimation.SetAnimation(0, "tap-1", false);
            skeletonAnimation.AddAnimation(0, "idle-2", true, 0);
        }
    }

    /// <summary>
    /// The wait uses scaled time, so with the default text timings it ends just as the reward text
    /// finishes arriving.
    /// </summary>
    IEnumerator GoToDead() {
        yield return new WaitForSeconds(2);
        (Scenes.CurrentController as PlaySceneController).GoToDead();
    }
}
