/*
 * Shows the recorded replay texture and moves it between poses with tweens. Awake stores the
 * layout's position, rotation and scale as the final pose. Animate pops the image in at the
 * canvas's top-left and then flies it to that pose. Show and Hide scale it in or out in place.
 * Each of the three resets to a fixed starting pose, so any one can interrupt another.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using DG.Tweening;
using System.Collections;
using UnityEngine.Audio;

public class PolaroidController : MonoBehaviour
{
	[SerializeField]
	private Canvas canvas = null;

    [SerializeField]
    private AudioMixerGroup output = null;

    [SerializeField]
    private AudioClip clip = null;

	/// <summary>
	/// These fields hold the pose captured in Awake, so the layout must be final before Awake runs.
	/// </summary>
	private Vector2 finalPosition;
	private Vector3 finalRotation;
	private Vector3 finalScale;

	private void Awake()
	{
		RawImage image = GetComponent<RawImage>();
        image.texture = ReplayRecorder.Texture;

		RectTransform rt = transform as RectTransform;
		finalPosition = rt.anchoredPosition;
		finalRotation = rt.localEulerAngles;
		finalScale = rt.localScale;
	}

	public void Animate(float delay)
	{
		// Killing tweens on the transform stops an earlier show, hide or animation from fighting
		// this one; the sequence is targeted at the transform for that.
		DOTween.Kill(transform);

		RectTransform rt = transform as RectTransform;
		RectTransform cRT = canvas.transform as RectTransform;
		var cSize = cRT.sizeDelta;
		// Relative to its anchors. On a 1080x1920 canvas the start is (-540, 960), tilted 4
		// degrees, with zero scale.
		rt.anchoredPosition = new Vector2(-cSize.x * 0.5f, cSize.y * 0.5f);
		rt.localEulerAngles = new Vector3(0, 0, 4);
		rt.localScale = new Vector3(0, 0, 0);

		Sequence sequence = DOTween.Sequence().SetTarget(transform);

		// The timeline is the delay, a 0.4 second grow to 0.7, a 0.85 second hold, then a 0.5
		// second move, rotate and scale together. That totals the delay plus 1.75 seconds.
		sequence.AppendInterval(delay);

		sequence.Append(rt.DOScale(0.7f, 0.4f).SetEase(Ease.OutBack));

		sequence.AppendInterval(0.85f);

		sequence.Append(rt.DOAnchorPos(finalPosition, 0.5f).SetEase(Ease.InOutBack));
		// Join runs the rotation and the scale alongside the move rather than after it.
		sequence.Join(rt.DORotate(finalRotation, 0.5f, RotateMode.Fast).SetEase(Ease.InOutBack));
		sequence.Join(rt.DOScale(finalScale, 0.5f));

		// Waits the same delay, so the clip starts as the image begins to grow.
		StartCoroutine(PlayPrintingSound(delay));
	}

	private IEnumerator PlayPrintingSound(float delay)
	{
		yield return new WaitForSeconds(delay);

        SweetMeat.SoundEmitter.PlayOneShot(clip, output);
    }

	public void Hide(float delay)
	{
		DOTween.Kill(transform);

		RectTransform rt = transform as RectTransform;
		// Jumps to the final pose first, so the shrink always starts from full size, even after an
		// interrupted animation.
		rt.anchoredPosition = finalPosition;
		rt.localEulerAngles = finalRotation;
		rt.localScale = finalScale;

		rt.DOScale(0f, 0.4f).SetEase(Ease.InBack).SetDelay(delay);
	}

	public void Show(float delay)
	{
		DOTween.Kill(transform);

		RectTransform rt = transform as RectTransform;
		rt.anchoredPosition = finalPosition;
		rt.localEulerAngles = finalRotation;
		rt.localScale = Vector3.zero;

		// Grows from zero to the final scale in place, after the given delay.
		rt.DOScale(finalScale, 0.4f).SetEase(Ease.InBack).SetDelay(delay);
	}
}
