/*
 * Shows one shared dialog, a loading gears indicator and a dimming shadow, all faded with DOTween
 * on their canvas groups. The Show, ShowError and ShowConnectionError overloads configure the
 * dialog with no icon, the error sprite or the animated connection sprites, and then open it.
 * Update keeps the shadow in step with the dialog and gears flags each frame. Awake caches the
 * components that every other method uses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;
using SweetMeat;

public class DialogsManager : MonoBehaviour
{
	[SerializeField, Range(0, 1)]
	float shadowAlpha;
	[SerializeField]
	Sprite errorSprite;
	[SerializeField]
	Sprite[] connectionErrorSprites;

	[SerializeField]
	GameObject shadowObj;
	CanvasGroup shadowCanvasGroup;
	bool shadowShown;

	[SerializeField]
	GameObject dialogObj;
	Dialog dialog;
	CanvasGroup dialogCanvasGroup;
	Transform dialogTransform;
	bool dialogShow;

	[SerializeField]
	GameObject gearsObj;
	CanvasGroup gearsCanvasGroup;
	bool gearsShown;

	/// <summary>
	/// Tells callers whether the dialog is currently marked as open.
	/// </summary>
	public bool DialogShow
	{
		get { return dialogShow; }
	}

	void Awake()
	{
		shadowCanvasGroup = shadowObj.GetComponent<CanvasGroup>();
		dialog = dialogObj.GetComponent<Dialog>();
		dialogCanvasGroup = dialogObj.GetComponent<CanvasGroup>();
		dialogTransform = dialogObj.transform;
		gearsCanvasGroup = gearsObj.GetComponent<CanvasGroup>();
	}

	void Start()
	{
		// Zero durations hide everything at once on load, but for what another Start has shown.
		HideShadow(0);
		if (!dialogShow)
		{
			CloseDialog(0);
		}
		if (!gearsShown)
		{
			HideGears(0);
		}
	}

	void Update()
	{
		// The shadow is shown while the dialog or the gears are up and hidden when both are gone,
		// following the flags within one frame.
		if (dialogShow || gearsShown)
		{
			if (!shadowShown)
			{
				ShowShadow();
			}
		}
		else if (!dialogShow && !gearsShown && shadowShown)
		{
			HideShadow();
		}
	}

	public void Show(string message)
	{
		dialog.Set(message);
		ShowDialog();
	}

	public void Show(string message, string buttonText, UnityAction buttonAction)
	{
		dialog.Set(message, buttonText, buttonAction);
		ShowDialog();
	}

	public void Show(string message, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		dialog.Set(message, leftButtonText, leftButtonAction, rightButtonText, rightButtonAction);
		ShowDialog();
	}

	public void ShowError(string message)
	{
		dialog.Set(message, errorSprite);
		ShowDialog();
	}

	public void ShowError(string message, string buttonText, UnityAction buttonAction)
	{
		dialog.Set(message, errorSprite, buttonText, buttonAction);
		ShowDialog();
	}

	public void ShowError(string message, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		dialog.Set(message, errorSprite, leftButtonText, leftButtonAction, rightButtonText, rightButtonAction);
		ShowDialog();
	}

	public void ShowConnectionError(string message)
	{
		dialog.Set(message, connectionErrorSprites);
		ShowDialog();
	}

	public void ShowConnectionError(string message, string buttonText, UnityAction buttonAction)
	{
		dialog.Set(message, connectionErrorSprites, buttonText, buttonAction);
		ShowDialog();
	}

	public void ShowConnectionError(string message, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		dialog.Set(message, connectionErrorSprites, leftButtonText, leftButtonAction, rightButtonText, rightButtonAction);
		ShowDialog();
	}

	void ShowShadow(float time = 0.4f)
	{
		// Blocking raycasts lets the shadow catch taps meant for the UI behind it.
		shadowCanvasGroup.blocksRaycasts = true;

		// Passing false to Kill stops the running fade without completing it, so the new fade
		// starts from the current alpha.
		DOTween.Kill(shadowCanvasGroup, false);

		shadowCanvasGroup.DOFade(shadowAlpha, time);

		shadowShown = true;
	}

	void HideShadow(float time = 0.25f)
	{
		shadowCanvasGroup.blocksRaycasts = false;

		DOTween.Kill(shadowCanvasGroup, false);

		shadowCanvasGroup.DOFade(0, time);

		shadowShown = false;
	}

	void ShowDialog(float time = 0.5f)
	{
		dialogCanvasGroup.interactable = true;
		dialogCanvasGroup.blocksRaycasts = true;

		DOTween.Kill(dialogCanvasGroup, false);
		// The OutBack ease overshoots slightly, giving the dialog a pop as it grows back to full
		// scale.
		dialogCanvasGroup.DOFade(1, time).SetEase(Ease.OutBack);

		DOTween.Kill(dialogTransform, false);
		dialogTransform.DOScale(Vector3.one, time).SetEase(Ease.OutBack);

		dialogShow = true;
	}

	public void CloseDialog(float time = 0.4f)
	{
		// Turning off interaction and raycasts at once stops a closing dialog from taking taps
		// while it fades.
		dialogCanvasGroup.interactable = false;
		dialogCanvasGroup.blocksRaycasts = false;

		DOTween.Kill(dialogCanvasGroup, false);
		dialogCanvasGroup.DOFade(0, time).SetEase(Ease.InBack);

		DOTween.Kill(dialogTransform, false);
		// The dialog shrinks to half size as it fades, and ShowDialog later grows it back to full
		// scale.
		dialogTransform.DOScale(new Vector3(0.5f, 0.5f, 1), time).SetEase(Ease.InBack);

		dialogShow = false;
	}

	public void ShowGears(float time = 0.4f)
	{
		// The gears only fade and do not block input, while the shadow handled in Update does.
		DOTween.Kill(gearsCanvasGroup, false);

		gearsCanvasGroup.DOFade(1, time);

		gearsShown = true;
	}

	public void HideGears(float time = 0.25f)
	{
		DOTween.Kill(gearsCanvasGroup, false);

		gearsCanvasGroup.DOFade(0, time);

		gearsShown = false;
	}
}
