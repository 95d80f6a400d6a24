/*
 * Takes the session ticket and PlayFab ID from a login result, stamps them with the UTC time of
 * construction, and can save them to PlayerPrefs.
 */
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;


public class PlayFabSessionData
{
    public string sessionTicket;
    public string playFabID;
    public DateTime currentLoginTime;
	
	public PlayFabSessionData(LoginResult result)
	{
        sessionTicket = result.SessionTicket;
        playFabID = result.PlayFabId;
        currentLoginTime = DateTime.UtcNow;
	}

    /// <summary>
    /// Keys are prefixed with the PlayFab ID, so the ID "A1" gives "A1_sessionTicket" and
    /// "A1_lastLoginTime"; the time is saved as DateTime.ToString text.
    /// </summary>
    public void StoreInPlayerPrefs()
    {
        PlayerPrefs.SetString(string.Format("{0}_sessionTicket", playFabID), sessionTicket);
        PlayerPrefs.SetString(string.Format("{0}_lastLoginTime", playFabID), currentLoginTime.ToString());
    }

    private string PlayerPlayFabID
    {
        get { return playFabID; }
    }

}
