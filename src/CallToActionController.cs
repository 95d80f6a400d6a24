/*
 * Drives one call-to-action banner from a CallToAction config. It loads the background and side
 * sprites from Resources under "Call To Actions/Sprites/", fills in the localized text, and
 * creates the action class named in the config, which Activate later runs. Entries in
 * textParameters are Session.info keys. Their values fill the placeholders in the text and in the
 * sprite names. The component also runs in edit mode, so SetDebugCallToAction can preview a config
 * without Session values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CallToActionController : MonoBehaviour
{
	/// <summary>
	/// These are string identifiers exposed for other code; nothing in this class reads them.
	/// </summary>
	public static readonly string NONE = "NONE";
	public static readonly string CLAIM_COIN_BOX_TIME = "ClaimCoinBoxTime";
	public static readonly string FREE_GIFT_IN_TIME = "FreeGiftInTime";
	public static readonly string EARN_COIN_WATCH_VIDEO = "EarnCoinWatchVideo";
	public static readonly string UNLOCK_MISTERY_BOX = "UnlockMisteryBox";
	public static readonly string NEXT_MISTERY_IN_X_COINS = "NextMisteryInXCoins";
	public static readonly string NEW_HISCORE = "NewHiScore";
	public static readonly string COIN_EARNED = "CoinEarned";
	public static readonly string TWITTER_KILLED_YOU = "TwitterKilledYou";
	public static readonly string LOGIN = "Login";
	public static readonly string SHARE_DEATH = "ShareDeath";
	public static readonly string BUY_CHARACTER = "BuyCharacter";
	public static readonly string RATE_US = "RateUs";
	public static readonly string YOU_HAVE_DEFEATED_TWITTER = "YouHaveDefeatedTwitter";
	public static readonly string FREE_LEGENDARY_CHARACTER = "FreeLegendaryCharacter";
	public static readonly string SEND_HASHTAG_AND_WIN_COINS = "SendHashtagAndWinCoins";
	public static readonly string CHARACTER_QUOTES = "CharactersQoutes";
	
	public static readonly string DISTANCE_TO_UNLOCK_ENVIROMENT = "XDistanceToUnlockEnviroment";
	public static readonly string ENVIROMENT_UNLOCKED = "EnviromentUnlocked";
	public static readonly string MISSION_PROGRESS = "MissionProgress";
	public static readonly string MISSION_COMPLETED = "MissionCompleted";
	public static readonly string NEW_MISSION = "NewMission";
	
	
    public Image backgroundImage;
    public Button backgroundButton;
    public Image leftImage;
    public Image rightImage;

    /// <summary>
    /// Holds the action instance created by SetAction from the config's class name. It stays
    /// unchanged when a config names no action.
    /// </summary>
    public CTAAction ctaAction;
    public string ctaActionParameter;

    public string text;
    public Text textRenderer;

    /// <summary>
    /// Stores the last config that was applied. A null argument to either Set method falls back to
    /// it.
    /// </summary>
    public CallToAction debugCallToAction;
    public UITextToEmoji textToEmoji;
	public GameObject backGlow;

	/// <summary>
	/// Passes the stored parameter string to the action created by the last SetAction call.
	/// </summary>
	public void Activate () {
		ctaAction.Activate(ctaActionParameter);
	}

	public void SetCallToAction () {
		SetCallToAction (null);
	}

	/// <summary>
	/// The steps run in a fixed order. SetAction must come before the checks below, because they
	/// inspect the type of the new ctaAction.
	/// </summary>
	public void SetCallToAction (CallToAction newCallToAction) {
		if (newCallToAction == null) {
			newCallToAction = debugCallToAction;
		} else {
			debugCallToAction = newCallToAction;
		}
		LoadBackgrounds(newCallToAction.background, newCallToAction.interactable, newCallToAction.textParameters);
		SetImages(newCallToAction.leftImage, newCallToAction.leftImageOffset, newCallToAction.rightImage, newCallToAction.rightImageOffset, newCallToAction.textParameters);
		SetText(newCallToAction.textKey, newCallToAction.textParameters, newCallToAction.textPositionX, newCallToAction.textWidth);
		SetAction(newCallToAction.ctaAction, newCallToAction.ctaActionParameter);
		
		if (newCallToAction.interactable) {
			// A tutorial tap is shown only on an interactable coin box or mystery box banner whose
			// tutorial the player hasn't finished. The tap is placed 2 world units to the right of
			// the banner and converted to viewport coordinates.
			if ((ctaAction.GetType() == typeof(CTACoinBox) && !SweetMeat.Player.CoinBoxTutorialDone) || (ctaAction.GetType() == typeof(CTAMysteryBox) && !SweetMeat.Player.MysteryBoxTutorialDone)) {
				SweetMeat.Tutorial.StartTap(Camera.main.WorldToViewportPoint(transform.position + new Vector3(2.0f, 0, 0)));
			}
		}
		
		// Analytics counts an offer each time a video banner is set, whether or not it is tapped.
		if (ctaAction.GetType() == typeof(CTAVideo)) {
			AnalyticsBackend.RewardedVideoOffered();
		}		
	}
	
	/// <summary>
	/// This version passes no text parameters, so it does no Session.info lookups. Text comes from
	/// the plain key, sprite names are used unformatted, and no tutorial or analytics call is made.
	/// </summary>
	public void SetDebugCallToAction (CallToAction newCallToAction) {
		if (newCallToAction == null) {
			newCallToAction = debugCallToAction;
		} else {
			debugCallToAction = newCallToAction;
		}
		LoadBackgrounds(newCallToAction.background, newCallToAction.interactable);
		SetImages(newCallToAction.leftImage, newCallToAction.leftImageOffset, newCallToAction.rightImage, newCallToAction.rightImageOffset);
		SetText(newCallToAction.textKey, null, newCallToAction.textPositionX, newCallToAction.textWidth);
		SetAction(newCallToAction.ctaAction, newCallToAction.ctaActionParameter);
	}
	
	public void SetAction (string newAction, string newParameter) {
		if (newAction != string.Empty) {
			// The config string must be a type name that Type.GetType can resolve and that has a
			// parameterless constructor. If the name doesn't resolve, the result is null, which
			// CreateInstance rejects with an exception.
			ctaAction = (CTAAction)System.Activator.CreateInstance(System.Type.GetType(newAction));
			ctaActionParameter = newParameter;
		}
	}
	
	public void SetText (string key, List<string> textParameters, float textX, float width) {
		// This loop clears children left from the previous text. It counts down so that removing a
		// child does not shift the indices still to be visited.
		for (int i=textRenderer.transform.childCount-1; i >= 0; i--) {
			DestroyImmediate(textRenderer.transform.GetChild(i).gameObject);
		}
		textRenderer.rectTransform.localPosition = new Vector3 (textX, 0, 0);
		textRenderer.rectTransform.sizeDelta = new Vector2 (width, textRenderer.rectTransform.sizeDelta.y);
		var parameters = new List<object>();
		parameters.Clear();
		if (textParameters != null) {
			for (int i=0; i < textParameters.Count; i++) {
				// Empty entries are skipped, so the remaining values pack from {0}. For example,
				// ["", "Score"] passes only Session.info["Score"] as {0}.
				if (textParameters[i] != string.Empty) parameters.Add(SweetMeat.Session.info[textParameters[i]]);			
			}
		}
		// Without parameters the key is read as-is, so any placeholders in it are left unfilled.
		if (parameters.Count > 0) {
			text = SweetMeat.I18N.CallToActions.Format(key, parameters.ToArray());
		} else {
			text = SweetMeat.I18N.CallToActions.Get(key);
		}
		textToEmoji.SetText (textRenderer, text);
	}

	public void SetImages (string newLeftImage, Vector2 newLeftOffset, string newRightImage, Vector2 newRightOffset, List<string> textParameters = null) {
		var parameters = new List<object>();
		parameters.Clear();
		if (textParameters != null) {
			for (int i=0; i < textParameters.Count; i++) {
				if (textParameters[i] != string.Empty) parameters.Add(SweetMeat.Session.info[textParameters[i]]);			
			}
		}
		if (parameters.Count > 0) {
			// Image names act as format strings. For example, "char_{0}" with a Session value of
			// "ninja" loads "char_ninja".
			newLeftImage = string.Format(newLeftImage, parameters.ToArray());
			newRightImage = string.Format(newRightImage, parameters.ToArray());
		}
		LoadImage(newLeftImage, leftImage);
		// The offset is applied after LoadImage because SetNativeSize changes only the size, not
		// the anchored position.
		leftImage.rectTransform.anchoredPosition = newLeftOffset;		
		LoadImage(newRightImage, rightImage);
		rightImage.rectTransform.anchoredPosition = newRightOffset;	
	}

	public void LoadImage (string name, Image imageRenderer) {
		// An empty name hides the renderer. A named image is re-enabled and resized to its
		// sprite's native pixel size.
		if (name == string.Empty) {
			imageRenderer.sprite = null;
			imageRenderer.enabled = false;
		} else {
			imageRenderer.enabled = true;
		}
        imageRenderer.sprite = (Sprite)Resources.Load("Call To Actions/Sprites/" + name, typeof(Sprite));
        imageRenderer.SetNativeSize();
	}	
	
	public void LoadBackgrounds(string backgroundName = "", bool isInteractable = false, List<string> textParameters = null) {
		// An empty name clears the normal and pressed sprites and returns early, leaving
		// interactable state and size as they were.
		if (backgroundName == string.Empty) {
			backgroundImage.sprite = null;
			// SpriteState is a struct, so it must be copied, changed and assigned back for the
			// change to take effect.
			var spriteState = backgroundButton.spriteState;
			spriteState.pressedSprite = null;
			backgroundButton.spriteState = spriteState;
			return;
		}
		var parameters = new List<object>();
		parameters.Clear();
		if (textParameters != null) {
			for (int i=0; i < textParameters.Count; i++) {
				if (textParameters[i] != string.Empty) parameters.Add(SweetMeat.Session.info[textParameters[i]]);			
			}
		}
		if (parameters.Count > 0) {
			backgroundName = string.Format(backgroundName, parameters.ToArray());
		}
		backgroundImage.sprite = (Sprite)Resources.Load("Call To Actions/Sprites/" + backgroundName, typeof(Sprite));
		var spriteState2 = backgroundButton.spriteState;
		// The disabled state reuses the normal sprite. The pressed state loads a sibling sprite
		// whose name ends in "_glow".
		spriteState2.disabledSprite = backgroundImage.sprite;
		spriteState2.pressedSprite = (Sprite)Resources.Load("Call To Actions/Sprites/" + backgroundName + "_glow", typeof(Sprite));
		backgroundButton.spriteState = spriteState2;
		if (backgroundButton != null) {
			backgroundButton.interactable = isInteractable;	
		}
		backgroundImage.SetNativeSize();
	}
}
