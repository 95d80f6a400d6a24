/*
 * Drives a Spine-animated offer panel and its cancel label. Start caches the skeleton and
 * animation state and resets them, so Show and Hide rely on Start having run first. Accepted and
 * Dismissed report to analytics before raising their inspector events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using SweetMeat;
using Spine.Unity;
using Spine;
using Event = Spine.Event;
using AnimationState = Spine.AnimationState;
using DG.Tweening;

public class ChestAdOfferController : MonoBehaviour
{
	[SerializeField]
	private SkeletonGraphic skeletonGraphic;
	private Skeleton skeleton;
	private AnimationState animationState;

	[SerializeField]
	private Text cancelText;

	[Space(20)]
	[SerializeField]
	private AudioMixerGroup audioMixerGroup;
	[SerializeField]
	private AudioClip sndAccepted;
	[SerializeField]
	private AudioClip sndDismissed;
	[SerializeField]
	private UnityEvent onAccepted;
	[SerializeField]
	private UnityEvent onDismissed;

	long sndBurningIndex = -1;

	void Start()
	{
		skeleton = skeletonGraphic.Skeleton;
		animationState = skeletonGraphic.AnimationState;

		skeleton.SetToSetupPose();
		animationState.ClearTracks();

		// A zero-length fade makes the cancel label invisible at once, so it stays hidden until
		// Show.
		cancelText.DOFade(0.0f, 0.0f);
	}

	public void Show()
	{
		skeleton.SetToSetupPose();
		animationState.ClearTracks();
		// The intro plays once, and then the idle loop queued behind it takes over on the same
		// track.
		animationState.SetAnimation(0, "intro", false);
		animationState.AddAnimation(0, "idle", true, 0.0f);

		// The label starts fading in 0.3 s after the intro begins and is fully visible after 0.5
		// s.
		cancelText.DOFade(1, 0.2f).SetDelay(0.3f);
	}

	public void Hide()
	{
		animationState.SetAnimation(0, "outro", false);

		cancelText.DOFade(0, 0.2f);
	}

	public void Accepted()
	{
		AnalyticsBackend.ChestVideoWatched();

		if (onAccepted != null) { onAccepted.Invoke(); }
	}

	public void Dismissed()
	{
		AnalyticsBackend.ChestVideoDismissed();

		if (onDismissed != null) { onDismissed.Invoke(); }
	}
}
