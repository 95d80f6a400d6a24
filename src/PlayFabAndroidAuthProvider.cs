/*
 * Signs a player into PlayFab, and links or unlinks the device, using the Android secure ID as the
 * device key. It reads that ID through Unity's Java bridge. The caller supplies the result and
 * error callbacks once, in the constructor. Each public method reads the ID again, builds the
 * matching PlayFab request and sends PlayFab's asynchronous reply to those callbacks.
 */
using UnityEngine;
using System;
using PlayFab;
using PlayFab.SharedModels;
using PlayFab.ClientModels;
using PlayFab.Internal;

public class PlayFabAndroidAuthProvider : IPlayFabAuthProvider
{
    private Action<LoginResult> loginResultCallback;
    private Action<PlayFabError> loginErrorCallback;
    private Action<PlayFabError> linkErrorCallback;
    private Action<PlayFabError> unlinkErrorCallback;
    private string deviceId;

    public PlayFabAndroidAuthProvider(Action<LoginResult> loginResultCallback, Action<PlayFabError> loginErrorCallback, Action<PlayFabError> linkErrorCallback, Action<PlayFabError> unlinkErrorCallback)
    { 
        this.loginResultCallback = loginResultCallback;
        this.loginErrorCallback = loginErrorCallback;
        this.linkErrorCallback = linkErrorCallback;
        this.unlinkErrorCallback = unlinkErrorCallback;
    }

    /// <summary>
    /// CreateAccount is true, so an ID that PlayFab has never seen creates a new player instead of
    /// failing. The result goes to loginResultCallback.
    /// </summary>
    public void LoginDeviceToPlayFab()
    {
        deviceId = GetDeviceID();
        var request = new LoginWithAndroidDeviceIDRequest { AndroidDeviceId = deviceId, AndroidDevice = SystemInfo.deviceModel, OS = SystemInfo.operatingSystem, TitleId = PlayFabSettings.TitleId, CreateAccount = true }; 

        PlayFabClientAPI.LoginWithAndroidDeviceID(request, (result => { this.loginResultCallback(result);}), (error => { this.loginErrorCallback(error);}));
    }

    /// <summary>
    /// The success reply is discarded, so only failures reach the caller, through
    /// linkErrorCallback; forceLink is passed through unchanged as ForceLink.
    /// </summary>
    public void LinkDeviceToPlayFabAccount(bool forceLink = false)
    {
        deviceId = GetDeviceID();
        var request = new LinkAndroidDeviceIDRequest { AndroidDeviceId = deviceId, OS = SystemInfo.operatingSystem, AndroidDevice = SystemInfo.deviceModel, ForceLink = forceLink, };

        PlayFabClientAPI.LinkAndroidDeviceID(request, result => { }, error => this.linkErrorCallback(error));
        
    }

    /// <summary>
    /// The optional callback runs only on success and may be null; errors go to
    /// unlinkErrorCallback.
    /// </summary>
    public void UnlinkDeviceFromPlayFabAccount(Action callback)
    {
        deviceId = GetDeviceID();
        var request = new UnlinkAndroidDeviceIDRequest { AndroidDeviceId = deviceId };

        PlayFabClientAPI.UnlinkAndroidDeviceID(request, (result => { if (callback != null) callback(); }), (error => { this.unlinkErrorCallback(error);}));
    }

    /// <summary>
    /// Gets the current activity's content resolver from UnityPlayer and asks Settings.Secure for
    /// the android_id value, so it only works when running on an Android device.
    /// </summary>
    private string GetDeviceID()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
        return secure.CallStatic<string>("getString", contentResolver, "android_id");
    }
}
