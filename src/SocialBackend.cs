/*
 * Wraps Unity's Social API for sign-in, achievements, leaderboards and score submission, backed by
 * Google Play Games once Start activates that platform. Authenticate records the outcome in a flag
 * and in the "SocialPrompted" player preference (1 or 0), then calls the matching optional
 * callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using UnityEngine.UI;

public class SocialBackend : MonoBehaviour {
	Dictionary<string, IAchievement> achievementProgress;
	bool authenticated;
	public Action AuthenticateSuccess;
	public Action AuthenticateFailed;

	public bool IsAuthenticated { get { return authenticated; } }

	void Start () {
		SocialGooglePlayGames.Activate();
		authenticated = false;
	}

	/// <summary>
	/// Returns at once when already signed in; otherwise the result arrives asynchronously, so
	/// IsAuthenticated stays false until the callback runs.
	/// </summary>
	public void Authenticate(){
		if(authenticated) return;

		Social.localUser.Authenticate((bool success) => {
			if(success){
				authenticated = true;
				PlayerPrefs.SetInt("SocialPrompted", 1);
				if(AuthenticateSuccess != null)AuthenticateSuccess();
			}else{
				authenticated = false;
				PlayerPrefs.SetInt("SocialPrompted", 0);
				if(AuthenticateFailed != null)AuthenticateFailed();
			}
		});
	}

	public void LoadAchievementsProgress(){
	}

	public void ShowAchievementsUI () {
		Social.ShowAchievementsUI();
	}

	/// <summary>
	/// An empty id opens the list of all leaderboards; any other id opens that one leaderboard
	/// directly.
	/// </summary>
	public void ShowScoreUI(string id = "") {
		if(id != string.Empty)GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(id);
		else Social.ShowLeaderboardUI();
	}
	
	public void IncrementAchievement(string id, double value){
		// The cast truncates toward zero, so a value of 2.9 increments by 2.
		GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement (id, (int)value, (bool success) => {
		});
	}
	
	public void DispatchAchievement(string id){
		Social.ReportProgress(id, 100.0, (bool success) => {
			if(success){
				LoadAchievementsProgress();
			}
		});
	}
	
	public void RevealAchievement(string id){
		Social.ReportProgress(id, 0.0, (bool success) => {
		});
	}
	
	public void SubmitScore(int value, string id){
		Social.ReportScore(value, id, (bool success) => {
		});
	}
}

class SocialGooglePlayGames
{
	public static void Activate(){
		PlayGamesPlatform.Activate();
	}
}
