/*
 * Runs the mystery box reveal for one character. Set resets the Spine box, labels, hidden
 * character and flare, and stores the character as the session reward. Open plays the
 * kind-specific opening on the front and back skeletons. When the front skeleton fires the
 * particles event, SpineEvent reveals the character, fades in the labels, plays a kind sound and
 * calls LaunchParticles. Tap goes to the opening state or the main menu depending on whether Open
 * has run. Start must run before Set, because Set uses the components that Start caches.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;
using Spine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;
using UnityEngine.Audio;

public class MysteryBoxController : MonoBehaviour
{
    [SerializeField]
    private GameObject boxFront = null;
    [SerializeField]
    private GameObject boxBack = null;
    private Button boxButton = null;

    [SerializeField]
    private GameObject nameLabel = null;
    private Text nameLabelText;
    [SerializeField]
    private GameObject kindLabel = null;
    private Text kindLabelText = null;

    [SerializeField]
    private GameObject unlockedButton = null;
    private Image unlockedButtonImage = null;
    private CanvasGroup unlockedButtonCanvasGroup = null;

    [SerializeField]
    private Sprite commonSprite = null;
    [SerializeField]
    private Sprite rareSprite = null;
    [SerializeField]
    private Sprite legendarySprite = null;
    /// <summary>
    /// This is the kind from the last Set. It selects the animation suffix, sprite, flare scale,
    /// particle system and sound in each kind switch, and any unknown kind is handled like common.
    /// </summary>
    private int unlockedCharacterKind = 0;

    [SerializeField]
    private GameObject character = null;
    private CharacterRagdollUI characterRagdollUI = null;
    private RectTransform characterRectTransform;    
    /// <summary>
    /// Captured in Start so that Set can restore it before every new box.
    /// </summary>
    private Vector3 characterOriginalScale;
    [SerializeField]
    private Vector2 characterFinalPosition;
    [SerializeField]
    private Vector3 characterFinalScale;
    [SerializeField]
    private float characterScaleTime = 1;

    private AnimationState skeletonFront;
    private AnimationState skeletonBack;

    [SerializeField]
    private string idleAnimation = null;
    [SerializeField]
    private string openAnimation = null;
    [SerializeField]
    private string loopOpenedAnimation = null;

    /// <summary>
    /// The name of the Spine event from the front box animation that triggers the character reveal
    /// and the particles.
    /// </summary>
    [SerializeField]
    private string particlesEvent = null;

    [SerializeField]
    private Canvas canvas = null;

    [SerializeField]
    private ParticleSystem particleOpenCommon = null;
    [SerializeField]
    private ParticleSystem particleOpenRare = null;
    [SerializeField]
    private ParticleSystem particleOpenLegendary = null;
    [SerializeField]
    private RectTransform particleOpenPosition = null;
    [SerializeField]
    private Image flareImage = null;
    [SerializeField]
    private float commonFlareScale = 1;
    [SerializeField]
    private float rareFlareScale = 1;
    [SerializeField]
    private float legendaryFlareScale = 1.3f;

    [SerializeField]
    private AudioMixerGroup audioMixerGroup = null;
    [SerializeField]
    private AudioClip sndLaunchParticlesCommon = null;
    [SerializeField]
    private AudioClip sndLaunchParticlesRare = null;
    [SerializeField]
    private AudioClip sndLaunchParticlesLegendary = null;

    /// <summary>
    /// The Spine event name that plays a random clip from sndBox while sound is enabled.
    /// </summary>
    [SerializeField]
    private string sndEvent = "sndBox";
    [SerializeField]
    private AudioClip[] sndBox;
    /// <summary>
    /// Gates both sound paths in SpineEvent. Set turns it on and DisbaleVignette turns it off.
    /// </summary>
    public bool isSndBoxEnable = false;

    /// <summary>
    /// False after Set and true after Open. Tap reads it to choose where to go.
    /// </summary>
    private bool opened = false;

    [SerializeField]
    private CharacterController characterController = null;

    private bool initialized = false;

    private void Start()
    {
        characterRectTransform = character.GetComponent<RectTransform>();
        characterOriginalScale = characterRectTransform.localScale;
        characterRagdollUI = character.GetComponent<CharacterRagdollUI>();


        skeletonFront = boxFront.GetComponent<SkeletonGraphic>().AnimationState;
        // Only the front skeleton is subscribed. The back plays the same animations, but its
        // events are ignored.
        skeletonFront.Event += SpineEvent;

        skeletonBack = boxBack.GetComponent<SkeletonGraphic>().AnimationState;

        boxButton = boxFront.GetComponent<Button>();

        nameLabelText = nameLabel.GetComponent<Text>();
        kindLabelText = kindLabel.GetComponent<Text>();
        unlockedButtonImage = unlockedButton.GetComponent<Image>();
        unlockedButtonCanvasGroup = unlockedButton.GetComponent<CanvasGroup>();
    }

    public void Set(string characterHandler)
    {
        // The local variable shadows the character field, so this.character is needed below to
        // reach the GameObject.
        var character = SweetMeat.Game.Characters[characterHandler];

        nameLabelText.text = character.Name;

        unlockedCharacterKind = character.Kind;
        // Each kind sets the label colour and the button sprite. The colours have alpha 0, so the
        // kind label starts invisible until SpineEvent fades it in. Any unrecognised kind gets the
        // common look.
        switch (character.Kind)
        {
            case Character.CommonKind:
                kindLabelText.color = new Color(1f, 0.79f, 0.3f, 0f);
                unlockedButtonImage.sprite = commonSprite;
                break;
            case Character.RareKind:
                kindLabelText.color = new Color(.27f, .54f, .83f, 0f);
                unlockedButtonImage.sprite = rareSprite;
                break;
            case Character.LegendaryKind:
                kindLabelText.color = new Color(.72f, .49f, .91f, 0f);
                unlockedButtonImage.sprite = legendarySprite;
                break;
            default:
                kindLabelText.color = new Color(1f, 0.79f, 0.3f, 0f);
                unlockedButtonImage.sprite = commonSprite;
                break;
        }
        kindLabelText.text = SweetMeat.Game.GetKindName(character.Kind).ToLower();

        // Resizes the button to whichever sprite was just chosen.
        unlockedButtonImage.SetNativeSize();

        // Hide labels
        nameLabelText.color = new Color(1f, 1f, 1f, .0f);
        unlockedButtonCanvasGroup.alpha = .0f;

        // Reset box
		skeletonFront.ClearTracks();
		// ClearTracks first drops any queued open or loop animation from a previous box, so only
		// the idle loop remains on track 0.
		skeletonFront.SetAnimation(0, idleAnimation, true);
        skeletonBack.ClearTracks();
        skeletonBack.SetAnimation(0, idleAnimation, true);

        // Hide character
        characterRagdollUI.SetSkeleton(characterHandler);
        characterRectTransform.SetAsFirstSibling();
        // Called after the character, so the box back ends up ahead of the character when they
        // share a parent, and both draw beneath later siblings.
        boxBack.transform.SetAsFirstSibling();

        // Reset anim
        DOTween.Kill(characterRectTransform);
        // Killing tweens first stops a scale tween from an earlier reveal from overwriting this
        // reset.
        characterRectTransform.localScale = characterOriginalScale;
        characterRectTransform.anchoredPosition = characterFinalPosition;
        // The character stays inactive until the particles event activates it.
        this.character.SetActive(false);

        // Enable interaction
        boxButton.interactable = true;

        // Enable audio
        isSndBoxEnable = true;

        // Update box reward
        SweetMeat.Session.Character = character;

        // Disable Opened flag
        opened = false;

        // put the flare at 0
        flareImage.rectTransform.localScale = Vector3.zero;
        // The flare reuses the kind colour with alpha forced to 1, because the label colour was
        // made transparent.
        var flareColor = kindLabelText.color;
        flareColor.a = 1f;
        flareImage.color = flareColor;
    }

    private void Update()
    {
        // Spins the flare 40 degrees per second all the time. While hidden it has zero scale, so
        // the spin is not visible.
        flareImage.rectTransform.Rotate(0f, 0f, 40f * Time.deltaTime);
    }

    public void Open()
    {
        // Each case plays a one-shot opening, then queues the looping opened state behind it, on
        // both skeletons. A base name of open becomes open-rare for a rare character. Unknown
        // kinds use the common animations.
        switch (unlockedCharacterKind)
        {
            case Character.CommonKind:
                skeletonFront.SetAnimation(0, openAnimation + "-common", false);
                skeletonBack.SetAnimation(0, openAnimation + "-common", false);
                skeletonFront.AddAnimation(0, loopOpenedAnimation + "-common", true, 0);
                skeletonBack.AddAnimation(0, loopOpenedAnimation + "-common", true, 0);
                break;
            case Character.RareKind:
                skeletonFront.SetAnimation(0, openAnimation + "-rare", false);
                skeletonBack.SetAnimation(0, openAnimation + "-rare", false);
                skeletonFront.AddAnimation(0, loopOpenedAnimation + "-rare", true, 0);
                skeletonBack.AddAnimation(0, loopOpenedAnimation + "-rare", true, 0);
                break;
            case Character.LegendaryKind:
                skeletonFront.SetAnimation(0, openAnimation + "-legendary", false);
                skeletonBack.SetAnimation(0, openAnimation + "-legendary", false);
                skeletonFront.AddAnimation(0, loopOpenedAnimation + "-legendary", true, 0);
                skeletonBack.AddAnimation(0, loopOpenedAnimation + "-legendary", true, 0);
                break;
            default:
                skeletonFront.SetAnimation(0, openAnimation + "-common", false);
                skeletonBack.SetAnimation(0, openAnimation + "-common", false);
                skeletonFront.AddAnimation(0, loopOpenedAnimation + "-common", true, 0);
                skeletonBack.AddAnimation(0, loopOpenedAnimation + "-common", true, 0);
                break;
        }

        // This flag needs to be set when the box is opened!
        if (!SweetMeat.Player.MysteryBoxTutorialDone)
        {
            // Stored locally and sent to the backend only the first time. Later opens skip both
            // steps.
            SweetMeat.Player.SetMysteryBoxTutorialDone(true);
            SweetMeat.Backend.CompleteMysteryBoxTutorial();
        }

        // Runs on every open, whether or not the tutorial flag was already set.
        SweetMeat.Tutorial.Stop();

        opened = true;
    }

    public void LaunchParticles()
    {
        // The canvas size is read on each call, so the effect follows any size change of the
        // canvas.
        float canvasWidth = canvas.GetComponent<RectTransform>().sizeDelta.x;
        float canvasHeight = canvas.GetComponent<RectTransform>().sizeDelta.y;

        // The anchored offset is measured from the top-right corner. On a 1080-wide canvas, an x
        // of -540 gives (1080 - 540) / 1080 = 0.5, the middle of the viewport.
        Vector3 viewportPosition = new Vector3(
            (canvasWidth + particleOpenPosition.anchoredPosition.x) / canvasWidth,
            (canvasHeight + particleOpenPosition.anchoredPosition.y) / canvasHeight,
            Camera.main.nearClipPlane);

        // Depth comes from the canvas plane distance, so the point lies on the plane where the
        // canvas is drawn.
        var worldPosition = Camera.main.ViewportToWorldPoint(
            new Vector3(
                viewportPosition.x,
                viewportPosition.y,
                canvas.planeDistance));

        // The flare eases up to the kind's scale in 0.2, 0.3 or 0.4 seconds, then shrinks to zero
        // over 1 second in OnComplete. The matching particle system is moved to the computed point
        // and played.
        switch (unlockedCharacterKind)
        {
            case Character.CommonKind:
                flareImage.rectTransform.DOScale(commonFlareScale, 0.2f).SetEase(Ease.InCubic).OnComplete(()=> { flareImage.rectTransform.DOScale(Vector3.zero, 1f).SetEase(Ease.OutCubic); });
                particleOpenCommon.transform.localPosition = worldPosition;
                particleOpenCommon.Play();
                break;
            case Character.RareKind:
                flareImage.rectTransform.DOScale(rareFlareScale, 0.3f).SetEase(Ease.InCubic).OnComplete(() => { flareImage.rectTransform.DOScale(Vector3.zero, 1f).SetEase(Ease.OutCubic); });
                particleOpenRare.transform.localPosition = worldPosition;
                particleOpenRare.Play();
                break;
            case Character.LegendaryKind:
                flareImage.rectTransform.DOScale(legendaryFlareScale, 0.4f).SetEase(Ease.InCubic).OnComplete(() => { flareImage.rectTransform.DOScale(Vector3.zero, 1f).SetEase(Ease.OutCubic); });
                particleOpenLegendary.transform.localPosition = worldPosition;
                particleOpenLegendary.Play();
                break;
            default:
                flareImage.rectTransform.DOScale(commonFlareScale, 0.2f).SetEase(Ease.InCubic).OnComplete(() => { flareImage.rectTransform.DOScale(Vector3.zero, 1f).SetEase(Ease.OutCubic); });
                particleOpenCommon.transform.localPosition = worldPosition;
                particleOpenCommon.Play();
                break;
        }      
    }

    /// <summary>
    /// Called for every event from the front skeleton. Only the particles event and the sound event
    /// are handled, and any other event is ignored.
    /// </summary>
    private void SpineEvent(AnimationState state, int trackIndex, Event e)
    {
        if (e.Data.Name == particlesEvent)
        {
            character.SetActive(true);

            // Stops any scale tween that is still running before the new scale-up starts.
            DOTween.Kill(characterRectTransform);
            characterRagdollUI.SkeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
            // Moves the character last so it draws over the box during the scale-up.
            characterRectTransform.SetAsLastSibling();
            characterRectTransform.DOScale(characterFinalScale, characterScaleTime).SetEase(Ease.OutQuint).OnComplete(GoOutComplete);
            nameLabelText.DOFade(1, 0.3f).SetDelay(characterScaleTime);
            kindLabelText.DOFade(1, 0.3f).SetDelay(characterScaleTime);
            // All three fades use the same delay and length, so the name, kind and button appear
            // together.
            unlockedButtonCanvasGroup.DOFade(1, 0.3f).SetDelay(characterScaleTime);

            if (isSndBoxEnable)
            {
                // Plays the launch sound for the kind, falling back to the common sound.
                switch (unlockedCharacterKind)
                {
                    case Character.CommonKind:
                        SweetMeat.SoundEmitter.PlayOneShot(sndLaunchParticlesCommon, audioMixerGroup);
                        break;
                    case Character.RareKind:
                        SweetMeat.SoundEmitter.PlayOneShot(sndLaunchParticlesRare, audioMixerGroup);
                        break;
                    case Character.LegendaryKind:
                        SweetMeat.SoundEmitter.PlayOneShot(sndLaunchParticlesLegendary, audioMixerGroup);
                        break;
                    default:
                        SweetMeat.SoundEmitter.PlayOneShot(sndLaunchParticlesCommon, audioMixerGroup);
                        break;
                }
            }

			// The particles and flare play even when sound is disabled.
			LaunchParticles();
        }
        else if (e.Data.Name == sndEvent)
        {
            if (isSndBoxEnable)
                SweetMeat.SoundEmitter.PlayOneShotRandom(sndBox, audioMixerGroup);
        }
    }

    private void GoOutComplete()
    {
        // Puts the character last again once the scale-up ends, keeping it drawn on top.
        characterRectTransform.SetAsLastSibling();
    }

    public void DisbaleVignette()
    {
        // Only clears the sound flag, which silences both event sounds until the next Set.
        isSndBoxEnable = false;
    }

    public void Tap()
    {
        // The current controller must be a PlaySceneController. For any other type, the as cast
        // yields null and the call throws.
        if (!opened)
            (SweetMeat.Scenes.CurrentController as PlaySceneController).GoToMysteryBoxOpen();
        else
            (SweetMeat.Scenes.CurrentController as PlaySceneController).GoToMainMenu();
    }
}
