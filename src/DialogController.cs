/*
 * Builds a modal dialog from a message, an optional still or animated icon and up to two buttons.
 * Each Set overload clears every part first, so nothing from the previous dialog remains. When an
 * array of sprites is given, Update cycles through the whole array once per second. DialogButton
 * rebinds its click action each time it is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using SweetMeat;

public class Dialog : MonoBehaviour
{
	[SerializeField]
	Text messageText;
	[SerializeField]
	Image iconImage;
	[SerializeField]
	Transform buttonsGroupTransform;
	[SerializeField]
	DialogButton firstButton;
	[SerializeField]
	DialogButton secondButton;

	float enterTime;
	int actualSprite;
	Sprite[] sprites;

	void Start()
	{
		Clear();
	}

	void Update()
	{
		if (sprites == null) { return; }

		// The interval is one second divided by the number of sprites, for example 4 sprites
		// advance every 0.25 s.
		if (Time.time - enterTime >= 1.0f / sprites.Length)
		{
			enterTime = Time.time;

			// The modulo wraps back to the first sprite after the last one.
			actualSprite = (actualSprite + 1) % sprites.Length;

			SetIcon(sprites[actualSprite]);
		}
	}

	public void Set(string message)
	{
		Clear();
		SetMessage(message);
	}

	public void Set(string message, Sprite iconSprite)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprite);
	}

	public void Set(string message, Sprite[] iconSprites)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprites);
	}

	public void Set(string message, string buttonText, UnityAction buttonAction)
	{
		Clear();
		SetMessage(message);
		SetButton(firstButton, buttonText, buttonAction);
	}

	public void Set(string message, Sprite iconSprite, string buttonText, UnityAction buttonAction)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprite);
		SetButton(firstButton, buttonText, buttonAction);
	}

	public void Set(string message, Sprite[] iconSprites, string buttonText, UnityAction buttonAction)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprites);
		SetButton(firstButton, buttonText, buttonAction);
	}

	public void Set(string message, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		Clear();
		SetMessage(message);
		SetButton(firstButton, leftButtonText, leftButtonAction);
		SetButton(secondButton, rightButtonText, rightButtonAction);
	}

	public void Set(string message, Sprite iconSprite, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprite);
		SetButton(firstButton, leftButtonText, leftButtonAction);
		SetButton(secondButton, rightButtonText, rightButtonAction);
	}

	public void Set(string message, Sprite[] iconSprites, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
	{
		Clear();
		SetMessage(message);
		SetIcon(iconSprites);
		SetButton(firstButton, leftButtonText, leftButtonAction);
		SetButton(secondButton, rightButtonText, rightButtonAction);
	}

	void Clear()
	{
		ClearMessage();
		ClearIcon();
		ClearButtons();
	}

	void ClearMessage()
	{
		messageText.text = string.Empty;
		messageText.gameObject.SetActive(false);
	}

	void ClearIcon()
	{
		iconImage.sprite = null;
		iconImage.gameObject.SetActive(false);

		// Setting the array to null stops the animation in Update.
		sprites = null;
	}

	void ClearButtons()
	{
		firstButton.gameObject.SetActive(false);
		secondButton.gameObject.SetActive(false);
	}

	void SetMessage(string message)
	{
		messageText.text = message;
		messageText.gameObject.SetActive(true);
	}

	void SetIcon(Sprite iconSprite)
	{
		iconImage.sprite = iconSprite;
		// The image is resized to the sprite's own size, so icons of different sizes display
		// correctly.
		iconImage.SetNativeSize();
		iconImage.gameObject.SetActive(true);
	}

	/// <summary>
	/// The array must hold at least one sprite, since its first entry is shown at once.
	/// </summary>
	void SetIcon(Sprite[] iconSprites)
	{
		actualSprite = 0;
		SetIcon(iconSprites[actualSprite]);

		// The animation timer restarts here, so the first frame lasts a full interval.
		enterTime = Time.time;

		// The array is stored last, and Update starts cycling only once this field is set.
		sprites = iconSprites;
	}

	void SetButton(DialogButton button, string text, UnityAction action)
	{
		button.gameObject.SetActive(true);
		button.Set(text, action);
	}
}

public class DialogButton : MonoBehaviour
{
	[SerializeField]
	Button button;
	[SerializeField]
	Text text;

	public void Set(string text, UnityAction action)
	{
		// All listeners are removed first, so a reused button fires only the newest action.
		Clear();

		this.text.text = text;
		button.onClick.AddListener(action);
	}

	void Clear()
	{
		text.text = string.Empty;
		button.onClick.RemoveAllListeners();
	}
}
