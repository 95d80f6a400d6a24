/*
 * Runs a reward box that is reset with an amount, opened with a Spine animation, and reacts to
 * events fired by that animation. Start caches the reward text's rest position and subscribes to
 * the skeleton's events, so Set and Open need Start to have run first. Set puts the box back to
 * closed, with the text hidden and shifted right. Open plays the opening and slides the text back
 * into place. The animation's events then trigger the sounds and particles, and Tap uses the
 * opened flag to pick the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using DG.Tweening;
using SweetMeat;
using Spine.Unity;
using Spine;
using Event = Spine.Event;
using AnimationState = Spine.AnimationState;

public class CoinBoxController : MonoBehaviour
{
	[SerializeField]
	GameObject box;
	[SerializeField]
	CanvasGroup textGroup;
	[SerializeField]
	Text text;
	/// <summary>
	/// The rest position is captured once in Start, and Set and Open offset and restore against it.
	/// </summary>
	RectTransform textRectTransform;
	Vector2 textAnchoredPosition;
	AnimationState skeletonAnimation;
	[SerializeField]
	string idleAnimation;
	[SerializeField]
	string openAnimation;
	[SerializeField]
	string loopOpenedAnimation;
	[SerializeField]
	string particlesEvent;
	[SerializeField]
	Canvas canvas;
	[SerializeField]
	ParticleSystem particleOpen;
	[SerializeField]
	RectTransform particleOpenPosition;
	[SerializeField]
	float textIntroTime = 1.0f;
	[SerializeField]
	float textIntroTimeDelay = 1.0f;
	[Space(20)]
	[SerializeField]
	string sndEvent = "sndBox";
	[SerializeField]
	AudioMixerGroup audioMixerGroup;
	[SerializeField]
	AudioClip sndLaunchParticles;
	[SerializeField]
	AudioClip[] sndBox;
	public bool isSndBoxEnable;

	bool opened;

	void Start()
	{
		textRectTransform = textGroup.gameObject.GetComponent<RectTransform>();
		textAnchoredPosition = textRectTransform.anchoredPosition;

		skeletonAnimation = box.GetComponent<SkeletonGraphic>().AnimationState;
		skeletonAnimation.Event += SpineEvent;
	}

	public void Set(int reward)
	{
		// Clearing tracks first stops any opening animation that is still playing before the idle
		// loop starts.
		skeletonAnimation.ClearTracks();
		skeletonAnimation.SetAnimation(0, idleAnimation, true);

		text.text = reward.ToString();

		// Killing the running tweens stops an earlier Open slide or fade from overwriting the
		// reset position and alpha below.
		DOTween.Kill(textGroup, false);
		DOTween.Kill(textRectTransform, false);
		textRectTransform.anchoredPosition = textAnchoredPosition + new Vector2(50, 0);
		textGroup.alpha = 0;

		opened = false;

		isSndBoxEnable = true;
	}

	public void Open()
	{
		skeletonAnimation.SetAnimation(0, openAnimation, false);
		skeletonAnimation.AddAnimation(0, loopOpenedAnimation, true, 0);

		// The text slides back 50 units from the offset Set left it at and fades in over the same
		// time.
		textRectTransform.DOAnchorPos(textAnchoredPosition, textIntroTime).SetDelay(textIntroTimeDelay);
		textGroup.DOFade(1, textIntroTime).SetDelay(textIntroTimeDelay);

		if (!Player.CoinBoxTutorialDone)
		{
			Player.SetCoinBoxTutorialDone(true);

			Backend.CompleteCoinBoxTutorial();
		}

		Tutorial.Stop();

		opened = true;
	}

	public void LaunchParticles()
	{
		float screenWidth = canvas.GetComponent<RectTransform>().sizeDelta.x;
		float screenHeight = canvas.GetComponent<RectTransform>().sizeDelta.y;

		// Turns the anchored offset into viewport coordinates, for example a width of 1080 and an
		// x of -540 give (1080 - 540) / 1080 = 0.5.
		Vector3 positionRelativeToCameraPlane = new Vector3((screenWidth + particleOpenPosition.anchoredPosition.x) / screenWidth, (screenHeight + particleOpenPosition.anchoredPosition.y) / screenHeight, Camera.main.nearClipPlane);
		// The world point is taken at the canvas plane distance rather than at the near clip
		// plane.
		Vector3 positionInWorld = Camera.main.ViewportToWorldPoint(new Vector3(positionRelativeToCameraPlane.x, positionRelativeToCameraPlane.y, canvas.planeDistance));

		particleOpen.transform.localPosition = positionInWorld;

		particleOpen.Play();
	}

	void SpineEvent(AnimationState state, int trackIndex, Event e)
	{
		if (e.Data.Name == particlesEvent)
		{
			// Only the sound depends on the flag, and the particles launch either way.
			if (isSndBoxEnable) { SoundEmitter.PlayOneShot(sndLaunchParticles, audioMixerGroup); }

			LaunchParticles();
		}
		else if (e.Data.Name == sndEvent)
		{
			if (isSndBoxEnable) { SoundEmitter.PlayOneShotRandom(sndBox, audioMixerGroup); }
		}
	}

	public void DisableSnd()
	{
		isSndBoxEnable = false;
	}

	public void Tap()
	{
		// The first tap opens the box and a later tap leaves for the main menu. This assumes the
		// current controller is a PlaySceneController, because otherwise the cast yields null.
		if (!opened)
		{
			(SweetMeat.Scenes.CurrentController as PlaySceneController).GoToCoinBoxOpen();
		}
		else
		{
			(SweetMeat.Scenes.CurrentController as PlaySceneController).GoToMainMenu();
		}
	}
}
