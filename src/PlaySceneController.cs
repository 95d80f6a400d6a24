/*
 * Runs the play scene as a state machine. The nested PlaySceneState classes cover the main menu,
 * its sub-menus, the reward boxes, the run, death, the ad offers and the end of a run, and each
 * state's Enter and Exit call this controller's Show and Hide helpers. Awake records every
 * animated UI element's on-screen (in) and off-screen (out) anchored position and parks the
 * elements off-screen. Show helpers tween elements to their in positions; Hide helpers tween them
 * back out and then deactivate them through DeactivateGameObject. hideTime, written by Hide
 * helpers, delays the next Show so new elements enter after old ones leave. The public GoTo
 * methods check the current state and ignore requests that do not fit it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using SweetMeat;

public class PlaySceneController : SceneController {
    /// <summary>
    /// The states are static singletons shared by every controller instance, including the one
    /// created after EndState reloads the scene. IsInState and GetPreviousState comparisons rely on
    /// these exact instances. States that keep a controller reference or a timestamp reassign it in
    /// Enter.
    /// </summary>
    static readonly MainMenuState MAIN_MENU = new MainMenuState();
    static readonly CharacterSelectorState CHARACTER_SELECTOR = new CharacterSelectorState();
    static readonly SettingsMenuState SETTINGS_MENU = new SettingsMenuState();
    static readonly TwitterFeedState TWITTER_FEED = new TwitterFeedState();
    static readonly HallOfFameState HALL_OF_FAME = new HallOfFameState();
    static readonly LeaderboardState LEADERBOARD = new LeaderboardState();
    static readonly RewardedAdState REWARDED_AD = new RewardedAdState();
    static readonly RewardedAdCoinBoxState REWARDED_AD_COIN_BOX = new RewardedAdCoinBoxState();
    static readonly CoinBoxState COIN_BOX = new CoinBoxState();
    static readonly CoinBoxOpenState COIN_BOX_OPEN = new CoinBoxOpenState();
    static readonly CoinBoxDailyMissionRewardState COIN_BOX_DAILY_MISSION = new CoinBoxDailyMissionRewardState();
    static readonly MysteryBoxState MYSTERY_BOX = new MysteryBoxState();
    static readonly MysteryBoxOpenState MYSTERY_BOX_OPEN = new MysteryBoxOpenState();
    static readonly DailyMissionState DAILY_MISSION = new DailyMissionState();
    static readonly RunningState RUNNING = new RunningState();
    static readonly DeadState DEAD = new DeadState();
    static readonly AdrenalineShotAdOfferState ADRENALINE_SHOT_AD_OFFER = new AdrenalineShotAdOfferState();
    static readonly AdrenalineShotAdState ADRENALINE_SHOT_AD = new AdrenalineShotAdState();
    static readonly ChestAdOfferState CHEST_AD_OFFER = new ChestAdOfferState();
    static readonly ChestAdState CHEST_AD = new ChestAdState();
    static readonly ChestState CHEST = new ChestState();
    static readonly ChestOpenState CHEST_OPEN = new ChestOpenState();
    static readonly EndState END = new EndState();
    static readonly ShareCoinBoxState SHARE_COIN_BOX = new ShareCoinBoxState();
    static readonly InterstitialAdState INTERSTITIAL_AD = new InterstitialAdState();

    /// <summary>
    /// Generic over this controller and PlaySceneState. Each state's Enter, Update and Exit receive
    /// this controller, which is how the nested states reach its private fields and helpers.
    /// </summary>
    private DefaultStateMachine<PlaySceneController, PlaySceneState> stateMachine;

    /// <summary>
    /// Its transform becomes the sound listener in Awake. Its CharacterController and MeshRenderer
    /// are fetched once and reused by the menu, run and revive code.
    /// </summary>
    [SerializeField]
    private GameObject character;
    private CharacterController characterController;
    private MeshRenderer characterRenderer;

    [Space(10)]
    [SerializeField]
    private AudioClip[] endClips;
    [SerializeField]
    private AudioMixerGroup endClipsOutput;
    [Space(10)]
    [SerializeField]
    private AudioClip shutterClip;
    [SerializeField]
    private AudioMixerGroup shutterClipOutput;

    [Space(10)]
    [SerializeField]
    private CallToActionManager callsToActionManager;

    [Space(20)]
    [SerializeField]
    private SpriteRenderer vignetteSpriteRenderer;
    [Space(10)]
    [SerializeField]
    private RectTransform coinsContainer;
    /// <summary>
    /// Taken from coinsContainer in Awake. It is refreshed right after a coin box, mystery box or
    /// chest is opened.
    /// </summary>
    private CoinCounter coinsCounter;
    [Space(10)]
    [SerializeField]
    private RectTransform twitterFeed;

    [Space(10)]
    [SerializeField]
    private GameObject menu;
    [SerializeField]
    private RectTransform menu_logo;
    [SerializeField]
    private RectTransform menu_dailyMissionClock;
    [SerializeField]
    private Image menu_dailyMissionPopUp_shadowImage;
    [SerializeField]
    private RectTransform menu_dailyMissionPopUp;
    [SerializeField]
    private GameObject menu_dailyMissionPopUpCloseButton;
    [SerializeField]
    private RectTransform menu_backButton;
    [SerializeField]
    private RectTransform menu_lastScoreContainer;
    [SerializeField]
    private RectTransform menu_bestScoreContainer;
    [SerializeField]
    private RectTransform menu_settingsButton;
    [SerializeField]
    private RectTransform menu_main_callToAction1;
    [SerializeField]
    private RectTransform menu_main_callToAction2;
    [SerializeField]
    private RectTransform menu_main_playButton;
    [SerializeField]
    private RectTransform menu_main_character_button;
    [SerializeField]
    private RectTransform menu_main_twitterButton;
    [SerializeField]
    private RectTransform menu_main_achievementsButton;
    [SerializeField]
    private RectTransform menu_main_leaderboardButton;
    [SerializeField]
    private RectTransform menu_main_shareButton;
    [SerializeField]
    private RectTransform menu_main_polaroid;
    /// <summary>
    /// Taken from menu_main_polaroid. It is used only when the last run's score is non-zero.
    /// </summary>
    private PolaroidController polaroidController;
    [SerializeField]
    private RectTransform menu_characters_name;
    [SerializeField]
    private RectTransform menu_characters_kind;
    [SerializeField]
    private RectTransform menu_characters_priceContainer;
    [SerializeField]
    private RectTransform menu_characters_statsContainer;
    [SerializeField]
    private RectTransform menu_characters_carousel_backwardArrow;
    [SerializeField]
    private RectTransform menu_characters_carousel_content;
    [SerializeField]
    private RectTransform menu_characters_carousel_forwardArrow;
    [SerializeField]
    private Image menu_boxes_shadowImage;
    [SerializeField]
    private RectTransform menu_coin_box;
    /// <summary>
    /// Receives the reward from whichever backend request produced the coin box, and performs the
    /// open animation in OpenCoinBox.
    /// </summary>
    private CoinBoxController coinBoxController;
    [SerializeField]
    private RectTransform menu_mystery_box;
    private MysteryBoxController mysteryBoxController;
    [SerializeField]
    private Image menu_settings_shadowImage;
    [SerializeField]
    private RectTransform menu_settings_title;
    [SerializeField]
    private RectTransform menu_settings_button01;
    [SerializeField]
    private RectTransform menu_settings_button02;
    [SerializeField]
    private RectTransform menu_settings_button03;
    [SerializeField]
    private RectTransform menu_settings_button04;
    [SerializeField]
    private RectTransform menu_settings_languagesSection;
    [SerializeField]
    private CanvasGroup menu_creditsCanvasGroup;
    [SerializeField]
    private CanvasGroup menu_twitterTutorialCanvasGroup;

    [Space(10)]
    [SerializeField]
    private Image gameplay_criticalVignetteImage;
    [SerializeField]
    private Image gameplay_flash;
    [SerializeField]
    private RectTransform gameplay_scoreContainer;
    [SerializeField]
    private PauseButtonController gameplay_pause;
    [SerializeField]
    private RectTransform gameplay_adrenalineShotAdOffer;
    [SerializeField]
    private RectTransform gameplay_chestAdOffer;
    [SerializeField]
    private Image gameplay_chest_shadowImage;
    [SerializeField]
    private RectTransform gameplay_chest;
    private ChestController chestController;
    [SerializeField]
    private RectTransform gameplay_countdown;
    /// <summary>
    /// The text of gameplay_countdown. The revive countdown changes its digit and colour through a
    /// DOTween sequence.
    /// </summary>
    private Text countdownText;
    [SerializeField]
    private RectTransform gameplay_dailyMissionAnoucement;
    [SerializeField]
    private RectTransform gameplay_dailyMissionDescriptionAnoucement;
    [Space(10)]
    [SerializeField]
    private ChangeMePopUpController changeMePopPupController;

    /// <summary>
    /// Base durations in seconds. Every tween duration and delay in this class is a fraction of one
    /// of these. With introTime 2, for example, a Show step of introTime * 0.25f lasts 0.5 s.
    /// </summary>
    public float introTime;
    public float outroTime;

    /// <summary>
    /// Both dictionaries are keyed by the same RectTransforms. Any element given to a Show or Hide
    /// helper must be added to both in Awake, or the dictionary lookup throws.
    /// </summary>
    private Dictionary<RectTransform, Vector2> inPositions, outPositions;

    /// <summary>
    /// Delay for the next Show, written by each Hide helper that needs one. Example: HideMainMenu
    /// sets outroTime * 1.1f, so with outroTime 1 the settings buttons start 1.1 s later. Every
    /// assignment in this class is non-zero, so the last value stays in force until another Hide
    /// writes a new one. It starts at 0 on a fresh load.
    /// </summary>
    private float hideTime;

    /// <summary>
    /// Per-visit flags. Each offer state sets its flag on Enter so DeadState does not offer the
    /// same thing twice. MainMenuState.Enter clears all three.
    /// </summary>
    bool adrenalineShotOffered;
    bool chestOffered;
    bool interstitialAdSeen;

    /// <summary>
    /// Flipped by Pause. RunningState.Enter clears it so a new or revived run starts unpaused.
    /// </summary>
    bool pause;

    /// <summary>
    /// Set when the tap hint on the Twitter button appears. TwitterFeedState reads it to decide
    /// whether to open the tutorial overlay, and ShowTwitterTutorial and HideTwitterTutorial clear
    /// it.
    /// </summary>
    bool showTwitterTutorial;

    /// <summary>
    /// Deactivation coroutines started from tween callbacks go through this queue, which runs them
    /// with this MonoBehaviour's StartCoroutine.
    /// </summary>
    CoroutineQueue coroutinesQueue;

    void Awake() {
        coroutinesQueue = new CoroutineQueue(5, StartCoroutine);

        // EndState reloads this same scene, so sounds from the previous load are freed before the
        // listener is re-pointed at the new character.
        SoundEmitter.FreeAllSounds();
        SoundEmitter.listenerTransform = character.transform;

        // EndState removes this handler before reloading the scene, so the next instance's Awake
        // adds a fresh one instead of stacking handlers.
        DailyMission.OnMissionAccomplished += ShowDailyMissionCompleteAnoucement;

        // Built here, but it has no state until Intro assigns the first one.
        stateMachine = new DefaultStateMachine<PlaySceneController, PlaySceneState>(this);

        coinsCounter = coinsContainer.GetComponent<CoinCounter>();
        characterController = character.GetComponent<CharacterController>();
        characterRenderer = character.GetComponent<MeshRenderer>();

        polaroidController = menu_main_polaroid.GetComponent<PolaroidController>();

        coinBoxController = menu_coin_box.GetComponent<CoinBoxController>();

        mysteryBoxController = menu_mystery_box.GetComponent<MysteryBoxController>();

        countdownText = gameplay_countdown.GetComponent<Text>();
        chestController = gameplay_chest.GetComponent<ChestController>();

        // The anchored positions authored in the scene are taken as the on-screen positions, so
        // moving an element in the editor moves where it lands.
        inPositions = new Dictionary<RectTransform, Vector2>();

        inPositions.Add(coinsContainer, coinsContainer.anchoredPosition);

        inPositions.Add(twitterFeed, twitterFeed.anchoredPosition);

        inPositions.Add(menu_logo, menu_logo.anchoredPosition);
        inPositions.Add(menu_dailyMissionClock, menu_dailyMissionClock.anchoredPosition);
        inPositions.Add(menu_dailyMissionPopUp, menu_dailyMissionPopUp.anchoredPosition);
        inPositions.Add(menu_backButton, menu_backButton.anchoredPosition);
        inPositions.Add(menu_lastScoreContainer, menu_lastScoreContainer.anchoredPosition);
        inPositions.Add(menu_bestScoreContainer, menu_bestScoreContainer.anchoredPosition);
        inPositions.Add(menu_settingsButton, menu_settingsButton.anchoredPosition);
        inPositions.Add(menu_main_callToAction1, menu_main_callToAction1.anchoredPosition);
        inPositions.Add(menu_main_callToAction2, menu_main_callToAction2.anchoredPosition);
        inPositions.Add(menu_main_playButton, menu_main_playButton.anchoredPosition);
        inPositions.Add(menu_main_character_button, menu_main_character_button.anchoredPosition);
        inPositions.Add(menu_main_twitterButton, menu_main_twitterButton.anchoredPosition);
        inPositions.Add(menu_main_achievementsButton, menu_main_achievementsButton.anchoredPosition);
        inPositions.Add(menu_main_leaderboardButton, menu_main_leaderboardButton.anchoredPosition);
        inPositions.Add(menu_main_shareButton, menu_main_shareButton.anchoredPosition);
        inPositions.Add(menu_main_polaroid, menu_main_polaroid.anchoredPosition);
        inPositions.Add(menu_characters_name, menu_characters_name.anchoredPosition);
        inPositions.Add(menu_characters_kind, menu_characters_kind.anchoredPosition);
        inPositions.Add(menu_characters_priceContainer, menu_characters_priceContainer.anchoredPosition);
        inPositions.Add(menu_characters_statsContainer, menu_characters_statsContainer.anchoredPosition);
        inPositions.Add(menu_characters_carousel_backwardArrow, menu_characters_carousel_backwardArrow.anchoredPosition);
        inPositions.Add(menu_characters_carousel_content, menu_characters_carousel_content.anchoredPosition);
        inPositions.Add(menu_characters_carousel_forwardArrow, menu_characters_carousel_forwardArrow.anchoredPosition);
        inPositions.Add(menu_coin_box, menu_coin_box.anchoredPosition);
        inPositions.Add(menu_mystery_box, menu_mystery_box.anchoredPosition);
        inPositions.Add(menu_settings_title, menu_settings_title.anchoredPosition);
        inPositions.Add(menu_settings_button01, menu_settings_button01.anchoredPosition);
        inPositions.Add(menu_settings_button02, menu_settings_button02.anchoredPosition);
        inPositions.Add(menu_settings_button03, menu_settings_button03.anchoredPosition);
        inPositions.Add(menu_settings_button04, menu_settings_button04.anchoredPosition);
        inPositions.Add(menu_settings_languagesSection, menu_settings_languagesSection.anchoredPosition);

        inPositions.Add(gameplay_scoreContainer, gameplay_scoreContainer.anchoredPosition);
        inPositions.Add(gameplay_adrenalineShotAdOffer, gameplay_adrenalineShotAdOffer.anchoredPosition);
        inPositions.Add(gameplay_chestAdOffer, gameplay_chestAdOffer.anchoredPosition);
        inPositions.Add(gameplay_chest, gameplay_chest.anchoredPosition);
        inPositions.Add(gameplay_countdown, gameplay_countdown.anchoredPosition);
        inPositions.Add(gameplay_dailyMissionAnoucement, gameplay_dailyMissionAnoucement.anchoredPosition);
        inPositions.Add(gameplay_dailyMissionDescriptionAnoucement, gameplay_dailyMissionDescriptionAnoucement.anchoredPosition);

        outPositions = new Dictionary<RectTransform, Vector2>();

        // Most out positions keep one axis and replace the other with a fixed value. Here
        // coinsContainer keeps its y and goes to x -60. menu_dailyMissionClock instead moves 150
        // above its own y, and the countdown and announcements get both axes fixed.
        outPositions.Add(coinsContainer, new Vector2(-60f, coinsContainer.anchoredPosition.y));

        outPositions.Add(twitterFeed, new Vector2(850f, twitterFeed.anchoredPosition.y));

        outPositions.Add(menu_logo, new Vector2(-250f, menu_logo.anchoredPosition.y));
        outPositions.Add(menu_dailyMissionClock, new Vector2(menu_dailyMissionClock.anchoredPosition.x, menu_dailyMissionClock.anchoredPosition.y + 150f));
        outPositions.Add(menu_dailyMissionPopUp, new Vector2(1500f, menu_dailyMissionPopUp.anchoredPosition.y));
        outPositions.Add(menu_backButton, new Vector2(95f, menu_backButton.anchoredPosition.y));
        outPositions.Add(menu_lastScoreContainer, new Vector2(menu_lastScoreContainer.anchoredPosition.x, 60f));
        outPositions.Add(menu_bestScoreContainer, new Vector2(menu_bestScoreContainer.anchoredPosition.x, 60f));
        outPositions.Add(menu_settingsButton, new Vector2(270, menu_settingsButton.anchoredPosition.y));
        outPositions.Add(menu_main_callToAction1, new Vector2(320f, menu_main_callToAction1.anchoredPosition.y));
        outPositions.Add(menu_main_callToAction2, new Vector2(320f, menu_main_callToAction2.anchoredPosition.y));
        outPositions.Add(menu_main_playButton, new Vector2(320f, menu_main_playButton.anchoredPosition.y));
        outPositions.Add(menu_main_twitterButton, new Vector2(menu_main_twitterButton.anchoredPosition.x, -90f));
        outPositions.Add(menu_main_character_button, new Vector2(menu_main_character_button.anchoredPosition.x, -90f));
        outPositions.Add(menu_main_achievementsButton, new Vector2(menu_main_achievementsButton.anchoredPosition.x, -90f));
        outPositions.Add(menu_main_leaderboardButton, new Vector2(menu_main_leaderboardButton.anchoredPosition.x, -90f));
        outPositions.Add(menu_main_shareButton, new Vector2(menu_main_shareButton.anchoredPosition.x, -90f));
        outPositions.Add(menu_main_polaroid, new Vector2(180f, menu_main_polaroid.anchoredPosition.y));
        outPositions.Add(menu_characters_name, new Vector2(450f, menu_characters_name.anchoredPosition.y));
        outPositions.Add(menu_characters_kind, new Vector2(450f, menu_characters_kind.anchoredPosition.y));
        outPositions.Add(menu_characters_priceContainer, new Vector2(150f, menu_characters_priceContainer.anchoredPosition.y));
        outPositions.Add(menu_characters_statsContainer, new Vector2(185f, menu_characters_statsContainer.anchoredPosition.y));
        outPositions.Add(menu_characters_carousel_backwardArrow, new Vector2(menu_characters_carousel_backwardArrow.anchoredPosition.x, -670f));
        outPositions.Add(menu_characters_carousel_content, new Vector2(menu_characters_carousel_content.anchoredPosition.x, -780f));
        outPositions.Add(menu_characters_carousel_forwardArrow, new Vector2(menu_characters_carousel_forwardArrow.anchoredPosition.x, -670f));
        outPositions.Add(menu_coin_box, new Vector2(1500f, menu_coin_box.anchoredPosition.y));
        outPositions.Add(menu_mystery_box, new Vector2(1500f, menu_mystery_box.anchoredPosition.y));
        outPositions.Add(menu_settings_title, new Vector2(menu_settings_title.anchoredPosition.x, 85f));
        outPositions.Add(menu_settings_button01, new Vector2(menu_settings_button01.anchoredPosition.x, 440f));
        outPositions.Add(menu_settings_button02, new Vector2(menu_settings_button02.anchoredPosition.x, 440f));
        outPositions.Add(menu_settings_button03, new Vector2(menu_settings_button03.anchoredPosition.x, 440f));
        outPositions.Add(menu_settings_button04, new Vector2(menu_settings_button04.anchoredPosition.x, 440f));
        outPositions.Add(menu_settings_languagesSection, new Vector2(menu_settings_languagesSection.anchoredPosition.x, -270f));

        outPositions.Add(gameplay_scoreContainer, new Vector2(gameplay_scoreContainer.anchoredPosition.x, 60f));
        outPositions.Add(gameplay_adrenalineShotAdOffer, new Vector2(1000f, gameplay_adrenalineShotAdOffer.anchoredPosition.y));
        outPositions.Add(gameplay_chestAdOffer, new Vector2(1000f, gameplay_chestAdOffer.anchoredPosition.y));
        outPositions.Add(gameplay_chest, new Vector2(1500f, gameplay_chest.anchoredPosition.y));
        outPositions.Add(gameplay_countdown, new Vector2(0f, 800f));
        outPositions.Add(gameplay_dailyMissionAnoucement, new Vector2(0f, -100));
        outPositions.Add(gameplay_dailyMissionDescriptionAnoucement, new Vector2(0f, -100));

        // Parks elements off-screen so their first Show slides them in. menu_logo is left where it
        // is, because it starts visible and only HideMenu moves it out. menu_main_polaroid is
        // parked later, in Intro.
        coinsContainer.anchoredPosition = outPositions[coinsContainer];

        twitterFeed.anchoredPosition = outPositions[twitterFeed];

        menu_dailyMissionClock.anchoredPosition = outPositions[menu_dailyMissionClock];
        menu_dailyMissionPopUp.anchoredPosition = outPositions[menu_dailyMissionPopUp];
        menu_backButton.anchoredPosition = outPositions[menu_backButton];
        menu_lastScoreContainer.anchoredPosition = outPositions[menu_lastScoreContainer];
        menu_bestScoreContainer.anchoredPosition = outPositions[menu_bestScoreContainer];
        menu_settingsButton.anchoredPosition = outPositions[menu_settingsButton];
        menu_main_callToAction1.anchoredPosition = outPositions[menu_main_callToAction1];
        menu_main_callToAction2.anchoredPosition = outPositions[menu_main_callToAction2];
        menu_main_playButton.anchoredPosition = outPositions[menu_main_playButton];
        menu_main_character_button.anchoredPosition = outPositions[menu_main_character_button];
        menu_main_twitterButton.anchoredPosition = outPositions[menu_main_twitterButton];
        menu_main_achievementsButton.anchoredPosition = outPositions[menu_main_achievementsButton];
        menu_main_leaderboardButton.anchoredPosition = outPositions[menu_main_leaderboardButton];
        menu_main_shareButton.anchoredPosition = outPositions[menu_main_shareButton];
        menu_characters_name.anchoredPosition = outPositions[menu_characters_name];
        menu_characters_kind.anchoredPosition = outPositions[menu_characters_kind];
        menu_characters_priceContainer.anchoredPosition = outPositions[menu_characters_priceContainer];
        menu_characters_statsContainer.anchoredPosition = outPositions[menu_characters_statsContainer];
        menu_characters_carousel_backwardArrow.anchoredPosition = outPositions[menu_characters_carousel_backwardArrow];
        menu_characters_carousel_content.anchoredPosition = outPositions[menu_characters_carousel_content];
        menu_characters_carousel_forwardArrow.anchoredPosition = outPositions[menu_characters_carousel_forwardArrow];
        menu_coin_box.anchoredPosition = outPositions[menu_coin_box];
        menu_mystery_box.anchoredPosition = outPositions[menu_mystery_box];
        menu_settings_title.anchoredPosition = outPositions[menu_settings_title];
        menu_settings_button01.anchoredPosition = outPositions[menu_settings_button01];
        menu_settings_button02.anchoredPosition = outPositions[menu_settings_button02];
        menu_settings_button03.anchoredPosition = outPositions[menu_settings_button03];
        menu_settings_button04.anchoredPosition = outPositions[menu_settings_button04];
        menu_settings_languagesSection.anchoredPosition = outPositions[menu_settings_languagesSection];

        gameplay_scoreContainer.anchoredPosition = outPositions[gameplay_scoreContainer];
        gameplay_adrenalineShotAdOffer.anchoredPosition = outPositions[gameplay_adrenalineShotAdOffer];
        gameplay_chestAdOffer.anchoredPosition = outPositions[gameplay_chestAdOffer];
        gameplay_chest.anchoredPosition = outPositions[gameplay_chest];
        gameplay_countdown.anchoredPosition = outPositions[gameplay_countdown];
        gameplay_dailyMissionAnoucement.anchoredPosition = outPositions[gameplay_dailyMissionAnoucement];
        gameplay_dailyMissionDescriptionAnoucement.anchoredPosition = outPositions[gameplay_dailyMissionDescriptionAnoucement];

        // Zero-duration fades make both images fully transparent at once, so ShowCriticalVignette
        // and ShowCameraFlash always fade up from zero.
        gameplay_criticalVignetteImage.DOFade(0, 0);
        gameplay_flash.DOFade(0, 0);

        // Alpha only. Whether these overlays block input is set separately by their Show and Hide
        // methods.
        menu_creditsCanvasGroup.alpha = 0f;
        menu_twitterTutorialCanvasGroup.alpha = 0f;
    }

    void Update() {
        // The current dialog takes the key first. Only when no dialog is up does the key act on
        // the state.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
            if (Dialogs.DialogShow) {
                Dialogs.CloseDialog();
            } else {
                if (stateMachine.IsInState(MAIN_MENU)) {
                    // Escape on the main menu asks whether to quit. "cancel" just closes the
                    // dialog and "yes" quits the application.
                    Dialogs.Show(I18N.Dialogs.Get("exit"),
                                I18N.Dialogs.Get("cancel", I18NBundle.CaseType.FIRST_LETTER_UPPER), () => {
                                    Dialogs.CloseDialog();
                                },
                                I18N.Dialogs.Get("yes", I18NBundle.CaseType.FIRST_LETTER_UPPER), () => {
                                    Application.Quit();
                                });
                } else if (stateMachine.IsInState(RUNNING)) {
                    // Pause toggles, so a second Escape during the run resumes it.
                    Pause();
                } else {
                    // GoToMainMenu refuses in its guarded states, so the key has no effect there.
                    GoToMainMenu();
                }
            }
        }

        // Runs every frame after input handling, including while Time.timeScale is 0, so state
        // Update logic must check time itself.
        stateMachine.Update();
    }

    public override void Intro() {
        // The polaroid is parked off-screen here rather than in Awake, just before the first
        // ShowMainMenu can tween it in.
        menu_main_polaroid.anchoredPosition = outPositions[menu_main_polaroid];

        // Every menu and gameplay element starts inactive. Each Show helper activates what it
        // needs, and the off-screen positions from Awake make them slide in.
        menu_dailyMissionClock.gameObject.SetActive(false);
        menu_dailyMissionPopUp_shadowImage.gameObject.SetActive(false);
        menu_dailyMissionPopUp.gameObject.SetActive(false);
        menu_backButton.gameObject.SetActive(false);
        menu_lastScoreContainer.gameObject.SetActive(false);
        menu_bestScoreContainer.gameObject.SetActive(false);
        menu_settingsButton.gameObject.SetActive(false);
        menu_main_callToAction1.gameObject.SetActive(false);
        menu_main_callToAction2.gameObject.SetActive(false);
        menu_main_playButton.gameObject.SetActive(false);
        menu_main_character_button.gameObject.SetActive(false);
        menu_main_twitterButton.gameObject.SetActive(false);
        menu_main_achievementsButton.gameObject.SetActive(false);
        menu_main_leaderboardButton.gameObject.SetActive(false);
        menu_main_shareButton.gameObject.SetActive(false);
        menu_characters_name.gameObject.SetActive(false);
        menu_characters_kind.gameObject.SetActive(false);
        menu_characters_priceContainer.gameObject.SetActive(false);
        menu_characters_statsContainer.gameObject.SetActive(false);
        menu_characters_carousel_backwardArrow.gameObject.SetActive(false);
        menu_characters_carousel_content.gameObject.SetActive(false);
        menu_characters_carousel_forwardArrow.gameObject.SetActive(false);
        menu_coin_box.gameObject.SetActive(false);
        menu_mystery_box.gameObject.SetActive(false);
        menu_settings_title.gameObject.SetActive(false);
        menu_settings_button01.gameObject.SetActive(false);
        menu_settings_button02.gameObject.SetActive(false);
        menu_settings_button03.gameObject.SetActive(false);
        menu_settings_button04.gameObject.SetActive(false);
        menu_settings_languagesSection.gameObject.SetActive(false);

        gameplay_scoreContainer.gameObject.SetActive(false);
        gameplay_adrenalineShotAdOffer.gameObject.SetActive(false);
        gameplay_chestAdOffer.gameObject.SetActive(false);
        gameplay_chest.gameObject.SetActive(false);
        gameplay_countdown.gameObject.SetActive(false);
        gameplay_dailyMissionAnoucement.gameObject.SetActive(false);
        gameplay_pause.gameObject.SetActive(false);
        gameplay_countdown.gameObject.SetActive(false);
        gameplay_criticalVignetteImage.gameObject.SetActive(false);
        gameplay_flash.gameObject.SetActive(false);

        // First state: when connected and the mission is new or completed, an unclaimed mission
        // opens the daily mission popup. In every other case the scene starts at MAIN_MENU.
        // Example: a completed, already claimed mission goes straight to the main menu.
        if (Backend.IsConnected) {
            RefreshDailyMissionValues();
            if (Player.CurrentDailyMission.IsNew || Player.CurrentDailyMission.Completed) {
                if (!Player.CurrentDailyMission.Claimed) {
                    stateMachine.State = DAILY_MISSION;
                } else {
                    stateMachine.State = MAIN_MENU;
                }
            } else {
                stateMachine.State = MAIN_MENU;
            }
        } else {
            stateMachine.State = MAIN_MENU;
        }

        // Offline, the main menu is already showing underneath the connection error dialog.
        if (!Backend.IsConnected) {
            Dialogs.ShowConnectionError(I18N.Dialogs.Get("connectionError", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                                        I18N.Dialogs.Get("tryAgain", I18NBundle.CaseType.ALL_UPPER), () => {
                                            // Executed when pressing the try again button of the dialog which is displayed on connection error.
                                            Backend.Initialize();
                                            Dialogs.CloseDialog();
                                            Dialogs.ShowGears();
                                            // Requests MAIN_MENU again. MainMenuState.Exit skips
                                            // hiding the menu when the new state is MAIN_MENU.
                                            stateMachine.State = MAIN_MENU;
                                            // Whichever of the two handlers fires first removes
                                            // both, so each retry triggers exactly one of them.
                                            Backend.successfulConnectionListeners += ConnectionSucceeded;
                                            Backend.failedConnectionListeners += ConnectionFailed;
                                        });
        }

        // The language selector is told the current culture so it can mark it as selected.
        menu_settings_languagesSection.GetComponent<LanguagesSelectorController>().CultureChanged(I18N.CultureInfoName);

        // Runs even offline. ConnectionSucceeded runs it again once the backend connects.
        characterController.Initialize();

        if (introListeners != null) {
            introListeners();
        }
    }

    /// <summary>
    /// Removing both handlers means a later retry, which adds them again, does not receive
    /// duplicate calls.
    /// </summary>
    void ConnectionSucceeded() {
        Backend.successfulConnectionListeners -= ConnectionSucceeded;
        Backend.failedConnectionListeners -= ConnectionFailed;

        characterController.Initialize();

        Dialogs.HideGears();
    }

    /// <summary>
    /// A failed retry shows the same dialog again. Unlike Intro's retry, this one leaves the state
    /// alone and loops until ConnectionSucceeded fires.
    /// </summary>
    void ConnectionFailed() {
        Backend.successfulConnectionListeners -= ConnectionSucceeded;
        Backend.failedConnectionListeners -= ConnectionFailed;

        Dialogs.HideGears();

        Dialogs.ShowConnectionError(I18N.Dialogs.Get("connectionError", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                                    I18N.Dialogs.Get("tryAgain", I18NBundle.CaseType.ALL_UPPER), () => {
                                        // Executed when pressing the try again button of the dialog which is displayed on connection error.
                                        Backend.Initialize();
                                        Dialogs.CloseDialog();
                                        Dialogs.ShowGears();
                                        Backend.successfulConnectionListeners += ConnectionSucceeded;
                                        Backend.failedConnectionListeners += ConnectionFailed;
                                    });
    }

    public override void Outro() {
        if (outroListeners != null) {
            outroListeners();
        }
    }

    /// <summary>
    /// MainMenuState.Enter calls this before ShowMainMenu, so the calls to action and menu counters
    /// use values that are fresh on every visit.
    /// </summary>
    void RefreshCTAValues() {
        RefreshDailyMissionValues();

        Session.RefreshRandomLockedCharacter();
        Session.RefreshRemainingTimeForReward();
        Session.RefreshCoinsNeededToMysteryBox();
        Session.RefreshRandomCharacterQuote();
        Session.RefreshShareHashtag();
        Session.RefreshEnvironmentLocked();
    }

    /// <summary>
    /// Skipped when offline. When connected it also pushes the refreshed mission into the popup's
    /// UI controller.
    /// </summary>
    void RefreshDailyMissionValues() {
        if (Backend.IsConnected) {
            Session.RefreshCurrentDailyMission();
            menu_dailyMissionPopUp.GetComponent<DailyMissionUIController>().SetValues();
        }
    }

    /// <summary>
    /// Returns false for a completed mission without asking the UI. Otherwise it returns the
    /// popup's RefreshTime result. Callers treat false as "the mission clock should go":
    /// MainMenuState hides the clock, and DailyMissionState leaves unless the mission is completed.
    /// </summary>
    bool RefreshDailyMissionTime() {
        if (Player.CurrentDailyMission.Completed) {
            return false;
        }
        return menu_dailyMissionPopUp.GetComponent<DailyMissionUIController>().RefreshTime();
    }

    public void GoToMainMenu() {
        // These states ignore the request: the run, the death and ad flow, the end of the run, and
        // a coin box, daily mission reward or mystery box claim in progress. Escape in those
        // states therefore does nothing, except in the run, which it pauses (see Update).
        if (stateMachine.IsInState(RUNNING) || stateMachine.IsInState(DEAD) || stateMachine.IsInState(ADRENALINE_SHOT_AD_OFFER) || stateMachine.IsInState(ADRENALINE_SHOT_AD)
            || stateMachine.IsInState(END) || stateMachine.IsInState(COIN_BOX) || stateMachine.IsInState(COIN_BOX_DAILY_MISSION) || stateMachine.IsInState(MYSTERY_BOX)) {
            return;
        }
        // A completed but unclaimed mission reopens its popup on every return, until its reward is
        // claimed.
        if (Player.CurrentDailyMission.Completed && !Player.CurrentDailyMission.Claimed) {
            stateMachine.State = DAILY_MISSION;
        } else {
            stateMachine.State = MAIN_MENU;
        }
    }

    public void GoToSettings() {
        // The settings, character selector, Twitter feed, rewarded ad, coin box and mystery box
        // entries all open only from the main menu.
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = SETTINGS_MENU;
    }

    public void GoToCharacterSelector() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = CHARACTER_SELECTOR;
    }

    public void GoToTwitterFeed() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = TWITTER_FEED;
    }

    /// <summary>
    /// The app card is composed first. The share reward is then granted through SHARE_COIN_BOX at
    /// most once, because the flag is cleared after the choice, whichever branch ran.
    /// </summary>
    public void GoToShareDeath() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        Backend.ComposeAppCard();
        if (Session.mustGiveShareReward) {
            stateMachine.State = SHARE_COIN_BOX;
        } else {
            stateMachine.State = MAIN_MENU;
        }
        Session.mustGiveShareReward = false;
    }

    public void GoToHallOfFame() {

        // Removing the handler first keeps at most one copy subscribed. The handler also
        // subscribes itself before starting the login, so a successful login calls it again and it
        // then shows the achievements UI.
        Backend.successfulSocialLoginListeners -= GoToHallOfFame;

        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        // No state change happens here; the achievements UI is opened on top of the main menu.
        if (Backend.IsSocialLoggedIn) {
            Backend.ShowAchievementsUI();
        } else {
            Backend.successfulSocialLoginListeners += GoToHallOfFame;
            Backend.LoginToSocial();
        }
    }

    public void GoToLeaderboard() {

        // Same self-resubscribing login pattern as GoToHallOfFame, ending in the global
        // leaderboard.
        Backend.successfulSocialLoginListeners -= GoToLeaderboard;

        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        if (Backend.IsSocialLoggedIn) {
            Leaderboard.ShowGlobalLeaderboard();
        } else {
            Backend.successfulSocialLoginListeners += GoToLeaderboard;
            Backend.LoginToSocial();
        }
    }

    public void GoToRewardedAd() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = REWARDED_AD;
    }

    public void GoToCoinBox() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = COIN_BOX;
    }

    public void GoToCoinBoxOpen() {
        // Four states end by showing a coin box (plain, daily mission reward, rewarded ad and
        // share reward), and all of them open it through the same COIN_BOX_OPEN state.
        if (!stateMachine.IsInState(COIN_BOX) && !stateMachine.IsInState(COIN_BOX_DAILY_MISSION) && !stateMachine.IsInState(REWARDED_AD_COIN_BOX) && !stateMachine.IsInState(SHARE_COIN_BOX)) {
            return;
        }
        stateMachine.State = COIN_BOX_OPEN;
    }

    public void GoToCoinBoxDailyMission() {
        if (!stateMachine.IsInState(DAILY_MISSION)) {
            return;
        }
        stateMachine.State = COIN_BOX_DAILY_MISSION;
    }

    public void GoToMysteryBox() {
        if (!stateMachine.IsInState(MAIN_MENU)) {
            return;
        }
        stateMachine.State = MYSTERY_BOX;
    }

    public void GoToMysteryBoxOpen() {
        if (!stateMachine.IsInState(MYSTERY_BOX)) {
            return;
        }
        stateMachine.State = MYSTERY_BOX_OPEN;
    }

    public void GoToDailyMissionPopUp() {
        // Refused only when the popup is already up; any other current state is accepted.
        if (stateMachine.IsInState(DAILY_MISSION)) {
            return;
        }
        stateMachine.State = DAILY_MISSION;
    }

    public void GoToGameplay() {
        if (!stateMachine.IsInState(MAIN_MENU) && !stateMachine.IsInState(DEAD)) {
            return;
        }
        // DailyMission.Play is called before the state changes, so the run's Enter already sees
        // it.
        SweetMeat.DailyMission.Play();

        stateMachine.State = RUNNING;
    }

    public void GoToDead() {
        // Besides RUNNING, the accepted sources are the ad offer and post-ad states that come back
        // to DEAD. On that return DeadState.Enter takes its immediate branch rather than the 3 s
        // wait.
        if (!stateMachine.IsInState(RUNNING) && !stateMachine.IsInState(ADRENALINE_SHOT_AD_OFFER) && !stateMachine.IsInState(CHEST_AD_OFFER) && !stateMachine.IsInState(CHEST_OPEN) && !stateMachine.IsInState(INTERSTITIAL_AD)) {
            return;
        }

        stateMachine.State = DEAD;
    }

    public void GoToAdrenalineShotAdOffer() {
        if (!stateMachine.IsInState(DEAD)) {
            return;
        }
        stateMachine.State = ADRENALINE_SHOT_AD_OFFER;
    }

    public void GoToAdrenalineShotAd() {
        if (!stateMachine.IsInState(ADRENALINE_SHOT_AD_OFFER)) {
            return;
        }
        stateMachine.State = ADRENALINE_SHOT_AD;
    }

    public void GoToChestAdOffer() {
        if (!stateMachine.IsInState(DEAD)) {
            return;
        }
        stateMachine.State = CHEST_AD_OFFER;
    }

    public void GoToChestAd() {
        if (!stateMachine.IsInState(CHEST_AD_OFFER)) {
            return;
        }
        stateMachine.State = CHEST_AD;
    }

    public void GoToChest() {
        if (!stateMachine.IsInState(CHEST_AD)) {
            return;
        }
        stateMachine.State = CHEST;
    }

    public void GoToChestOpen() {
        if (!stateMachine.IsInState(CHEST)) {
            return;
        }
        stateMachine.State = CHEST_OPEN;
    }

    public void GoToInterstitialAd() {
        if (!stateMachine.IsInState(DEAD)) {
            return;
        }
        stateMachine.State = INTERSTITIAL_AD;
    }

    /// <summary>
    /// Private, and DeadState is its only caller; accepted only from DEAD.
    /// </summary>
    void GoToEnd() {
        if (!stateMachine.IsInState(DEAD)) {
            return;
        }
        stateMachine.State = END;
    }

    public void Pause() {
        // Toggle, so the same call pauses and resumes. Time.timeScale 0 also stops WaitForSeconds
        // timers, which are scaled-time timers.
        pause = !pause;
        if (pause) {
            Time.timeScale = 0f;
            gameplay_pause.ShowPlay();

            ShowTwitterFeed();

        } else {
            Time.timeScale = 1f;
            gameplay_pause.ShowPause();

            HideTwitterFeed();
        }
    }

    void ShowTwitterFeed() {
        // Killing a running slide first stops a show and a hide from fighting over the position.
        // The slide waits hideTime.
        twitterFeed.DOKill();
        twitterFeed.DOAnchorPos(inPositions[twitterFeed], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime);
    }

    void HideTwitterFeed() {
        twitterFeed.DOKill();
        twitterFeed.DOAnchorPos(outPositions[twitterFeed], outroTime * 0.25f).SetEase(Ease.InCubic);
    }

    void HideMenu() {
        // The logo slides out after a delay of outroTime * 0.2f and is then deactivated. It is not
        // slid back anywhere in this class; a fresh scene load restores it.
        menu_logo.DOAnchorPos(outPositions[menu_logo], outroTime * 0.2f).SetEase(Ease.InBack).SetDelay(outroTime * 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_logo.gameObject));
        });
        // The character's sorting layer changes only after the vignette has faded out.
        vignetteSpriteRenderer.DOFade(0, outroTime * 0.2f).OnComplete(() => {
            characterRenderer.sortingLayerName = "Default";
        });
    }

    void ShowBackButton() {
        // Activated and tweened without a DOKill, and delayed past the outgoing panel. Example:
        // after HideMainMenu with outroTime 1 and introTime 1, it starts at 1.1 + 0.4 = 1.5 s.
        menu_backButton.gameObject.SetActive(true);
        menu_backButton.DOAnchorPos(inPositions[menu_backButton], introTime * 0.1f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.4f);
    }

    void HideBackButton() {
        // The DOKill stops a pending Show slide from pulling the button back in after this hide.
        menu_backButton.DOKill();
        menu_backButton.DOAnchorPos(outPositions[menu_backButton], outroTime * 0.1f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_backButton.gameObject));
        });
    }

    void ShowMainMenu() {
        // 1.5 s extra only when this is the first state since the scene loaded, so the opening
        // menu waits that long; later visits start at once.
        float menuIntroDelay = (stateMachine.GetPreviousState() == null) ? 1.5f : 0f;

        // Exit tweens may still be running if the player comes back quickly. Killing them first
        // stops them switching the buttons off once they complete.
        menu_main_callToAction1.DOKill();
        menu_main_callToAction2.DOKill();
        menu_main_playButton.DOKill();
        menu_main_twitterButton.DOKill();
        menu_main_achievementsButton.DOKill();
        menu_main_leaderboardButton.DOKill();
        menu_main_shareButton.DOKill();
        menu_main_character_button.DOKill();

        // Reactivates what HideMainMenu's callbacks may have deactivated, before the tweens start.
        menu_main_callToAction1.gameObject.SetActive(true);
        menu_main_callToAction2.gameObject.SetActive(true);
        menu_main_playButton.gameObject.SetActive(true);
        menu_main_twitterButton.gameObject.SetActive(true);
        menu_main_achievementsButton.gameObject.SetActive(true);
        menu_main_leaderboardButton.gameObject.SetActive(true);
        menu_main_shareButton.gameObject.SetActive(true);
        menu_main_character_button.gameObject.SetActive(true);
        menu_lastScoreContainer.gameObject.SetActive(true);
        menu_bestScoreContainer.gameObject.SetActive(true);
        menu_settingsButton.gameObject.SetActive(true);

        callsToActionManager.SetCallToActions();

        // Staggered entry. With introTime 1, hideTime 0 and a later visit, the first call to
        // action starts at 0 s, the second at 0.15 s and the play button at 0.3 + 0.5 = 0.8 s.
        menu_main_callToAction1.DOAnchorPos(inPositions[menu_main_callToAction1], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(menuIntroDelay + hideTime);
        menu_main_callToAction2.DOAnchorPos(inPositions[menu_main_callToAction2], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(menuIntroDelay + hideTime + introTime * 0.15f);
        menu_main_playButton.DOAnchorPos(inPositions[menu_main_playButton], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(menuIntroDelay + hideTime + introTime * 0.30f + 0.5f);
        menu_main_achievementsButton.DOAnchorPos(inPositions[menu_main_achievementsButton], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + hideTime + introTime * 0.25f);
        menu_main_leaderboardButton.DOAnchorPos(inPositions[menu_main_leaderboardButton], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + hideTime + introTime * 0.45f);
        menu_main_shareButton.DOAnchorPos(inPositions[menu_main_shareButton], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + hideTime + introTime * 0.65f);
        menu_main_character_button.DOAnchorPos(inPositions[menu_main_character_button], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + hideTime + introTime * 0.85f);
        // The Twitter button's tween completion starts the coroutine that may show the tutorial
        // hand.
        menu_main_twitterButton.DOAnchorPos(inPositions[menu_main_twitterButton], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + hideTime + introTime * 0.05f).OnComplete(() => {
            StartCoroutine(ShowTwitterTutorialHand());
        });
        // The polaroid and last score appear only after a run that scored. On the first entry
        // after load there is a 15% chance of the animated polaroid instead of the plain one. The
        // last-score slide ignores hideTime.
        if ((int)Session.info[Session.SCORE_LAST_RUN] != 0) {
            if (stateMachine.GetPreviousState() == null && UnityEngine.Random.value <= 0.15f) {
                polaroidController.Animate(menuIntroDelay + hideTime + introTime * 0.65f);
            } else {
                polaroidController.Show(menuIntroDelay + hideTime + introTime * 1.1f);
            }
            menu_lastScoreContainer.DOAnchorPos(inPositions[menu_lastScoreContainer], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + introTime * 0.3f);
        }
        menu_bestScoreContainer.DOAnchorPos(inPositions[menu_bestScoreContainer], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + introTime * 0.5f);
        menu_settingsButton.DOAnchorPos(inPositions[menu_settingsButton], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay + introTime * 0.7f);

        coinsContainer.DOAnchorPos(inPositions[coinsContainer], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(menuIntroDelay);

        // Re-initialised on every visit to the main menu, so a character chosen in the selector is
        // applied.
        characterController.Initialize();
    }

    IEnumerator ShowTwitterTutorialHand() {
        // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the hint waits.
        yield return new WaitForSeconds(1f);
        if (!Player.TwitterTutorialDone) {
            // The hint shows only once the player's run count reaches the stored threshold.
            // HideTwitterTutorial raises that threshold.
            if (Player.RunsCount >= Player.RunsCountTwitterTutorial) {
                showTwitterTutorial = true;
                Tutorial.StartTap(Camera.main.WorldToViewportPoint(menu_main_twitterButton.transform.position));
            }
        }
    }

    void HideMainMenu() {
        // Pending entry tweens are killed first, so an entry that has not finished cannot land
        // after the exit starts.
        menu_main_callToAction1.DOKill();
        menu_main_callToAction2.DOKill();
        menu_main_playButton.DOKill();
        menu_main_twitterButton.DOKill();
        menu_main_achievementsButton.DOKill();
        menu_main_leaderboardButton.DOKill();
        menu_main_shareButton.DOKill();
        menu_main_character_button.DOKill();

        // Each exit tween queues its element's deactivation on completion. coinsContainer below
        // gets no callback and stays active.
        menu_main_callToAction1.DOAnchorPos(outPositions[menu_main_callToAction1], outroTime * 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_callToAction1.gameObject));
        });
        menu_main_callToAction2.DOAnchorPos(outPositions[menu_main_callToAction2], outroTime * 0.3f).SetEase(Ease.InBack).SetDelay(outroTime * 0.15f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_callToAction2.gameObject));
        });
        menu_main_playButton.DOAnchorPos(outPositions[menu_main_playButton], outroTime * 0.3f).SetEase(Ease.InBack).SetDelay(outroTime * 0.3f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_playButton.gameObject));
        });
        menu_main_twitterButton.DOAnchorPos(outPositions[menu_main_twitterButton], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.05f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_twitterButton.gameObject));
        });
        menu_main_achievementsButton.DOAnchorPos(outPositions[menu_main_achievementsButton], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.25f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_achievementsButton.gameObject));
        });
        menu_main_leaderboardButton.DOAnchorPos(outPositions[menu_main_leaderboardButton], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.45f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_leaderboardButton.gameObject));
        });
        menu_main_shareButton.DOAnchorPos(outPositions[menu_main_shareButton], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.65f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_shareButton.gameObject));
        });
        // This is the last exit: outroTime * 0.85 + outroTime * 0.25 = outroTime * 1.1, which
        // matches the hideTime set at the end of this method.
        menu_main_character_button.DOAnchorPos(outPositions[menu_main_character_button], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.85f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_main_character_button.gameObject));
        });
        menu_lastScoreContainer.DOAnchorPos(outPositions[menu_lastScoreContainer], outroTime * 0.15f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_lastScoreContainer.gameObject));
        });
        menu_bestScoreContainer.DOAnchorPos(outPositions[menu_bestScoreContainer], outroTime * 0.15f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.1f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_bestScoreContainer.gameObject));
        });
        menu_settingsButton.DOAnchorPos(outPositions[menu_settingsButton], outroTime * 0.15f).SetEase(Ease.OutCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settingsButton.gameObject));
        });

        // Same target as the coins container's out position, but it is tweened without a DOKill
        // and never deactivated.
        coinsContainer.DOAnchorPos(new Vector2(-60f, coinsContainer.anchoredPosition.y), outroTime * 0.2f);

        // The polaroid is hidden only under the same condition that showed it.
        if ((int)Session.info[Session.SCORE_LAST_RUN] != 0) {
            polaroidController.Hide(0);
        }

        hideTime = outroTime * 1.1f;
    }

    void ShowSettingsMenu() {
        menu_settings_title.gameObject.SetActive(true);
        menu_settings_button01.gameObject.SetActive(true);
        menu_settings_button02.gameObject.SetActive(true);
        menu_settings_button03.gameObject.SetActive(true);
        menu_settings_button04.gameObject.SetActive(true);
        menu_settings_languagesSection.gameObject.SetActive(true);

        // The shadow fades in at once, while the panels wait for hideTime. The same alpha is used
        // for every shadow image in this class.
        menu_settings_shadowImage.DOFade(0.68627450980392155f, introTime * 0.2f);
        menu_settings_title.DOAnchorPos(inPositions[menu_settings_title], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.5f);
        menu_settings_button01.DOAnchorPos(inPositions[menu_settings_button01], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(hideTime);
        menu_settings_button02.DOAnchorPos(inPositions[menu_settings_button02], introTime * 0.3f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.15f);
        menu_settings_button03.DOAnchorPos(inPositions[menu_settings_button03], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.25f);
        menu_settings_button04.DOAnchorPos(inPositions[menu_settings_button04], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.35f);
        menu_settings_languagesSection.DOAnchorPos(inPositions[menu_settings_languagesSection], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime);
    }

    void HideSettingsMenu() {
        menu_settings_title.DOKill();
        menu_settings_button01.DOKill();
        menu_settings_button02.DOKill();
        menu_settings_button03.DOKill();
        menu_settings_button04.DOKill();
        menu_settings_languagesSection.DOKill();

        menu_settings_shadowImage.DOFade(0, outroTime * 0.2f);
        // The latest exit here ends at outroTime * 0.8 (button04: 0.55 + 0.25), so the hideTime of
        // outroTime * 1.1 leaves a short gap before the next Show.
        menu_settings_title.DOAnchorPos(outPositions[menu_settings_title], outroTime * 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_title.gameObject));
        });
        menu_settings_button01.DOAnchorPos(outPositions[menu_settings_button01], outroTime * 0.3f).SetEase(Ease.InBack).SetDelay(outroTime * 0.25f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_button01.gameObject));
        });
        menu_settings_button02.DOAnchorPos(outPositions[menu_settings_button02], outroTime * 0.3f).SetEase(Ease.InBack).SetDelay(outroTime * 0.35f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_button02.gameObject));
        });
        menu_settings_button03.DOAnchorPos(outPositions[menu_settings_button03], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.45f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_button03.gameObject));
        });
        menu_settings_button04.DOAnchorPos(outPositions[menu_settings_button04], outroTime * 0.25f).SetEase(Ease.InCubic).SetDelay(outroTime * 0.55f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_button04.gameObject));
        });
        menu_settings_languagesSection.DOAnchorPos(outPositions[menu_settings_languagesSection], outroTime * 0.25f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_settings_languagesSection.gameObject));
        });

        hideTime = outroTime * 1.1f;
    }

    public void ShowCredits() {
        // The object must be active before the fade starts. Making it interactable and
        // raycast-blocking lets the credits catch taps while visible.
        menu_creditsCanvasGroup.gameObject.SetActive(true);
        menu_creditsCanvasGroup.interactable = true;
        menu_creditsCanvasGroup.blocksRaycasts = true;
        menu_creditsCanvasGroup.DOFade(1f, 0.2f);
    }

    public void HideCredits() {
        // Input is released before the fade, so taps go through during the fade-out.
        menu_creditsCanvasGroup.interactable = false;
        menu_creditsCanvasGroup.blocksRaycasts = false;
        menu_creditsCanvasGroup.DOFade(0f, 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_creditsCanvasGroup.gameObject));
        });
    }

    public void ShowTwitterTutorial() {
        // The overlay group stays active and is shown and hidden only by alpha and input flags.
        menu_twitterTutorialCanvasGroup.interactable = true;
        menu_twitterTutorialCanvasGroup.blocksRaycasts = true;
        menu_twitterTutorialCanvasGroup.DOFade(1f, 0.2f);
        // Clears the flag so the overlay is not forced again until the hand hint shows once more.
        showTwitterTutorial = false;
    }

    public void HideTwitterTutorial() {
        menu_twitterTutorialCanvasGroup.interactable = false;
        menu_twitterTutorialCanvasGroup.blocksRaycasts = false;
        menu_twitterTutorialCanvasGroup.DOFade(0f, 0.2f);
        showTwitterTutorial = false;

        Player.SetInitialTwitterTutorial(-1);
        // Raises the run threshold for the next hint to 2.5 times the current one, rounded up.
        // Example: 4 becomes 4 + ceil(6) = 10, and 3 becomes 3 + ceil(4.5) = 8.
        Player.SetRunsTwitterTutorial(Player.RunsCountTwitterTutorial + Mathf.CeilToInt(Player.RunsCountTwitterTutorial * 1.5f));
    }

    void ShowCharacterSelector() {
        menu_characters_name.gameObject.SetActive(true);
        menu_characters_kind.gameObject.SetActive(true);
        menu_characters_priceContainer.gameObject.SetActive(true);
        menu_characters_statsContainer.gameObject.SetActive(true);
        menu_characters_carousel_backwardArrow.gameObject.SetActive(true);
        menu_characters_carousel_content.gameObject.SetActive(true);
        menu_characters_carousel_forwardArrow.gameObject.SetActive(true);

        // The carousel is reset to its current item before the pieces slide in.
        menu_characters_carousel_content.parent.GetComponent<Carousel>().SetCurrent();

        menu_characters_name.DOAnchorPos(inPositions[menu_characters_name], introTime * 0.25f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.15f);
        menu_characters_kind.DOAnchorPos(inPositions[menu_characters_kind], introTime * 0.25f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.35f);
        menu_characters_priceContainer.DOAnchorPos(inPositions[menu_characters_priceContainer], introTime * 0.25f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.55f);
        menu_characters_statsContainer.DOAnchorPos(inPositions[menu_characters_statsContainer], introTime * 0.25f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.75f);
        menu_characters_carousel_backwardArrow.DOAnchorPos(inPositions[menu_characters_carousel_backwardArrow], introTime * 0.2f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.2f);
        // Only y is tweened, so the carousel's own horizontal scrolling position is kept.
        menu_characters_carousel_content.DOAnchorPosY(inPositions[menu_characters_carousel_content].y, introTime * 0.3f).SetEase(Ease.OutCubic).SetDelay(hideTime);
        menu_characters_carousel_forwardArrow.DOAnchorPos(inPositions[menu_characters_carousel_forwardArrow], introTime * 0.2f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.25f);
    }

    void HideCharacterSelector() {
        // Set again on exit, so the carousel settles on its current item while leaving.
        menu_characters_carousel_content.parent.GetComponent<Carousel>().SetCurrent();

        menu_characters_name.DOKill();
        menu_characters_kind.DOKill();
        menu_characters_priceContainer.DOKill();
        menu_characters_statsContainer.DOKill();
        menu_characters_carousel_backwardArrow.DOKill();
        menu_characters_carousel_content.DOKill();
        menu_characters_carousel_forwardArrow.DOKill();

        menu_characters_name.DOAnchorPos(outPositions[menu_characters_name], outroTime * 0.25f).SetEase(Ease.OutBack).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_name.gameObject));
        });
        menu_characters_kind.DOAnchorPos(outPositions[menu_characters_kind], outroTime * 0.25f).SetEase(Ease.OutBack).SetDelay(outroTime * 0.1f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_kind.gameObject));
        });
        menu_characters_priceContainer.DOAnchorPos(outPositions[menu_characters_priceContainer], outroTime * 0.25f).SetEase(Ease.OutBack).SetDelay(outroTime * 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_priceContainer.gameObject));
        });
        menu_characters_statsContainer.DOAnchorPos(outPositions[menu_characters_statsContainer], outroTime * 0.25f).SetEase(Ease.OutBack).SetDelay(outroTime * 0.3f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_statsContainer.gameObject));
        });
        menu_characters_carousel_backwardArrow.DOAnchorPos(outPositions[menu_characters_carousel_backwardArrow], outroTime * 0.2f).SetEase(Ease.OutCubic).SetDelay(outroTime * 0.25f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_carousel_backwardArrow.gameObject));
        });
        menu_characters_carousel_content.DOAnchorPosY(outPositions[menu_characters_carousel_content].y, outroTime * 0.3f).SetEase(Ease.OutCubic).SetDelay(outroTime * 0.3f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_carousel_content.gameObject));
        });
        menu_characters_carousel_forwardArrow.DOAnchorPos(outPositions[menu_characters_carousel_forwardArrow], outroTime * 0.2f).SetEase(Ease.OutCubic).SetDelay(outroTime * 0.35f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_characters_carousel_forwardArrow.gameObject));
        });

        // Matches the latest exit here: carousel content ends at outroTime * (0.3 + 0.3) = 0.6.
        hideTime = outroTime * 0.6f;
    }

    void ShowCoinBox(int reward) {
        menu_boxes_shadowImage.gameObject.SetActive(true);
        menu_coin_box.gameObject.SetActive(true);

        menu_boxes_shadowImage.DOFade(0.68627450980392155f, introTime * 0.2f);
        // The box pops up by scaling from 0 at its in position rather than sliding. Its growth
        // uses outroTime and waits hideTime.
        menu_coin_box.anchoredPosition = inPositions[menu_coin_box];
        menu_coin_box.localScale = Vector3.zero;
        menu_coin_box.DOScale(1f, outroTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime);

        // The reward comes from whichever backend success handler called this.
        coinBoxController.Set(reward);

        // The tap hint is placed on the box by converting its world position to viewport
        // coordinates.
        if (!Player.CoinBoxTutorialDone) {
            Tutorial.StartTap(Camera.main.WorldToViewportPoint(menu_coin_box.transform.position));
        }
    }

    void OpenCoinBox() {
        coinBoxController.Open();
        // The counter is refreshed right after the open, so the coins just granted show.
        coinsCounter.UpdateCounter();
    }

    void HideCoinBox() {
        menu_boxes_shadowImage.DOFade(0f, outroTime * 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_boxes_shadowImage.gameObject));
        });
        // The box leaves by sliding to its out position; ShowCoinBox puts it back in place and
        // resets its scale on the next show.
        menu_coin_box.DOAnchorPos(outPositions[menu_coin_box], outroTime * 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_coin_box.gameObject));
        });

        hideTime = outroTime * 0.3f;
    }

    void ShowMysteryBox(string characterHandler) {
        menu_boxes_shadowImage.gameObject.SetActive(true);
        menu_mystery_box.gameObject.SetActive(true);

        menu_boxes_shadowImage.DOFade(0.68627450980392155f, introTime * 0.2f);
        menu_mystery_box.anchoredPosition = inPositions[menu_mystery_box];
        menu_mystery_box.localScale = Vector3.zero;
        // Unlike the coin box, the pop-up delay here is fixed (outroTime * 0.3 + 0.3 s) and does
        // not use hideTime.
        menu_mystery_box.DOScale(1f, outroTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(outroTime * 0.3f + 0.3f);

        // The backend returns a character handler string rather than a coin amount.
        mysteryBoxController.Set(characterHandler);

        if (!Player.MysteryBoxTutorialDone) {
            Tutorial.StartTap(Camera.main.WorldToViewportPoint(menu_mystery_box.transform.position));
        }
    }

    void OpenMysteryBox() {
        mysteryBoxController.Open();
        coinsCounter.UpdateCounter();
    }

    void HideMysteryBox() {
        menu_boxes_shadowImage.DOFade(0f, outroTime * 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_boxes_shadowImage.gameObject));
        });
        menu_mystery_box.DOAnchorPos(outPositions[menu_mystery_box], outroTime * 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_mystery_box.gameObject));
        });

        hideTime = outroTime * 0.3f;
    }

    void ShowGameplay() {
        gameplay_scoreContainer.gameObject.SetActive(true);
        gameplay_pause.gameObject.SetActive(true);

        // The pause button has its own Show animation; only the score container is tweened here.
        gameplay_scoreContainer.DOAnchorPos(inPositions[gameplay_scoreContainer], introTime * 0.25f).SetEase(Ease.OutCubic).SetDelay(hideTime);
        gameplay_pause.Show();
    }

    public void ShowCriticalVignette() {
        // Activated before the fade, because the image is switched off whenever
        // HideCriticalVignette finishes.
        gameplay_criticalVignetteImage.gameObject.SetActive(true);
        gameplay_criticalVignetteImage.DOFade(1, 0.15f);
    }

    public void HideCriticalVignette() {
        gameplay_criticalVignetteImage.DOFade(0, 0.15f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(gameplay_criticalVignetteImage.gameObject));
        });
    }

    /// <summary>
    /// Timeline for a delay d: the flash fades in over d to d + 0.1, fades out from d + 0.1 to d +
    /// 0.3, and the shutter plays at d + 0.25. DeadState uses d = 0.15, so the shutter fires at 0.4
    /// s.
    /// </summary>
    public void ShowCameraFlash(float delay) {
        gameplay_flash.gameObject.SetActive(true);
        gameplay_flash.DOFade(1, 0.1f).SetDelay(delay);
        gameplay_flash.DOFade(0, 0.2f).SetDelay(delay + 0.1f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(gameplay_flash.gameObject));
        });
        coroutinesQueue.Run(PlayShutterSound(delay + 0.25f));
    }

    IEnumerator PlayShutterSound(float delay) {
        // Scaled-time wait, so a zero timeScale holds the sound back.
        yield return new WaitForSeconds(delay);

        SoundEmitter.PlayOneShot(shutterClip, shutterClipOutput, volume: 1f, priority: 128);
    }

    void HideGameplay() {
        gameplay_scoreContainer.DOAnchorPos(outPositions[gameplay_scoreContainer], outroTime * 0.25f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(gameplay_scoreContainer.gameObject));
        });
        // Deactivation is queued at once, but DeactivateGameObject keeps the object on while its
        // transform is still tweening after 0.05 s.
        gameplay_pause.Hide();
        coroutinesQueue.Run(DeactivateGameObject(gameplay_pause.gameObject));
    }

    void ShowAdrenalineShotAdOffer() {
        gameplay_adrenalineShotAdOffer.gameObject.SetActive(true);
        // The offer is placed directly at its in position with no slide; its own controller
        // handles how it appears.
        gameplay_adrenalineShotAdOffer.GetComponent<AdrenalineController>().Show();
        gameplay_adrenalineShotAdOffer.anchoredPosition = inPositions[gameplay_adrenalineShotAdOffer];
    }

    void HideAdrenalineShotAdOffer() {
        gameplay_adrenalineShotAdOffer.GetComponent<AdrenalineController>().Stop();
        // It snaps back off-screen when the offer state exits, whatever the player chose.
        gameplay_adrenalineShotAdOffer.anchoredPosition = outPositions[gameplay_adrenalineShotAdOffer];
        coroutinesQueue.Run(DeactivateGameObject(gameplay_adrenalineShotAdOffer.gameObject));
    }

    void ShowChestAdOffer() {
        gameplay_chestAdOffer.gameObject.SetActive(true);
        gameplay_chestAdOffer.GetComponent<ChestAdOfferController>().Show();
        gameplay_chestAdOffer.anchoredPosition = inPositions[gameplay_chestAdOffer];
    }

    void HideChestAdOffer() {
        gameplay_chestAdOffer.GetComponent<ChestAdOfferController>().Hide();
        gameplay_chestAdOffer.anchoredPosition = outPositions[gameplay_chestAdOffer];
        // This one is deactivated through StartCoroutine directly, not through coroutinesQueue.
        StartCoroutine(DeactivateGameObject(gameplay_chestAdOffer.gameObject));
    }

    void ShowChest(int reward) {
        gameplay_chest_shadowImage.gameObject.SetActive(true);
        gameplay_chest.gameObject.SetActive(true);

        gameplay_chest_shadowImage.DOFade(0.68627450980392155f, introTime * 0.2f);
        // The chest is placed without a tween; its shadow fades in alongside it.
        gameplay_chest.anchoredPosition = inPositions[gameplay_chest];

        chestController.Set(reward);

        if (!Player.ChestTutorialDone) {
            // The chest hint uses a fixed viewport point rather than the chest's own position.
            Tutorial.StartTap(0.8f, 0.5f);
        }
    }

    void OpenChest() {
        chestController.Open();
        coinsCounter.UpdateCounter();
    }

    public void ShowDailyMissionCompleteAnoucement() {
        gameplay_dailyMissionAnoucement.gameObject.SetActive(true);
        // The values come from the menu popup's DailyMissionUIController, even though the banner
        // belongs to gameplay.
        menu_dailyMissionPopUp.GetComponent<DailyMissionUIController>().SetDailyMissionValues(introTime * 0.5f);
        gameplay_dailyMissionAnoucement.DOAnchorPos(inPositions[gameplay_dailyMissionAnoucement], introTime * 0.5f).SetEase(Ease.OutCubic);
        // Invoke looks the method up by name and runs on scaled time. With introTime 1, the banner
        // hides 0.5 + 2 = 2.5 s after it starts.
        Invoke("HideDailyMissionCompleteAnoucement", introTime * 0.5f + 2);
    }

    public void HideDailyMissionCompleteAnoucement() {
        gameplay_dailyMissionAnoucement.DOAnchorPos(outPositions[gameplay_dailyMissionAnoucement], outroTime * 0.2f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(gameplay_dailyMissionAnoucement.gameObject));
        });
    }

    public void ShowDailyMissionDescriptionAnoucement() {
        // Nothing is announced when the mission is already done.
        if (Player.CurrentDailyMission.Completed) {
            return;
        }
        menu_dailyMissionPopUp.GetComponent<DailyMissionUIController>().SetDailyMissionValues(introTime * 0.5f);
        gameplay_dailyMissionDescriptionAnoucement.DOAnchorPos(inPositions[gameplay_dailyMissionDescriptionAnoucement], introTime * 0.5f).SetEase(Ease.OutCubic);
        // The string must match the method name exactly, including its lower-case "d"; renaming
        // the method breaks this call without a compile error.
        Invoke("HideDailyMissiondescriptionAnoucement", 6);
    }

    public void HideDailyMissiondescriptionAnoucement() {
        gameplay_dailyMissionDescriptionAnoucement.DOAnchorPos(outPositions[gameplay_dailyMissionDescriptionAnoucement], outroTime * 0.2f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(gameplay_dailyMissionDescriptionAnoucement.gameObject));
        });
    }

    public void ShowDailyMissionPopUp() {
        // Killing first stops a pending hide from deactivating the popup after its completion
        // callback.
        menu_dailyMissionPopUp_shadowImage.DOKill();
        menu_dailyMissionPopUp.DOKill();

        menu_dailyMissionPopUp_shadowImage.gameObject.SetActive(true);
        menu_dailyMissionPopUp.gameObject.SetActive(true);

        menu_dailyMissionPopUp_shadowImage.DOFade(0.68627450980392155f, introTime * 0.2f);
        menu_dailyMissionPopUp.DOAnchorPos(inPositions[menu_dailyMissionPopUp], introTime * 0.4f).SetEase(Ease.OutBack).SetDelay(hideTime + introTime * 0.15f);
    }

    public void HideDailyMissionPopUp() {
        // The shadow's fade-out uses introTime while the panel uses outroTime.
        menu_dailyMissionPopUp_shadowImage.DOFade(0, introTime * 0.2f).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_dailyMissionPopUp_shadowImage.gameObject));
        });
        menu_dailyMissionPopUp.DOAnchorPos(outPositions[menu_dailyMissionPopUp], outroTime * 0.5f).SetEase(Ease.InCubic).OnComplete(() => {
            coroutinesQueue.Run(DeactivateGameObject(menu_dailyMissionPopUp.gameObject));
        });
    }

    public void ShowDailyMissionClock() {
        // There is no clock when there is no mission, or when the mission is already claimed or
        // completed.
        if (Player.CurrentDailyMission.Type == DailyMissionManager.NONE || Player.CurrentDailyMission.Claimed || Player.CurrentDailyMission.Completed) {
            return;
        }

        // With no hours, minutes and seconds left there is nothing to count down, so the clock
        // stays hidden.
        if ((int)Session.info[Session.MISSION_HR] <= 0 && (int)Session.info[Session.MISSION_MIN] <= 0 && (int)Session.info[Session.MISSION_SEC] <= 0) {
            return;
        }

        menu_dailyMissionClock.gameObject.SetActive(true);

        // The alpha is restored because HideDailyMissionClock leaves it at 0.
        menu_dailyMissionClock.GetComponent<CanvasGroup>().alpha = 1f;
        menu_dailyMissionClock.DOAnchorPos(inPositions[menu_dailyMissionClock], introTime * 0.6f).SetEase(Ease.OutCubic).SetDelay(hideTime + introTime * 0.15f);
    }

    public void HideDailyMissionClock() {
        // MainMenuState.Update calls this on every frame in which RefreshDailyMissionTime returns
        // false, and each call kills and restarts the slide.
        menu_dailyMissionClock.DOKill();
        menu_dailyMissionClock.DOAnchorPos(outPositions[menu_dailyMissionClock], outroTime*0.25f).SetEase(Ease.InCubic).OnComplete(() => {
            menu_dailyMissionClock.GetComponent<CanvasGroup>().alpha = 0f;
            StartCoroutine(DeactivateGameObject(menu_dailyMissionClock.gameObject));
        });
    }

    void DeactivateMenu() {
        StartCoroutine(DeactivateGameObject(menu));
    }

    /// <summary>
    /// This waits 0.05 s of scaled time before deactivating, so while time scale is 0 the object
    /// stays active. An object that a Show tweens again inside that window stays active.
    /// </summary>
    IEnumerator DeactivateGameObject(GameObject go) {
        yield return new WaitForSeconds(0.05f);
        // An object tweened in again meanwhile stays on.
        if (!DOTween.IsTweening(go.transform)) {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Each nested state overrides only the hooks it needs. States that call back into the
    /// controller from backend events keep their own reference, because those events carry no
    /// controller.
    /// </summary>
    abstract class PlaySceneState : StateAdapter<PlaySceneController> { }

    class MainMenuState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            // Per-visit reset: session flags, the offer flags and the instantiated chunk names are
            // cleared, so the next run starts from a clean state.
            Backend.DisablePurchaseRestoration();
            Session.isRunning = false;
            Session.isChestCollected = false;
            controller.adrenalineShotOffered = false;
            controller.chestOffered = false;
            controller.interstitialAdSeen = false;
            Session.instantiatedChunksNames.Clear();

            controller.RefreshCTAValues();

            // Sub-menus show the back button but leave it up when they exit, so hiding it falls to
            // this Enter.
            controller.HideBackButton();
            controller.ShowMainMenu();

            if (Backend.IsConnected) {
                controller.ShowDailyMissionClock();
            }
        }

        public override void Update(PlaySceneController entity) {
            base.Update(entity);

            // The clock is removed once the mission time refresh reports false.
            if (!entity.RefreshDailyMissionTime()) {
                entity.HideDailyMissionClock();
            }
        }

        public override void Exit(PlaySceneController controller) {
            // The guard skips hiding when the new state is MAIN_MENU again, which Intro's retry
            // button and GoToShareDeath request. The code relies on IsInState already reporting
            // the destination while Exit runs.
            if (!controller.stateMachine.IsInState(MAIN_MENU)) {
                controller.HideMainMenu();
                controller.HideDailyMissionClock();
            }

            if (controller.stateMachine.IsInState(RUNNING)) {
                // Only a start of play also removes the logo and vignette, switches off the menu
                // root and sets the player's gameplay status.
                controller.HideMenu();
                controller.DeactivateMenu();
                controller.GetComponent<PlayerGameplayStatus>().Set();
            }

            // This clears whichever tap hint was showing, such as the Twitter hand.
            Tutorial.Stop();
        }
    }

    class SettingsMenuState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            // The back button stays up after this state exits; MainMenuState.Enter hides it.
            controller.ShowSettingsMenu();
            controller.ShowBackButton();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideSettingsMenu();
        }
    }

    class DailyMissionState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            // Cleared first, so a later Intro no longer routes here just because the mission is
            // new.
            Player.CurrentDailyMission.IsNew = false;

            if (Player.CurrentDailyMission.Claimed) {
                // A claimed mission goes straight back. GoToMainMenu changes state from inside
                // this Enter, so the return skips the rest.
                controller.GoToMainMenu();
                return;
            }

            // Right after load, the popup gets its own close button. From another state it uses
            // the back button instead, except when a completed mission waits to be claimed.
            if (controller.stateMachine.GetPreviousState() == null) {
                controller.menu_dailyMissionPopUpCloseButton.SetActive(true);
            } else {
                controller.menu_dailyMissionPopUpCloseButton.SetActive(false);

                if (Player.CurrentDailyMission.Completed && !Player.CurrentDailyMission.Claimed) {
                    controller.HideBackButton();
                } else {
                    controller.ShowBackButton();
                }
            }

            controller.RefreshDailyMissionValues();
            // When the time has run out and the mission is not completed, there is nothing to
            // show, so the popup closes.
            if (!controller.RefreshDailyMissionTime() && !Player.CurrentDailyMission.Completed) {
                controller.GoToMainMenu();
                return;
            }

            controller.ShowDailyMissionPopUp();
            controller.HideDailyMissionClock();
        }

        public override void Update(PlaySceneController entity) {
            base.Update(entity);

            // The same time check is repeated every frame while the popup is open.
            if (!entity.RefreshDailyMissionTime() && !Player.CurrentDailyMission.Completed) {
                entity.GoToMainMenu();
            }
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideDailyMissionPopUp();
        }
    }

    class CharacterSelectorState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            controller.ShowCharacterSelector();
            controller.ShowBackButton();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideCharacterSelector();
        }
    }

    class TwitterFeedState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            controller.ShowTwitterFeed();
            controller.ShowBackButton();
            // The overlay opens when the hand hint has been shown, or for players still under the
            // initial run threshold, until the tutorial is marked done.
            if (!Player.TwitterTutorialDone) {
                if (controller.showTwitterTutorial || Player.RunsCount < Player.InitialRunsCountTwitterTutorial) {
                    controller.ShowTwitterTutorial();
                }
            }
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideTwitterFeed();
            Tutorial.Stop();
        }
    }

    class HallOfFameState : PlaySceneState { }
    class LeaderboardState : PlaySceneState { }

    class RewardedAdState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            AnalyticsBackend.RewardedVideoWatched();
            this.controller = controller;
            // Time freezes while the video plays. Both handlers restore it, and Exit removes the
            // listeners.
            Time.timeScale = 0f;
            Backend.closedRewardedVideoListeners += AdSeen;
            Backend.failedRewardedVideoListeners += AdFailed;
            Backend.ShowRewardedVideoAd();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.closedRewardedVideoListeners -= AdSeen;
            Backend.failedRewardedVideoListeners -= AdFailed;
        }

        void AdSeen() {
            Time.timeScale = 1f;
            // A watched video leads to the backend request for its reward.
            controller.stateMachine.State = REWARDED_AD_COIN_BOX;
        }

        void AdFailed() {
            Time.timeScale = 1f;
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                                // Failure returns to the main menu only once the dialog is closed.
                                controller.GoToMainMenu();
                              });
        }
    }

    class RewardedAdCoinBoxState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;
            // Listeners are attached before the request so a quick reply is not missed.
            Backend.successfulAdRewardRequestListeners += Success;
            Backend.failedAdRewardRequestListeners += Failed;
            Backend.RequestAdReward();
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulAdRewardRequestListeners -= Success;
            Backend.failedAdRewardRequestListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(int reward) {
            // Showing the box does not change state. GoToCoinBoxOpen, accepted from this state,
            // opens it.
            controller.ShowCoinBox(reward);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                                controller.GoToMainMenu();
                              });
            Dialogs.HideGears();
        }
    }

    class CoinBoxState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;
            // The coin box is claimed from the backend, with a spinner shown while waiting for
            // either result handler.
            Backend.ClaimCoinBox();
            Backend.successfulCoinBoxListeners += Success;
            Backend.failedCoinBoxListeners += Failed;
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulCoinBoxListeners -= Success;
            Backend.failedCoinBoxListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(int reward) {
            controller.ShowCoinBox(reward);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            // On failure the state is left at once, before the error dialog, unlike the
            // rewarded-ad and share flows, which wait for the dialog to close.
            controller.stateMachine.State = MAIN_MENU;
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                              });
            Dialogs.HideGears();
        }
    }

    class CoinBoxOpenState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            AnalyticsBackend.CoinBoxClaimed();
            controller.OpenCoinBox();
            // The back button becomes the way out; the box hides on Exit.
            controller.ShowBackButton();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideCoinBox();
        }
    }

    class CoinBoxDailyMissionRewardState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;

            Backend.ClaimDailyMissionReward();
            Backend.successfulDailyMissionListeners += Success;
            Backend.failedDailyMissionListeners += Failed;
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulDailyMissionListeners -= Success;
            Backend.failedDailyMissionListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(int reward) {
            // The mission is marked claimed only for a positive reward. With 0 it stays unclaimed,
            // so GoToMainMenu sends the player back to DAILY_MISSION.
            if (reward > 0) {
                Player.CurrentDailyMission.Claimed = true;
            }
            controller.ShowCoinBox(reward);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            controller.stateMachine.State = MAIN_MENU;
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                              });
            Dialogs.HideGears();
        }
    }

    class MysteryBoxState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;
            // Mirrors CoinBoxState, except that the success result is a character handler for
            // ShowMysteryBox.
            Backend.ClaimMysteryBox();
            Backend.successfulMysteryBoxListeners += Success;
            Backend.failedMysteryBoxListeners += Failed;
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulMysteryBoxListeners -= Success;
            Backend.failedMysteryBoxListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(string characterHandler) {
            controller.ShowMysteryBox(characterHandler);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            controller.stateMachine.State = MAIN_MENU;
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                              });
            Dialogs.HideGears();
        }
    }

    class MysteryBoxOpenState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            AnalyticsBackend.MysteryBoxClaimed();
            // Opening refreshes the coin counter as well as running the box's own open animation.
            controller.OpenMysteryBox();
            controller.ShowBackButton();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideMysteryBox();
        }
    }

    class RunningState : PlaySceneState {
        /// <summary>
        /// enterTime marks when the state began; the character starts running runTime seconds
        /// later.
        /// </summary>
        float enterTime;
        float runTime;

        public override void Enter(PlaySceneController controller) {
            // Clears any pause left from the previous run before gameplay is shown.
            controller.pause = false;
            AnalyticsBackend.NewRun();
            enterTime = Time.time;
            Session.isRunning = true;
            AudioSnapshots.SetSnapshot(1, 1f);
            controller.ShowGameplay();
            controller.DeactivateMenu();
            controller.HideCriticalVignette();
            // The killer fields are cleared for the new or revived run.
            Session.killerChunkName = string.Empty;
            Session.killerObstacle = string.Empty;

            // A revive after the adrenaline shot gets a 3-2-1 countdown; every other entry waits
            // 0.5 s and announces the daily mission.
            if (controller.stateMachine.GetPreviousState() == ADRENALINE_SHOT_AD) {
                Color initialColor = new Color(1f, 1f, 1f, 0f);
                Color finalColor = Color.white;

                float fadeOutTime = 0.2f;
                // The countdown length adds up to runTime. There is a 0.5 s delay, then three
                // digits, each shown over fadeInTime (0.4/3 ≈ 0.133 s) and faded over fadeOutTime
                // (0.2 s). That gives 0.5 + 3 × (0.133 + 0.2) = 1.5 s, the runTime set below. If
                // one of these changes, the run starts before or after the last digit fades.
                float fadeInTime = 0.4f / 3f;

                controller.gameplay_countdown.gameObject.SetActive(true);
                controller.gameplay_countdown.anchoredPosition = controller.inPositions[controller.gameplay_countdown];
                controller.gameplay_countdown.localScale = new Vector3(0.6f, 0.6f, 1f);
                controller.countdownText.text = I18N.UI.Get("3");
                controller.countdownText.color = initialColor;

                // Each digit shows in three steps: scale up with a fade-in, then its text is
                // swapped by a zero-length DOText, then it scales down and fades out. The final
                // zero-length move parks the countdown off-screen.
                Sequence s = DOTween.Sequence();
                s.SetDelay(0.5f);
                s.Append(controller.gameplay_countdown.DOScale(Vector3.one, fadeInTime).SetEase(Ease.OutCirc));
                s.Join(controller.countdownText.DOColor(finalColor, fadeInTime).SetEase(Ease.Linear));
                s.Join(controller.countdownText.DOText(I18N.UI.Get("3"), 0f));

                s.Append(controller.gameplay_countdown.DOScale(new Vector3(0.6f, 0.6f, 1f), fadeOutTime).SetEase(Ease.Flash));
                s.Join(controller.countdownText.DOColor(initialColor, fadeOutTime).SetEase(Ease.Flash));
                s.Append(controller.gameplay_countdown.DOScale(Vector3.one, fadeInTime).SetEase(Ease.OutCirc));
                s.Join(controller.countdownText.DOColor(finalColor, fadeInTime).SetEase(Ease.Linear));
                s.Join(controller.countdownText.DOText(I18N.UI.Get("2"), 0f));

                s.Append(controller.gameplay_countdown.DOScale(new Vector3(0.6f, 0.6f, 1f), fadeOutTime).SetEase(Ease.Flash));
                s.Join(controller.countdownText.DOColor(initialColor, fadeOutTime).SetEase(Ease.Flash));
                s.Append(controller.gameplay_countdown.DOScale(Vector3.one, fadeInTime).SetEase(Ease.OutCirc));
                s.Join(controller.countdownText.DOColor(finalColor, fadeInTime).SetEase(Ease.Linear));
                s.Join(controller.countdownText.DOText(I18N.UI.Get("1"), 0f));

                s.Append(controller.gameplay_countdown.DOScale(new Vector3(0.6f, 0.6f, 1f), fadeOutTime).SetEase(Ease.Flash));
                s.Join(controller.countdownText.DOColor(initialColor, fadeOutTime).SetEase(Ease.Flash));
                s.Append(controller.gameplay_countdown.DOAnchorPos(controller.outPositions[controller.gameplay_countdown], 0f));
                runTime = 1.5f;
            } else {
                runTime = 0.5f;
                controller.ShowDailyMissionDescriptionAnoucement();
            }

            // Terrain displays are brought back if they were up. DeadState hides them on death.
            if (controller.GetComponent<TerrainBuilder>().isDisplayShowing) {
                controller.GetComponent<TerrainBuilder>().ShowTweetDisplay();
            }

            if (controller.GetComponent<TerrainBuilder>().isIconShowing) {
                controller.GetComponent<TerrainBuilder>().ShowThreatIcon();
            }
        }

        public override void Update(PlaySceneController controller) {
            // Uses scaled Time.time. Once runTime has passed, StartRun is called on every Update
            // for the rest of the state.
            if (Time.time - enterTime >= runTime) {
                controller.characterController.StartRun();
            }
        }
    }

    class DeadState : PlaySceneState {
        /// <summary>
        /// changeDone makes Update pick the next state only once. enterTime is set only when
        /// arriving from RUNNING.
        /// </summary>
        float enterTime;
        bool changeDone;

        public override void Enter(PlaySceneController controller) {
            // Arriving from a live run starts the 3 s death sequence. Returning from an ad or
            // chest state decides at once, and the adrenaline offer is not considered.
            if (controller.stateMachine.GetPreviousState() == RUNNING) {
                enterTime = Time.time;
                changeDone = false;

                controller.ShowCameraFlash(0.15f);

                // The screenshot is taken 0.1 s after death; EndState saves it.
                controller.GetComponent<ReplayRecorder>().TakeScreenshot(0.1f);

                controller.GetComponent<TerrainBuilder>().HideTweetDisplay();
                controller.GetComponent<TerrainBuilder>().HideThreatIcon();
                // A death during the first-run tutorial leaves its hint up otherwise.
                Tutorial.Stop();
            } else if (!controller.chestOffered && Session.isChestCollected) {
                controller.GoToChestAdOffer();
            } else if (!controller.interstitialAdSeen && Backend.IsEndScreenInterstitialReady() && (System.DateTime.UtcNow - Player.LastVideoAdSeenTime).TotalHours >= 48) {
                controller.GoToInterstitialAd();
            } else {
                controller.GoToEnd();
            }
        }

        public override void Update(PlaySceneController controller) {
            // The death screen holds for 3 s of scaled time before any offer is made.
            if (Time.time - enterTime < 3f) {
                return;
            }

            if (changeDone) {
                return;
            }

            bool mustOfferAdrenalineShot = false;
            // The adrenaline shot is offered once per visit, and only when its video is ready, the
            // running tutorial is done and the run count is high enough.
            if (!controller.adrenalineShotOffered && Backend.IsAdrenalineShotVideoReady() && Player.RunningTutorialDone && Player.RunsCount >= Game.MinRunsNeededToOfferAdrenalineShot) {
                float score = controller.GetComponent<PlayerGameplayStatus>().ScaledDistance;
                // Example: with HighScore 1000 and AverageScore 300, a score of 850 always gets
                // the offer, 500 gets it with 33% chance, and 250 never does.
                if (score > Player.HighScore * 0.8f) {
                    mustOfferAdrenalineShot = true;
                } else if (score > Player.AverageScore) {
                    if (UnityEngine.Random.value <= 0.33f) {
                        mustOfferAdrenalineShot = true;
                    }
                }
            }

            if (mustOfferAdrenalineShot) {
                controller.GoToAdrenalineShotAdOffer();
            } else if (!controller.chestOffered && Session.isChestCollected) {
                controller.GoToChestAdOffer();
            } else if (!controller.interstitialAdSeen && Backend.IsEndScreenInterstitialReady() && (System.DateTime.UtcNow - Player.LastVideoAdSeenTime).TotalHours >= 48) {
                controller.GoToInterstitialAd();
            } else {
                controller.GoToEnd();
            }

            changeDone = true;
        }

        public override void Exit(PlaySceneController controller) {
            // Every exit from DEAD hides gameplay. A revive shows it again in RunningState.Enter.
            controller.HideGameplay();
        }
    }

    class AdrenalineShotAdOfferState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            // Set on Enter, so a revived run that dies again skips this offer.
            controller.adrenalineShotOffered = true;
            controller.ShowAdrenalineShotAdOffer();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideAdrenalineShotAdOffer();
        }
    }

    class AdrenalineShotAdState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            AnalyticsBackend.AdrenalineShotVideoWatched();
            this.controller = controller;

            Time.timeScale = 0f;

            Backend.closedAdrenalineShotVideoListeners += AdSeen;
            // Both close and failure run AdSeen, so a failed video still revives the player.
            Backend.failedAdrenalineShotVideoListeners += AdSeen;
            Backend.ShowAdrenalineShotVideoAd();
        }

        public override void Exit(PlaySceneController controller) {
            // Restoring time in Exit covers every way out of this state.
            Time.timeScale = 1f;

            Backend.closedAdrenalineShotVideoListeners -= AdSeen;
            Backend.failedAdrenalineShotVideoListeners -= AdSeen;
        }

        void AdSeen() {
            // The character is made immune and re-initialised with the session character before
            // the run resumes. RunningState then takes the countdown branch.
            controller.characterController.Immune();
            controller.characterController.Initialize(Session.Character);
            DailyMission.AdrenalineShot();
            controller.stateMachine.State = RUNNING;
        }
    }

    class ChestAdOfferState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            controller.chestOffered = true;
            controller.ShowChestAdOffer();
        }

        public override void Exit(PlaySceneController controller) {
            controller.HideChestAdOffer();
            // Clearing the chest flag together with chestOffered keeps DEAD from offering the
            // chest again.
            Session.isChestCollected = false;
        }
    }

    class ChestAdState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;

            Time.timeScale = 0f;

            Backend.closedChestVideoListeners += AdSeen;
            // As with the adrenaline shot, a failed video still goes on to the chest.
            Backend.failedChestVideoListeners += AdSeen;
            Backend.ShowChestVideoAd();
        }

        public override void Exit(PlaySceneController controller) {
            Time.timeScale = 1f;

            Backend.closedChestVideoListeners -= AdSeen;
            Backend.failedChestVideoListeners -= AdSeen;
        }

        void AdSeen() {
            controller.GoToChest();
        }
    }

    class ChestState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;
            // The chest is claimed from the backend; the reward goes to ShowChest.
            Backend.ClaimChest();
            Backend.successfulChestListeners += Success;
            Backend.failedChestListeners += Failed;
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulChestListeners -= Success;
            Backend.failedChestListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(int reward) {
            controller.ShowChest(reward);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                                // GoToMainMenu does not refuse CHEST, so closing the dialog leaves
                                // the chest flow.
                                controller.GoToMainMenu();
                              });
            Dialogs.HideGears();
        }
    }

    class ChestOpenState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            // After the chest opens, GoToDead accepts CHEST_OPEN and DEAD makes its next choice at
            // once.
            controller.OpenChest();
        }

        public override void Exit(PlaySceneController controller) {

        }
    }

    class EndState : PlaySceneState {
        public override void Enter(PlaySceneController controller) {
            // The teardown order ends with the scene reload, so everything before it runs on this
            // instance.
            Tutorial.Stop();

            controller.GetComponent<TerrainBuilder>().DeactivateTweet();

            controller.GetComponent<PlayerGameplayStatus>().PushGameResult();

            SweetMeat.DailyMission.SubmitProgress();
            SweetMeat.Leaderboard.SubmitScore(Player.HighScore);

            // Removing this handler keeps the mission event from reaching this instance after the
            // reload.
            SweetMeat.DailyMission.OnMissionAccomplished -= controller.ShowDailyMissionCompleteAnoucement;

            SoundEmitter.PlayOneShotRandom(controller.endClips, controller.endClipsOutput, volume: 1);
            Session.isRunning = false;
            // Session flags are cleared so the reloaded scene starts with a fresh run state.
            Session.isChestCollected = false;

            controller.GetComponent<ReplayRecorder>().SaveScreenShot();
            Scenes.Load("Play Scene");
        }
    }

    class ShareCoinBoxState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            this.controller = controller;
            // Same pattern as the rewarded ad coin box: attach listeners, request the reward, then
            // show the box on success.
            Backend.successfulShareRewardRequestListeners += Success;
            Backend.failedShareRewardRequestListeners += Failed;
            Backend.RequestShareReward();
            Dialogs.ShowGears();
        }

        public override void Exit(PlaySceneController controller) {
            Backend.successfulShareRewardRequestListeners -= Success;
            Backend.failedShareRewardRequestListeners -= Failed;

            Tutorial.Stop();
        }

        void Success(int reward) {
            controller.ShowCoinBox(reward);
            Dialogs.HideGears();
        }

        void Failed(string message) {
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER),
                              I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER),
                              () => {
                                Dialogs.CloseDialog();
                                controller.GoToMainMenu();
                              });
            Dialogs.HideGears();
        }
    }

    class InterstitialAdState : PlaySceneState {
        PlaySceneController controller;

        public override void Enter(PlaySceneController controller) {
            // Set first, so DEAD's immediate branch after the ad goes to END unless a chest is
            // pending.
            controller.interstitialAdSeen = true;
            this.controller = controller;

            Time.timeScale = 0f;

            // Only the dismissal is handled; it sends the player back to DEAD.
            Backend.dismissedEndScreenInterstitialListeners += AdSeen;
            Backend.ShowEndScreenInterstitial();
        }

        public override void Exit(PlaySceneController controller) {
            Time.timeScale = 1f;

            Backend.dismissedEndScreenInterstitialListeners -= AdSeen;
        }

        void AdSeen() {
            controller.GoToDead();
        }
    }
}
