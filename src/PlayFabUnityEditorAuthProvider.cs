/*
 * Does the same job as the Android provider, but authenticates with PlayFab through a custom ID
 * instead of a device ID. The ID is read from PlayFabSettings.DeviceUniqueIdentifier once, in the
 * constructor. Login, link and unlink all use that same value and pass PlayFab's reply to the
 * callbacks given at construction.
 */
using UnityEngine;
using System;
using PlayFab;
using PlayFab.SharedModels;
using PlayFab.ClientModels;
using PlayFab.Internal;

public class PlayFabUnityEditorAuthProvider : IPlayFabAuthProvider
{
    private Action<LoginResult> loginResultCallback;
    private Action<PlayFabError> loginErrorCallback;
    private Action<PlayFabError> linkErrorCallback;
    private Action<PlayFabError> unlinkErrorCallback;
    private string customId;

    public PlayFabUnityEditorAuthProvider(Action<LoginResult> loginResultCallback, Action<PlayFabError> loginErrorCallback, Action<PlayFabError> linkErrorCallback, Action<PlayFabError> unlinkErrorCallback)
    { 
        this.loginResultCallback = loginResultCallback;
        this.loginErrorCallback = loginErrorCallback;
        this.linkErrorCallback = linkErrorCallback;
        this.unlinkErrorCallback = unlinkErrorCallback;
    
        customId = PlayFabSettings.DeviceUniqueIdentifier;
    }
    public void LoginDeviceToPlayFab()
    {
        // CreateAccount is true, so a custom ID with no account gets a new player created.
        var request = new LoginWithCustomIDRequest { TitleId = PlayFabSettings.TitleId, CustomId = customId, CreateAccount = true }; ;

        PlayFabClientAPI.LoginWithCustomID(request, (result => { this.loginResultCallback(result);}), (error => { this.loginErrorCallback(error);}));
    }

    public void LinkDeviceToPlayFabAccount(bool forceLink = false)
    {
        var request = new LinkCustomIDRequest { CustomId = customId, ForceLink = forceLink };

        // Only errors are reported; a successful link produces no callback.
        PlayFabClientAPI.LinkCustomID(request, result => { }, error => this.linkErrorCallback(error));
    }

    public void UnlinkDeviceFromPlayFabAccount(Action callback)
    {
        var request = new UnlinkCustomIDRequest { CustomId = customId };

        // The callback may be null and is called only on success.
        PlayFabClientAPI.UnlinkCustomID(request, (result => { if (callback != null) callback(); }), (error => { this.unlinkErrorCallback(error);}));
    }
}
