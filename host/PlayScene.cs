/*
 * Registers a builder for "Play Scene" that assembles the scene from code. It makes a camera, a
 * character with its physics, ragdoll and controller components, and a canvas carrying the
 * gameplay status, terrain, replay, flying-chest and play controllers. Objects are reached through
 * their fields by name with Wiring.Get and Wiring.Set. On returns the object a field holds and
 * adds components to it, Add attaches a component with named values, and Click hooks a button
 * listener. Links set by hand come before the Wiring.Fill calls. Each On(controller, ...) call
 * follows Wiring.Fill(controller), so the objects it reads are already in place.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The content of "Play Scene": the camera, the character, and the scene manager object with the
/// terrain, the menus and the gameplay panels (children named after the fields that hold them).
/// Buttons are named after the panel they sit on, e.g. "menu_main_playButton".
/// </summary>
public static class PlayScene
{
    public static void Register()
    {
        // Only the builder is registered here; nothing below is created until a scene of this name
        // is loaded.
        SceneManager.RegisterScene("Play Scene", Build);
    }

    private static void Build()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraController), typeof(CameraSetter));
        // Unity's Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";

        GameObject character = new GameObject("Character", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(MeshRenderer), typeof(SkeletonAnimation), typeof(Ragdoll),
            typeof(CollisionsDetectorsController), typeof(CharacterParticlesController), typeof(CharacterSoundController), typeof(CharacterAchievementLink), typeof(CharacterDailyMissionLink), typeof(CharacterController));
        character.tag = "Character";
        character.layer = LayerMask.NameToLayer("Character");
        // Every chunk's floor tops out at y 0, so the runner starts 3 units above it.
        character.transform.position = new Vector3(0f, 3f, 0f);
        CharacterController characterController = character.GetComponent<CharacterController>();
        Ragdoll ragdoll = character.GetComponent<Ragdoll>();
        // Both names match Prefabs.Skeleton: "hip" is the first bone under root, and "ragdoll" is
        // a bounding-box attachment that every bb_ slot carries.
        ragdoll.startingBoneName = "hip";
        ragdoll.boundsToAddName = "ragdoll";
        ragdoll.ragdollLayer = character.layer;
        ragdoll.freeRagdollLayer = LayerMask.NameToLayer("FreeRagdoll");
        character.GetComponent<CollisionsDetectorsController>().detectorsLayer = LayerMask.NameToLayer("CollisionDetector");
        Wiring.Set(characterController, "secondaryCameraObejct", camera);
        Wiring.Set(ragdoll, "cameraSetter", camera.GetComponent<CameraSetter>());
        // The shadow is a separate root object whose ShadowController is given the character's
        // circle collider and a maxDistance of 5; the ragdoll gets a reference to it.
        Wiring.Set(ragdoll, "shadowController", Add<ShadowController>(new GameObject("Shadow", typeof(SpriteRenderer)), "followedCollider", character.GetComponent<CircleCollider2D>(), "maxDistance", 5f));

        GameObject scene = Wiring.Make("Play Scene Manager", null, typeof(Canvas));
        PlayerGameplayStatus status = scene.AddComponent<PlayerGameplayStatus>();
        TerrainBuilder terrain = scene.AddComponent<TerrainBuilder>();
        scene.AddComponent<ReplayRecorder>();
        scene.AddComponent<FlyingChestManager>();
        scene.tag = "SceneManager";
        ((RectTransform)scene.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        // Cross-links set by hand before the fills below: the status gets the character's
        // controller, the daily mission link gets the status, and the chest manager gets the
        // character object.
        Wiring.Set(status, "character", characterController);
        Wiring.Set(character.GetComponent<CharacterDailyMissionLink>(), "playerGameplayStatus", status);
        Wiring.Set(scene.GetComponent<FlyingChestManager>(), "characterGO", character);
        terrain.ragdoll = ragdoll;
        // These paths are registered by Prefabs.Register, so it must have run before this scene
        // builds.
        terrain.jumpTutorialChunk = Resources.Load<GameObject>("Chunks/jump-tutorial");
        terrain.longJumpTutorialChunk = Resources.Load<GameObject>("Chunks/long-jump-tutorial");
        // The fills come after the hand-set links above, so those fields are already in place when
        // each component is filled.
        foreach (Component component in character.GetComponents<Component>())
        {
            Wiring.Fill(component);
        }
        foreach (Component component in scene.GetComponents<Component>())
        {
            Wiring.Fill(component);
        }
        // Each terrain art field gets a MeshRenderer; sky and fog get SpriteRenderers instead.
        foreach (string art in new string[] { "background", "cloudsDown", "cloudsMid", "cloudsTop", "foreground", "groundParticles" })
        {
            On(terrain, art, typeof(MeshRenderer));
        }
        On(terrain, "sky", typeof(SpriteRenderer));
        On(terrain, "fog", typeof(SpriteRenderer));
        // Host.OnScreen reads this display's transform and its in and out positions from the
        // terrain to tell whether it has slid away.
        TweetFeed display = On(terrain, "tweetDisplayObj", typeof(TweetFeed)).GetComponent<TweetFeed>();
        On(display, "profileImageObj", typeof(Image));
        On(display, "userNameObj", typeof(Text));
        On(display, "textObj", typeof(Text));
        On(terrain, "threatIconObj", typeof(Image));

        // Set before the controller is filled: objects the code finds by name or by parent.
        PlaySceneController controller = scene.AddComponent<PlaySceneController>();
        controller.introTime = 1f;
        controller.outroTime = 1f;
        Wiring.Set(controller, "character", character);
        // The container is made under the scene object, which also holds the controller, so
        // GetComponentInChildren on the controller finds this CoinCounter.
        Wiring.Set(controller, "coinsContainer", Wiring.Make("Coins Container", scene.transform, typeof(CoinCounter)).transform);
        controller.GetComponentInChildren<CoinCounter>().tweenTimeInSeconds = 1.5f;
        GameObject carouselObject = Wiring.Make("menu_characters_carousel", scene.transform);
        // The content transform goes on the controller and later becomes the parent of the
        // carousel's lockedMark and preview.
        Transform content = Wiring.Make("menu_characters_carousel_content", carouselObject.transform).transform;
        Wiring.Set(controller, "menu_characters_carousel_content", content);
        CallToActionManager banners = Wiring.Make("callsToActionManager", scene.transform, typeof(CallToActionManager)).GetComponent<CallToActionManager>();
        Wiring.Set(controller, "callsToActionManager", banners);
        // For i = 1 the banner is menu_main_callToAction1. It is a Button that activates its own
        // CallToActionController and is listed with the manager. It is also stored on the
        // controller under a field of that same name.
        for (int i = 1; i <= 2; i++)
        {
            GameObject banner = Wiring.Make("menu_main_callToAction" + i, scene.transform, typeof(Button));
            CallToActionController bannerController = Add<CallToActionController>(banner, "backgroundButton", banner.GetComponent<Button>());
            On(bannerController, "textToEmoji", typeof(UITextToEmoji));
            Click(banner, bannerController.Activate);
            banners.controllers.Add(bannerController);
            Wiring.Set(controller, banner.name, banner.transform);
        }
        // Every On(controller, ...) below reads objects that the controller's fields hold after
        // this fill, so those calls must stay below it.
        Wiring.Fill(controller);

        // With no component types, On only returns the held object. Click adds a Button if none is
        // there and appends the listener. Host.Click can then press it by the object's name or its
        // parent's name.
        Click(On(controller, "menu_main_playButton"), controller.GoToGameplay);
        Click(On(controller, "menu_backButton"), controller.GoToMainMenu);
        Click(On(controller, "menu_settingsButton"), controller.GoToSettings);
        Click(On(controller, "menu_main_character_button"), controller.GoToCharacterSelector);
        Click(On(controller, "menu_main_twitterButton"), controller.GoToTwitterFeed);
        Click(On(controller, "menu_main_achievementsButton"), controller.GoToHallOfFame);
        Click(On(controller, "menu_main_leaderboardButton"), controller.GoToLeaderboard);
        Click(On(controller, "menu_main_shareButton"), controller.GoToShareDeath);
        Click(On(controller, "gameplay_pause"), controller.Pause);
        // This close button is moved under the daily mission popup further down.
        Click(On(controller, "menu_dailyMissionPopUpCloseButton"), controller.GoToMainMenu);
        Click(On(controller, "menu_creditsCanvasGroup"), controller.HideCredits);
        Click(On(controller, "menu_twitterTutorialCanvasGroup"), controller.HideTwitterTutorial);
        // The price text and buy button are new children of the price container, and lockedMark
        // and preview go under the carousel content. The name, kind and stats objects are the
        // controller's own, each with a Text added.
        Carousel carousel = Add<Carousel>(carouselObject, "nameText", On(controller, "menu_characters_name", typeof(Text)).GetComponent<Text>(), "kindText", On(controller, "menu_characters_kind", typeof(Text)).GetComponent<Text>(),
            "priceText", Wiring.Make("menu_characters_price", On(controller, "menu_characters_priceContainer").transform, typeof(Text)).GetComponent<Text>(), "statsText", On(controller, "menu_characters_statsContainer", typeof(Text)).GetComponent<Text>(),
            "buyButton", Wiring.Make("menu_characters_buyButton", On(controller, "menu_characters_priceContainer").transform), "lockedMark", Wiring.Make("lockedMark", content),
            "preview", Wiring.Make("preview", content, typeof(SkeletonGraphic), typeof(CharacterRagdollUI)).GetComponent<CharacterRagdollUI>());
        Click(On(controller, "menu_characters_carousel_backwardArrow"), carousel.Previous);
        Click(On(controller, "menu_characters_carousel_forwardArrow"), carousel.Next);
        Click(carousel.buyButton, carousel.Buy);
        // The same object gets a TwitterSessionButton first, whose Click method then becomes the
        // listener.
        Click(On(controller, "menu_settings_button01", typeof(TwitterSessionButton)), On(controller, "menu_settings_button01").GetComponent<TwitterSessionButton>().Click);
        Click(On(controller, "menu_settings_button02"), delegate { SweetMeat.Backend.RestartTutorials(); });
        Click(On(controller, "menu_settings_button03"), controller.ShowCredits);
        LanguagesSelectorController languages = On(controller, "menu_settings_languagesSection", typeof(LanguagesSelectorController)).GetComponent<LanguagesSelectorController>();
        // One flag per culture code: an object named "en" or "es" with an Image and a Button,
        // added to flags in that order.
        foreach (string culture in new string[] { "en", "es" })
        {
            languages.flags.Add(Wiring.Make(culture, languages.transform, typeof(Image), typeof(Button)).GetComponent<Button>());
        }
        // The pop-up controller is moved under the character button, keeping its local position.
        // Its pop-up is renamed and hidden, and pressing the pop-up hides it.
        ChangeMePopUpController changeMe = (ChangeMePopUpController)Wiring.Get(controller, "changeMePopPupController");
        changeMe.transform.SetParent(On(controller, "menu_main_character_button").transform, false);
        changeMe.popUp.name = "changeMePopUp";
        changeMe.popUp.SetActive(false);
        Click(changeMe.popUp, changeMe.Hide);

        On(controller, "menu_lastScoreContainer", typeof(LastScoreCounter));
        On(controller, "menu_bestScoreContainer", typeof(HighScoreCounter));
        Add<DistanceCounter>(On(controller, "gameplay_scoreContainer"), "playerStatus", status);
        On(controller, "gameplay_countdown", typeof(Text));
        On(controller, "menu_main_polaroid", typeof(RawImage), typeof(PolaroidController));
        // Feed rows are built from Prefabs.Tweet, with the capacity set to 10.
        TwitterFeedController feed = Add<TwitterFeedController>(On(controller, "twitterFeed"), "tweetPrefab", Prefabs.Tweet(), "capacity", 10);
        On(feed, "contentObj", typeof(VerticalLayoutGroup));

        Transform announcement = On(controller, "gameplay_dailyMissionAnoucement").transform;
        Transform description = On(controller, "gameplay_dailyMissionDescriptionAnoucement").transform;
        GameObject mission = On(controller, "menu_dailyMissionPopUp", typeof(Button));
        // The mission UI's texts and images are new children of the announcement, the description
        // and the clock, and the clock gets a CanvasGroup. The popupImgComplete object it then
        // holds gets an Image.
        On(Add<DailyMissionUIController>(mission, "annoucementText", Wiring.Make("annoucementText", announcement, typeof(Text)).GetComponent<Text>(), "annoucementImgComplete", Wiring.Make("annoucementImgComplete", announcement, typeof(Image)).transform,
            "descriptionPopUpText", Wiring.Make("descriptionPopUpText", description, typeof(Text)).GetComponent<Text>(), "descriptionPopUpImg", Wiring.Make("descriptionPopUpImg", description).transform,
            "clockTime", Wiring.Make("clockTime", On(controller, "menu_dailyMissionClock", typeof(CanvasGroup)).transform, typeof(Text)).GetComponent<Text>()), "popupImgComplete", typeof(Image));
        Click(mission, controller.GoToCoinBoxDailyMission);
        // Placed inside the popup, so a CanvasGroup fading the popup out also takes this button
        // off screen for Host.OnScreen.
        On(controller, "menu_dailyMissionPopUpCloseButton").transform.SetParent(mission.transform, false);
        Click(On(mission.GetComponent<DailyMissionUIController>(), "popupExit"), controller.GoToMainMenu);

        CoinBoxController coinBox = On(controller, "menu_coin_box", typeof(CoinBoxController)).GetComponent<CoinBoxController>();
        Click(coinBox.gameObject, coinBox.Tap);
        // The coin box gets a single open animation, named "open".
        BoxArt(coinBox, On(coinBox, "box", typeof(SkeletonGraphic)), "open");
        On(coinBox, "text").transform.SetParent(On(coinBox, "textGroup").transform, false);

        MysteryBoxController mysteryBox = Add<MysteryBoxController>(On(controller, "menu_mystery_box"), "characterController", characterController);
        Click(On(mysteryBox, "boxFront", typeof(SkeletonGraphic)), mysteryBox.Tap);
        On(mysteryBox, "boxBack", typeof(SkeletonGraphic));
        // The mystery box gets three open animations, one per rarity name, on its front skeleton;
        // its back skeleton gets no art here.
        BoxArt(mysteryBox, On(mysteryBox, "boxFront"), "open-common", "open-rare", "open-legendary");
        On(mysteryBox, "nameLabel", typeof(Text));
        On(mysteryBox, "kindLabel", typeof(Text));
        On(mysteryBox, "unlockedButton", typeof(Image), typeof(CanvasGroup));
        On(mysteryBox, "character", typeof(SkeletonGraphic), typeof(CharacterRagdollUI));

        ChestController chest = On(controller, "gameplay_chest", typeof(ChestController)).GetComponent<ChestController>();
        Click(chest.gameObject, chest.Tap);
        On(chest, "chestGO", typeof(SkeletonGraphic));
        ((Text)Wiring.Get(chest, "text")).transform.SetParent(((CanvasGroup)Wiring.Get(chest, "textGroup")).transform, false);

        // Accepting the chest offer calls GoToChestAd and dismissing it calls GoToDead. The two
        // buttons are new children named after the offer.
        ChestAdOfferController chestOffer = Add<ChestAdOfferController>(On(controller, "gameplay_chestAdOffer"), "onAccepted", Event(controller.GoToChestAd), "onDismissed", Event(controller.GoToDead));
        Click(Wiring.Make("gameplay_chestAdOffer_acceptButton", chestOffer.transform), chestOffer.Accepted);
        Click(Wiring.Make("gameplay_chestAdOffer_dismissButton", chestOffer.transform), chestOffer.Dismissed);

        GameObject adrenaline = On(controller, "gameplay_adrenalineShotAdOffer", typeof(AdrenalineController));
        Click(Wiring.Make("gameplay_adrenalineShotAdOffer_acceptButton", adrenaline.transform), controller.GoToAdrenalineShotAd);
        // As with the chest offer, dismissing the adrenaline shot calls GoToDead.
        Click(Wiring.Make("gameplay_adrenalineShotAdOffer_dismissButton", adrenaline.transform), controller.GoToDead);

        UnityEvent onDead = Event(controller.GoToDead);
        // The host's own line: nothing on screen but the stopped counter tells of the death.
        onDead.AddListener(() => System.Console.WriteLine("[host] the runner is dead at " + (int)status.ScaledDistance + " m"));
        Wiring.Set(characterController, "onDead", onDead);
        // onDeadUpdate is given an empty event with no listener.
        Wiring.Set(characterController, "onDeadUpdate", new UnityEvent());
    }

    /// <summary>
    /// The object a field of the owner holds, with these components added (and filled).
    /// </summary>
    private static GameObject On(object owner, string field, params Type[] components)
    {
        object value = Wiring.Get(owner, field);
        // A field may hold a component or a GameObject, and both resolve to the GameObject; a null
        // field yields null.
        GameObject gameObject = value is Component ? ((Component)value).gameObject : (GameObject)value;
        foreach (Type type in components)
        {
            // A component already present is reused rather than added twice, and either way it is
            // filled.
            Wiring.Fill(gameObject.GetComponent(type) ?? gameObject.AddComponent(type));
        }
        return gameObject;
    }

    /// <summary>
    /// Adds a component, sets the named fields (name, value, ...) and fills the rest.
    /// </summary>
    private static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        // Arguments alternate name and value, so ("playerStatus", status) sets one field; the fill
        // afterwards sees those values already set.
        for (int i = 0; i < fields.Length; i += 2)
        {
            Wiring.Set(component, (string)fields[i], fields[i + 1]);
        }
        Wiring.Fill(component);
        return component;
    }

    /// <summary>
    /// An existing Button is reused, and each call adds one more listener to it.
    /// </summary>
    private static void Click(GameObject gameObject, UnityAction action)
    {
        (gameObject.GetComponent<Button>() ?? gameObject.AddComponent<Button>()).onClick.AddListener(action);
    }

    /// <summary>
    /// A box's animation names, and its Spine art: the open animations raise the box sound and
    /// then the particles event, when the box bursts open.
    /// </summary>
    private static void BoxArt(Component box, GameObject skeleton, params string[] openAnimations)
    {
        // Every box gets the same animation names, whatever open animations its art carries.
        Wiring.Set(box, "idleAnimation", "idle");
        Wiring.Set(box, "openAnimation", "open");
        Wiring.Set(box, "loopOpenedAnimation", "opened");
        Wiring.Set(box, "particlesEvent", "particles");
        SkeletonDataAsset art = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        foreach (string name in openAnimations)
        {
            // Each open animation lasts 1 s, raising sndBox at 0.2 s and particles at 0.5 s;
            // "particles" matches the particlesEvent name set above.
            art.GetSkeletonData(false).AddAnimation(name, 1f).AddEvent(0.2f, "sndBox").AddEvent(0.5f, "particles");
        }
        skeleton.GetComponent<SkeletonGraphic>().skeletonDataAsset = art;
    }

    private static UnityEvent Event(UnityAction action)
    {
        UnityEvent unityEvent = new UnityEvent();
        unityEvent.AddListener(action);
        return unityEvent;
    }
}
