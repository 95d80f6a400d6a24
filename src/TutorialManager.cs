/*
 * Drives an on-screen tutorial hint: a Spine-animated hand and a text label placed on a canvas to
 * show where to tap, jump or hold. Start caches the hand and label components, subscribes to the
 * hand's Spine events and parks everything off screen through Stop, so it must run before any
 * Start* call. StartTap, StartJump and StartLongJump each turn a viewport fraction into a canvas
 * position. They then either fade the hand in there from the stopped state or cross-fade it from
 * its old spot and animation. The label is not set by these calls but by the events fired by the
 * looping hand animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using DG.Tweening;
using SweetMeat;

public class TutorialManager : MonoBehaviour {

    //Variables
    [SerializeField]
    private RectTransform mainTransform;

    [SerializeField]
    private GameObject handGO;

    [SerializeField]
    private GameObject tapLabelGO;

    [SerializeField]
    private GameObject holdLabelGO;

    /// <summary>
    /// Parking spot that Stop returns to: the anchored position mainTransform has in the scene when
    /// Start runs.
    /// </summary>
    private Vector2 outPosition;
    /// <summary>
    /// Read once in Start to scale viewport fractions, so later resizes of the parent are not
    /// picked up.
    /// </summary>
    private Vector2 canvasSize;

    private Spine.AnimationState handAnimationState;
    private CanvasGroup handCanvasGroup;

    private Text labelText;
    private RectTransform labelTransform;
    private CanvasGroup labelCanvasGroup;

    /// <summary>
    /// Set at once by each Start* call, but set to STOPPED only when Stop's fade-out completes.
    /// </summary>
    private State state;

    //Methods
    void Start() {
        outPosition = mainTransform.anchoredPosition;
        // The parent must be a RectTransform; otherwise the cast gives null and reading sizeDelta
        // throws.
        canvasSize = (mainTransform.parent as RectTransform).sizeDelta;

        handAnimationState = handGO.GetComponent<SkeletonGraphic>().AnimationState;
        handCanvasGroup = handGO.GetComponent<CanvasGroup>();

        // The label's text, transform and fade group all come from tapLabelGO.
        labelText = tapLabelGO.GetComponent<Text>();
        labelTransform = tapLabelGO.GetComponent<RectTransform>();
        labelCanvasGroup = tapLabelGO.GetComponent<CanvasGroup>();

        handAnimationState.Event += HandAnimationState_Event;

        // Hides the hint and moves it to outPosition, where it stays until a Start* call shows it.
        Stop();
    }

    private void OnDestroy() {
        // Unsubscribes so the Spine state no longer calls into this destroyed component.
        handAnimationState.Event -= HandAnimationState_Event;
    }

    /// <summary>
    /// A "textIn" event fades and scales the label in with the text for the current state; any
    /// other event fades and scales it out.
    /// </summary>
    void HandAnimationState_Event(Spine.AnimationState animationState, int trackIndex, Spine.Event e) {
        // During a cross-fade the state already names the new hint while the old animation keeps
        // playing until the hand is invisible. Events from a jump or long-jump animation that no
        // longer matches the state are dropped, so the old loop cannot bring the label back. For
        // example, switching from long-jump to tap ignores long-jump events during the 0.3 s
        // fade-out.
        if (state != State.LONG_JUMP) {
            if (handAnimationState.GetCurrent(trackIndex).Animation.Name == "long-jump") return;
        }
        if (state != State.JUMP) {
            if (handAnimationState.GetCurrent(trackIndex).Animation.Name == "jump") return;
        }

        string eventName = e.Data.Name;
        // Killing the label's running tweens first keeps a fade-in and a fade-out from fighting
        // when events arrive close together.
        DOTween.Kill(labelCanvasGroup, false);
        DOTween.Kill(labelTransform, false);
        if (eventName == "textIn") {
            labelCanvasGroup.DOFade(1, 0.1f);
            labelTransform.DOScale(1, 0.1f);
            // Long jump shows the hold text with a shake; tap and jump both show the tap text.
            if (state == State.LONG_JUMP) {
                labelText.text = I18N.UI.Get("holdTutorial", I18NBundle.CaseType.ALL_UPPER);
                labelTransform.DOShakeAnchorPos(10, 10, 10, 90, false);
            } else {
                labelText.text = I18N.UI.Get("tapTutorial", I18NBundle.CaseType.ALL_UPPER);
            }
        } else {
            labelCanvasGroup.DOFade(0, 0.1f);
            labelTransform.DOScale(0, 0.1f);
        }
    }

    public void StartTap(Vector2 viewportPosition) {
        StartTap(viewportPosition.x, viewportPosition.y);
    }
    /// <summary>
    /// Viewport fractions are scaled by the parent size and used directly as the anchored position,
    /// e.g. (0.5, 0.25) on a 1080 x 1920 parent gives (540, 480).
    /// </summary>
    public void StartTap(float viewportX, float viewportY) {
        Vector2 position = new Vector2(canvasSize.x * viewportX, canvasSize.y * viewportY);
        if (state == State.TAP) {
            // Only a move to a different spot restarts the hand; differences within float
            // tolerance count as the same spot.
            if (!Mathf.Approximately(mainTransform.anchoredPosition.x, position.x) ||
                !Mathf.Approximately(mainTransform.anchoredPosition.y, position.y)) {

                DOTween.Kill(handCanvasGroup, false);
                DOTween.Kill(labelCanvasGroup, false);
                DOTween.Kill(labelTransform, false);
                // Targeting the sequence at handCanvasGroup lets every
                // DOTween.Kill(handCanvasGroup) in this class stop it along with plain tweens on
                // the hand.
                Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
                // Position and animation switch in OnComplete, once the hand is fully transparent,
                // so the jump is never seen; if the sequence is killed first, the move never
                // happens.
                sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                    mainTransform.anchoredPosition = position;
                    handAnimationState.ClearTracks();
                    handAnimationState.SetAnimation(0, "tap", true);
                }));
                sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
            } else {
                // Already there: only a Stop still fading the hand out, as the main menu's Exit
                // does before it enters again, is undone.
                DOTween.Kill(handCanvasGroup, false);
                handCanvasGroup.DOFade(1, 0.3f);
            }
        } else if (state == State.STOPPED) {
            // From STOPPED nothing is visible to fade out, so hand and label are made transparent,
            // and the hand is placed and fades straight in.
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            handCanvasGroup.alpha = 0;
            labelCanvasGroup.alpha = 0;
            mainTransform.anchoredPosition = position;
            handAnimationState.ClearTracks();
            handAnimationState.SetAnimation(0, "tap", true);
            handCanvasGroup.DOFade(1, 0.3f);
        } else {
            // Coming from another hint, hand and label fade out together, then the hand moves,
            // switches to the tap loop and fades back in, 0.6 s in all.
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
            sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                mainTransform.anchoredPosition = position;
                handAnimationState.ClearTracks();
                handAnimationState.SetAnimation(0, "tap", true);
            }));
            sequence.Join(labelCanvasGroup.DOFade(0, 0.3f));
            sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
        }
        // The state changes before the cross-fade ends, which the event filter in
        // HandAnimationState_Event relies on.
        state = State.TAP;
    }
    public void StartJump(Vector2 viewportPosition) {
        Debug.Log("StartJump " + viewportPosition);
        StartJump(viewportPosition.x, viewportPosition.y);
    }
    /// <summary>
    /// Same three-way choice as StartTap with the "jump" loop, except that moving within JUMP also
    /// fades the label out.
    /// </summary>
    public void StartJump(float viewportX, float viewportY) {
        Debug.Log("StartJump " + new Vector2(viewportX, viewportY));
        Vector2 position = new Vector2(canvasSize.x * viewportX, canvasSize.y * viewportY);
        if (state == State.JUMP) {
            if (!Mathf.Approximately(mainTransform.anchoredPosition.x, position.x) ||
                !Mathf.Approximately(mainTransform.anchoredPosition.y, position.y)) {

                DOTween.Kill(handCanvasGroup, false);
                DOTween.Kill(labelCanvasGroup, false);
                DOTween.Kill(labelTransform, false);
                Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
                sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                    mainTransform.anchoredPosition = position;
                    handAnimationState.ClearTracks();
                    handAnimationState.SetAnimation(0, "jump", true);
                }));
                sequence.Join(labelCanvasGroup.DOFade(0, 0.3f));
                sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
            }
        } else if (state == State.STOPPED) {
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            handCanvasGroup.alpha = 0;
            labelCanvasGroup.alpha = 0;
            mainTransform.anchoredPosition = position;
            handAnimationState.ClearTracks();
            handAnimationState.SetAnimation(0, "jump", true);
            handCanvasGroup.DOFade(1, 0.3f);
        } else {
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
            sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                mainTransform.anchoredPosition = position;
                handAnimationState.ClearTracks();
                handAnimationState.SetAnimation(0, "jump", true);
            }));
            sequence.Join(labelCanvasGroup.DOFade(0, 0.3f));
            sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
        }
        state = State.JUMP;
    }
    public void StartLongJump(Vector2 viewportPosition) {
        Debug.Log("StartLongJump " + viewportPosition);
        StartLongJump(viewportPosition.x, viewportPosition.y);
    }
    /// <summary>
    /// Same as StartJump with the "long-jump" loop, whose "textIn" events show the hold text.
    /// </summary>
    public void StartLongJump(float viewportX, float viewportY) {
        Debug.Log("StartLongTap " + new Vector2(viewportX, viewportY));
        Vector2 position = new Vector2(canvasSize.x * viewportX, canvasSize.y * viewportY);
        if (state == State.LONG_JUMP) {
            if (!Mathf.Approximately(mainTransform.anchoredPosition.x, position.x) ||
                !Mathf.Approximately(mainTransform.anchoredPosition.y, position.y)) {

                DOTween.Kill(handCanvasGroup, false);
                DOTween.Kill(labelCanvasGroup, false);
                DOTween.Kill(labelTransform, false);
                Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
                sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                    mainTransform.anchoredPosition = position;
                    handAnimationState.ClearTracks();
                    handAnimationState.SetAnimation(0, "long-jump", true);
                }));
                sequence.Join(labelCanvasGroup.DOFade(0, 0.3f));
                sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
            }
        } else if (state == State.STOPPED) {
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            handCanvasGroup.alpha = 0;
            labelCanvasGroup.alpha = 0;
            mainTransform.anchoredPosition = position;
            handAnimationState.ClearTracks();
            handAnimationState.SetAnimation(0, "long-jump", true);
            handCanvasGroup.DOFade(1, 0.3f);
        } else {
            DOTween.Kill(handCanvasGroup, false);
            DOTween.Kill(labelCanvasGroup, false);
            DOTween.Kill(labelTransform, false);
            Sequence sequence = DOTween.Sequence().SetTarget(handCanvasGroup);
            sequence.Append(handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
                mainTransform.anchoredPosition = position;
                handAnimationState.ClearTracks();
                handAnimationState.SetAnimation(0, "long-jump", true);
            }));
            sequence.Join(labelCanvasGroup.DOFade(0, 0.3f));
            sequence.Append(handCanvasGroup.DOFade(1, 0.3f));
        }
        state = State.LONG_JUMP;
    }
    /// <summary>
    /// Killing all three targets also drops a pending cross-fade's OnComplete, so a Stop during a
    /// move leaves the hand at its old spot while it fades.
    /// </summary>
    public void Stop() {
        DOTween.Kill(handCanvasGroup, false);
        DOTween.Kill(labelCanvasGroup, false);
        DOTween.Kill(labelTransform, false);
        // Position, animation and state reset only once the hand is invisible. A Start* call that
        // kills this tween first keeps the previous state instead of STOPPED.
        handCanvasGroup.DOFade(0, 0.3f).OnComplete(() => {
            mainTransform.anchoredPosition = outPosition;
            handAnimationState.ClearTracks();
            state = State.STOPPED;
        });
        // The label uses the same short 0.1 s fade and scale-down as the event-driven hide.
        labelCanvasGroup.DOFade(0, 0.1f);
        labelTransform.DOScale(0, 0.1f);
    }

    //Auxiliar
    enum State {
        /// <summary>
        /// First member, so a new instance starts as STOPPED before Start's Stop completes.
        /// </summary>
        STOPPED,
        JUMP,
        LONG_JUMP,
        TAP
    }
}
