/*
 * Fills the daily mission popup and its announcement from values stored in Session.info and
 * formats them with the DailyMissions localization table. SetValues fills the name, description,
 * progress and reward, then draws the countdown. If the mission is complete but not yet claimed,
 * it switches to the completed layout through SetCompleted. RefreshTime reads the deadline and
 * updates the clock texts only when hours, minutes or seconds change. SetDailyMissionValues runs
 * the announcement's fade and scale animation with an optional delay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SweetMeat;

public class DailyMissionUIController : MonoBehaviour
{
	const string CLOCK_STRING_FORMAT = "D2";

	[SerializeField]
	Text popupName;
	[SerializeField]
	Text popupDescription;
	[SerializeField]
	Text popupProgress;
	[SerializeField]
	Text popupReward;
	[SerializeField]
	Text popupTime;
	[SerializeField]
	Button popupExit;
	[SerializeField]
	RectTransform popupImgComplete;
	[SerializeField]
	Text clockTime;

	/// <summary>
	/// These cached parts start at zero with matching "00" strings, so a first call with a zero
	/// part leaves that part's text unchanged.
	/// </summary>
	int hs;
	int min;
	int sec;
	string hsString = "00";
	string minString = "00";
	string secString = "00";

	public Text annoucementText;
	public RectTransform annoucementImgComplete;
	public Text descriptionPopUpText;
	public RectTransform descriptionPopUpImg;

	public void SetValues()
	{
		// The button stays non-interactive until SetCompleted enables it for the completed state.
		GetComponent<Button>().interactable = false;

		popupImgComplete.gameObject.SetActive(false);
		popupDescription.gameObject.SetActive(true);
		popupProgress.gameObject.SetActive(true);
		popupExit.gameObject.SetActive(true);
		descriptionPopUpImg.gameObject.SetActive(true);

		object missionObjective = SweetMeat.Session.info[Session.MISSION_OBJECTIVE];
		object missionStatistic = SweetMeat.Session.info[Session.MISSION_STATISTIC_VALUE];
		object missionType = SweetMeat.Session.info[Session.MISSION_TYPE];

		// Localization keys are built from the mission type, such as the type followed by "-name".
		popupName.text = I18N.DailyMissions.Get(missionType + "-name");

		string missionConditionValue = (string)SweetMeat.Session.info[Session.MISSION_CONDITION_VALUE];

		// When the condition value is a key in Game.Characters, the character's display name
		// replaces the raw key in the description.
		if (Game.Characters.ContainsKey(missionConditionValue))
		{
			popupDescription.text = I18N.DailyMissions.Format(missionType + "-description", missionObjective, Game.Characters[missionConditionValue].Name);
		}
		else
		{
			popupDescription.text = I18N.DailyMissions.Format(missionType + "-description", missionObjective, missionConditionValue);
		}

		// The description popup reuses the same formatted text.
		descriptionPopUpText.text = popupDescription.text;
		popupProgress.text = I18N.DailyMissions.Format(missionType + "-progress", missionObjective, missionStatistic);
		popupReward.text = I18N.DailyMissions.Format("reward", SweetMeat.Session.info[Session.MISSION_REWARD]);

		RefreshTime((int)SweetMeat.Session.info[Session.MISSION_HR], (int)SweetMeat.Session.info[Session.MISSION_MIN], (int)SweetMeat.Session.info[Session.MISSION_SEC]);

		if (Player.CurrentDailyMission.Completed && !Player.CurrentDailyMission.Claimed)
		{
			SetCompleted();
		}
	}

	public void SetCompleted()
	{
		GetComponent<Button>().interactable = true;

		popupDescription.gameObject.SetActive(false);
		popupProgress.gameObject.SetActive(false);
		popupExit.gameObject.SetActive(false);
		popupImgComplete.gameObject.SetActive(true);
		descriptionPopUpImg.gameObject.SetActive(false);

		// The completion image starts fully transparent so that the delayed fade below can bring
		// it in.
		Color color = popupImgComplete.GetComponent<Image>().color;
		color.a = 0;

		popupDescription.DOFade(0, 0.1f);
		popupProgress.DOFade(0, 0.1f);
		popupImgComplete.GetComponent<Image>().color = color;

		// The image fades in after 2.3 s and then shrinks from 1.3 to 1 after 2.4 s with an InBack
		// ease.
		popupImgComplete.GetComponent<Image>().DOFade(1, 0.1f).SetDelay(2.3f);
		popupImgComplete.localScale = new Vector3(1.3f, 1.3f, 1);
		popupImgComplete.DOScale(1, 0.2f).SetDelay(2.4f).SetEase(Ease.InBack);
		popupTime.text = I18N.DailyMissions.Get("claim");
	}

	public bool RefreshTime()
	{
		// Returns false once the deadline has passed and leaves the texts as they were.
		if (System.DateTime.UtcNow.CompareTo((System.DateTime)SweetMeat.Session.info[Session.MISSION_DEADLINE]) > 0)
		{
			return false;
		}

		System.TimeSpan ts = ((System.DateTime)SweetMeat.Session.info[Session.MISSION_DEADLINE]).Subtract(System.DateTime.UtcNow);

		// Hours is the span's hours component, from 0 to 23.
		RefreshTime(ts.Hours, ts.Minutes, ts.Seconds);

		return true;
	}

	public void RefreshTime(int hs, int min, int sec)
	{
		// Hours are checked before minutes so the second write sees both new strings. For example,
		// going from 01:59 to 02:00 first writes "02:59" and then "02:00".
		if (this.hs != hs)
		{
			this.hs = hs;

			hsString = hs.ToString(CLOCK_STRING_FORMAT);

			clockTime.text = I18N.DailyMissions.Format("clockTime", hsString, minString);
		}

		if (this.min != min)
		{
			this.min = min;

			minString = min.ToString(CLOCK_STRING_FORMAT);

			clockTime.text = I18N.DailyMissions.Format("clockTime", hsString, minString);
		}

		if (this.sec != sec)
		{
			this.sec = sec;

			secString = sec.ToString(CLOCK_STRING_FORMAT);

			// Only a change in seconds rewrites the popup time, and that text also includes hours
			// and minutes.
			popupTime.text = I18N.DailyMissions.Format("popupTime", hsString, minString, secString);
		}
	}

	public void ClaimDailyMissionReward()
	{
		Backend.ClaimDailyMissionReward();
	}

	public void SetDailyMissionValues(float delay = 0)
	{
		annoucementText.text = I18N.DailyMissions.Get(SweetMeat.Session.info[Session.MISSION_TYPE] + "-name");
		Color color =  annoucementImgComplete.GetComponent<Image>().color;
		color.a = 0.0f;
		annoucementText.DOFade(0, 0.1f).SetDelay(delay);
		annoucementImgComplete.GetComponent<Image>().color = color;

		// With a delay of 1, the image fades in at 1.3 s and scales at 1.4 s.
		annoucementImgComplete.GetComponent<Image>().DOFade(1, 0.1f).SetDelay(delay + 0.3f);
		annoucementImgComplete.localScale = new Vector3(1.3f, 1.3f, 1);
		annoucementImgComplete.DOScale(1, 0.2f).SetDelay(delay + 0.4f).SetEase(Ease.InBack);
	}
}
