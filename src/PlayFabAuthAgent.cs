using SweetMeat;
using System;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

public class PlayFabAuthAgent
{
    public Action PlayFabAuthComplete;
    public Action <PlayFabError> PlayFabAuthError;
    protected PlayFabError authError;
    private PlayFabSessionData sessionData;
    private IPlayFabAuthProvider playFabDeviceAuthProvider;
    private string twitterHandle;
    private StateMachine<PlayFabAuthAgent, PlayFabAuthState> stateMachine = null;
    
    #region States

    /// <summary>
    /// These state objects are static and shared by every agent. They hold no per-agent data and
    /// act only through the agent passed to Enter.
    /// </summary>
    protected static readonly LoginWithTwitterState LOGINWITHTWITTER    = new LoginWithTwitterState();
    protected static readonly LoginWithDeviceIDState LOGINWITHDEVICEID = new LoginWithDeviceIDState();
    protected static readonly LoggedState LOGGED                             = new LoggedState();
    protected static readonly DisconnectedState DISCONNECTED               = new DisconnectedState();

    public abstract class PlayFabAuthState : State<PlayFabAuthAgent>
    {
        public virtual void Enter(PlayFabAuthAgent agent)
        {
            Debug.Log("Enter to state " + this + ".");
        }

        public virtual void Exit(PlayFabAuthAgent agent)
        {
            Debug.Log("Exit state " + this + ".");
        }

        public virtual void Update(PlayFabAuthAgent agent)
        {
        }
    }

    protected class LoginWithTwitterState : PlayFabAuthState
    {
        public override void Enter(PlayFabAuthAgent agent)
        {
            base.Enter(agent);
            agent.LoginWithCustomID();
        }
    }

    protected class LoginWithDeviceIDState : PlayFabAuthState
    {
        public override void Enter(PlayFabAuthAgent agent)
        {
            base.Enter(agent);
            agent.LoginWithDevice();
        }
    }

    protected class LoggedState : PlayFabAuthState
    {
        public override void Enter(PlayFabAuthAgent agent)
        {
            base.Enter(agent);

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
            {
                FunctionName = "OnLogin",
                FunctionParameter = new {fishingRodLevel = 49f}
            }; 

            // Authentication only counts as complete once this CloudScript returns. A failed call
            // goes through CloudScriptErrorHandler to DISCONNECTED.
            PlayFabClientAPI.ExecuteCloudScript(request, agent.OnLoginCloudScriptExecuted, agent.CloudScriptErrorHandler);
        }
    }

    protected class DisconnectedState : PlayFabAuthState
    {
        public override void Enter(PlayFabAuthAgent agent)
        {
            // The event may have no subscribers, so it is checked before it is raised.
            if (agent.PlayFabAuthError != null)
            {
                agent.PlayFabAuthError(agent.authError);
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Configures and creates new instances of all playFab auth providers.
    /// </summary>
    public PlayFabAuthAgent()
    {
        // Deviceid auth provider specific implementation
        playFabDeviceAuthProvider = CreateDeviceAuthProvider(HandleDeviceLoginResult, HandleDeviceLoginError, HandleLinkDeviceError, HandleUnlinkDeviceError);

        // State machine initialization
        stateMachine = new DefaultStateMachine<PlayFabAuthAgent, PlayFabAuthState>(this);
    }
    
    /// <summary>
    /// Creates an auth provider that'll be able to generate a unique device id and use it to login or register players.
    /// It also defines which callbacks should get executed once with the result of the login or registering attempt. 
    /// </summary>
    /// <param name="loginResultCallback">What to do the the login</param>
    /// <param name="loginErrorCallback">What to do when there's a login error</param>
    /// <returns>An instance of a playFab auth provider, which depends on the target platform of the build</returns>
    private IPlayFabAuthProvider CreateDeviceAuthProvider(Action<LoginResult> loginResultCallback,
        Action<PlayFabError> loginErrorCallback,
        Action<PlayFabError> linkErrorCallback,
        Action<PlayFabError> unlinkErrorCallback)
    {
        // Returns the Android provider on every platform.
        return new PlayFabAndroidAuthProvider(loginResultCallback, loginErrorCallback, linkErrorCallback, unlinkErrorCallback);
    }

    /// <summary>
    /// Logins to playFab using customID if there's one or DeviceID otherwise
    /// </summary>
    public void LoginToPlayFab()
    {
        // The presence of the "customID" key, written only after a link succeeds or matches,
        // decides between custom-ID and device login.
        if (!PlayerPrefs.HasKey("customID"))
        {
            stateMachine.State = LOGINWITHDEVICEID;
        } else
        {
            stateMachine.State = LOGINWITHTWITTER;
        }
    }

    /// <summary>
    /// Delete Key
    /// </summary>
    public void DisconnectFromTwitter()
    {
        // Only the local key is removed. The next LoginToPlayFab goes through device login.
        PlayerPrefs.DeleteKey("customID");
    }

    /// <summary>
    /// Authenticates to playFab using the auth provider's DeviceID.
    /// This method will deal always with the platform's player account instances.
    /// </summary>
    protected void LoginWithDevice()
    {
        playFabDeviceAuthProvider.LoginDeviceToPlayFab();
    }

    /// <summary>
    /// Handles the result of device logging in to playFab
    /// </summary>
    /// <param name="result">Login succeeded,</param>
    private void HandleDeviceLoginResult(LoginResult result)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Logueado a PlayFab con DeviceID");
        }
        // The session is stored in PlayerPrefs before LOGGED is entered. LOGGED starts the OnLogin
        // CloudScript, and MergeAccounts later reads sessionData.
        sessionData = new PlayFabSessionData(result);
        StoreSessionData();
        stateMachine.State = LOGGED;
    }

    /// <summary>
    /// Handles the result of device logging in to playFab, in case it failed.
    /// </summary>
    /// <param name="error">The reason for the login attempt to fail</param>
    private void HandleDeviceLoginError(PlayFabError error)
    {
        // authError is set before the state change so DisconnectedState.Enter has an error to
        // report. The same order is kept wherever DISCONNECTED is entered.
        authError = error;
        stateMachine.State = DISCONNECTED;
    }

    /// <summary>
    /// Handles the result of linking the device id to an existent account.
    /// </summary>
    /// <param name="error">The reason for the link attempt to fail</param>
    private void HandleLinkDeviceError(PlayFabError error)
    {
        // A link error is only logged in debug builds and does not change the login state.
        if (Debug.isDebugBuild)
        {
            Debug.LogError("Error code: " + error.Error);
            Debug.LogErrorFormat("LinkDeviceError: {0}", error.ErrorMessage);
        }
    }

    /// <summary>
    /// Handles the result of unlinking the device id from an existent account.
    /// </summary>
    /// <param name="error">The reason for the unlink attempt to fail</param>
    private void HandleUnlinkDeviceError(PlayFabError error)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Error code: " + error.Error);
        }
        // This message is logged in every build, and the error code only in debug builds.
        Debug.Log(string.Format("UnlinkDeviceError: {0}", error.ErrorMessage));
    }

    /// <summary>
    /// Links the device to your playfab account. Once linked, the device id will be able to be used as playfab login method.
    /// If you try to link an empty custom id with a valid device id, the link it'll succeed and the result callback will execute, linking your account.
    /// </summary>
    /// <param name="twitterHandle">Custom ID For the player</param>
    public void LinkTwitterCustomID(string twitterHandle)
    {
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(),
            accountInfoResult =>
            {
                // A non-empty custom ID already on the account blocks a new link. If it matches
                // the handle, only the local key is restored. If it differs, the request is
                // refused and the account keeps its existing ID.
                if (accountInfoResult.AccountInfo.CustomIdInfo != null && !string.IsNullOrEmpty(accountInfoResult.AccountInfo.CustomIdInfo.CustomId))
                {
                    if (twitterHandle == accountInfoResult.AccountInfo.CustomIdInfo.CustomId)
                    {
                        PlayerPrefs.SetString("customID", twitterHandle);
                        return;
                    }

                    if (accountInfoResult.AccountInfo.CustomIdInfo.CustomId != null)
                    {
                        Debug.LogError("Account can only have one twitter account linked");
                        return;
                    }
                }
                else
                {
                    Debug.Log("CustomIdInfo es null!");
                    // The handle is kept in a field, and the link error callback passes that field
                    // to MergeAccounts.
                    this.twitterHandle = twitterHandle;
                    PlayFabClientAPI.LinkCustomID(new LinkCustomIDRequest
                    {
                        CustomId = this.twitterHandle
                    }, linkResult =>
                    {
                        Debug.Log("Linked/Added CustomID!");
                        // The key is written only after the link succeeds, so later LoginToPlayFab
                        // calls take the custom-ID path only for a linked handle.
                        PlayerPrefs.SetString("customID", twitterHandle);
                        AddGenericIDRequest addGenericIDRequest = new AddGenericIDRequest
                        {
                            GenericId = new GenericServiceId
                            {
                                ServiceName = "PrideVelIDService",
                                UserId = twitterHandle
                            }
                        };

                        PlayFabClientAPI.AddGenericID(addGenericIDRequest, success =>
                        {
                            Debug.Log("Added Generic ID!");
                        }, error =>
                        {
                            // Do nothing, it's an error, but everything is working as expected, in case the customID is already attached to an account.
                        });
                    }, error =>
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("Error code: " + error.Error);
                        }
                        // LinkedIdentifierAlreadyClaimed means the handle already belongs to
                        // another account, so that account and the current one are merged. Any
                        // other link error is only logged.
                        if (error.Error == PlayFabErrorCode.LinkedIdentifierAlreadyClaimed)
                        {
                            MergeAccounts(this.twitterHandle);
                        }
                    });
                }
            }, error =>
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Error code: " + error.Error);
                }
            });
    }
    
    // First call the backend with the new ID to get its ID with the login we have atm
    // Then call the MergeAccounts CloudScript
    private void MergeAccounts(string twitterHandle)
    {
        Debug.Log("Start Merging Accounts");
        // The device session is captured before the custom-ID login below, because after that
        // login the client is signed in as the account that owns the handle. Its PlayFab ID goes
        // to the merge as the second account.
        PlayFabSessionData secondaryAccountSession = sessionData;
        LoginWithCustomIDRequest customIdLogin =
            new LoginWithCustomIDRequest()
            {
                TitleId = PlayFabSettings.TitleId,
                CustomId = twitterHandle, //< the result handles for the other user
                CreateAccount = false
            };
        // CreateAccount is false, so a handle with no account fails here and no new account is
        // created. That failure only logs and ends the merge.
        PlayFabClientAPI.LoginWithCustomID(customIdLogin, (LoginResult result) =>
        {
            
            Debug.Log("Logged into primary account using CustomID");
            PlayFabSessionData primaryAccountSession = new PlayFabSessionData(result);
            ExecuteCloudScriptRequest mergeAccountsRequest =
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "MergeAccounts",
                    FunctionParameter = new
                    {
                        playFabIDOne = primaryAccountSession.playFabID,
                        playFabIDTwo = secondaryAccountSession.playFabID,
                        twitterHandle
                    }
                };
            Debug.Log("Requesting account merge");
            PlayFabClientAPI.ExecuteCloudScript(mergeAccountsRequest,
                cloudscriptResult =>
                {
                    // Runs only after the MergeAccounts CloudScript succeeds. The device gets
                    // linked while the client is signed in to the account that owns the handle.
                    playFabDeviceAuthProvider.LinkDeviceToPlayFabAccount(true);
                },
                error =>
                {
                    // The client is signed in to the other account now, so this device signs in
                    // to its own again.
                    LoginToPlayFab();
                });
        }, 
            error =>
            {
                Debug.LogError("Merge Failed, try again later");
            });
    }

    /// <summary>
    /// Authenticates to playFab using a developer custom Id string 
    /// </summary>
    /// <param name="remoteCustomID">The customID to use as player id</param>
    protected void LoginWithCustomID(string remoteCustomID = null)
    {
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CustomId = PlayerPrefs.GetString("customID"),
                CreateAccount = false
            },
            result =>
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Logueado a PlayFab con CustomID");
                }
                sessionData = new PlayFabSessionData(result);
                
                StoreSessionData();
                stateMachine.State = LOGGED;
            },
            error =>
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Error code: " + error.Error);
                    Debug.LogErrorFormat("CustomLoginError: {0}", error.ErrorMessage);
                }
                // An unknown custom ID falls back to device login instead of failing. Every other
                // error ends in DISCONNECTED.
                if (error.Error == PlayFabErrorCode.AccountNotFound)
                {
                    stateMachine.State = LOGINWITHDEVICEID;
                }
                else
                {
                    authError = error;
                    stateMachine.State = DISCONNECTED;
                }
            });
        
    }

    /// <summary>
    /// Stores the sessionData object with the session info on playerPrefs
    /// </summary>
    private void StoreSessionData()
    {
        sessionData.StoreInPlayerPrefs();
    }
    
    protected void OnLoginCloudScriptExecuted(ExecuteCloudScriptResult result) 
    {
        CloudScriptLogHandler(result.Logs);
        // A script execution error is only logged. The result is still parsed and completion is
        // still raised.
        CloudScriptExecutionErrorHandler(result.Error);
        DailyMission dailyMission = JsonWrapper.DeserializeObject<DailyMission>((string)result.FunctionResult);
        if (dailyMission != null)
        {
            Debug.Log("Got the mission from the backend! :D");
            SweetMeat.Player.SetCurrentDailyMission(dailyMission);
        }
        else
        {
            Debug.Log("Something went wrong with the daily mission");
        }
        // Completion is raised whether or not a daily mission was received.
        OnPlayFabAuthComplete();
    }

    protected void CloudScriptLogHandler(System.Collections.Generic.List<LogStatement> logs)
    {
        // An empty log list returns early. Logs are printed only in debug builds.
        if (logs.Count <= 0)
        {
            return;
        }

        if (Debug.isDebugBuild)
        {
            foreach (var log in logs)
            {
                Debug.LogFormat("Log level: {0} \n Message: {1}", log.Level, log.Message);
            }       
        }
    }
    
    protected void CloudScriptExecutionErrorHandler(ScriptExecutionError error)
    {
        if (error == null)
        {
            return;
        }

        if (Debug.isDebugBuild)
        {
            Debug.LogErrorFormat("Error: {0} \n Message: {1} \n StackTrace: {2}", error.Error, error.Message, error.StackTrace);
        }
    }

    protected void CloudScriptErrorHandler(PlayFabError error)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("CloudScript Error: {0}", error.ErrorMessage));       
        }

        // The switch only adds debug messages. Every error code, listed or not, ends in
        // DISCONNECTED below.
        switch (error.Error)
        {
            case PlayFabErrorCode.InvalidParams:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("CloudScript execution failed due to invalid parameters!");
                }
                break;
            case PlayFabErrorCode.CloudScriptNotFound:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("No Cloudscript with that name!");
                }
                break;
            case PlayFabErrorCode.JavascriptException:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Remote cluodScript throwed an exception!");
                }
                break;
            case PlayFabErrorCode.CloudScriptFunctionArgumentSizeExceeded:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("CloudScript Function Argument Size Exceeded");
                }
                break;
            case PlayFabErrorCode.CloudScriptAPIRequestCountExceeded:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Too many CloudScript API requests!");
                }
                break;
            case PlayFabErrorCode.CloudScriptAPIRequestError:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("CloudScript API Request Error");
                }
                break;
            case PlayFabErrorCode.CloudScriptHTTPRequestError:
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("CloudScript HTTP Request Error");
                }
                break;
        }

        authError = error;
        stateMachine.State = DISCONNECTED;
    }

    protected void OnPlayFabAuthComplete()
    {
        if (PlayFabAuthComplete != null)
        {
            PlayFabAuthComplete();
        }
    }
}
