// Stand-in for the PlayFab client SDK: each call is answered on a later frame by the in-process PlayFabServer.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// The numbers here are not the SDK's own error codes, so code that casts an error to int or
    /// compares numbers gets values that differ from real PlayFab.
    /// </summary>
    public enum PlayFabErrorCode
    {
        InvalidParams = 0,
        AccountNotFound = 1,
        LinkedIdentifierAlreadyClaimed = 2,
        CloudScriptNotFound = 3,
        ScriptNotFound = 4,
        JavascriptException = 5,
        CloudScriptFunctionArgumentSizeExceeded = 6,
        CloudScriptAPIRequestCountExceeded = 7,
        CloudScriptAPIRequestError = 8,
        CloudScriptHTTPRequestError = 9,
        ServiceUnavailable = 10,
        NotAuthenticated = 11,
        AccountNotLinked = 12,
        InternalServerError = 13
    }

    /// <summary>
    /// Only these four fields exist here, while the SDK's PlayFabError also carries HttpStatus,
    /// ErrorDetails and GenerateErrorReport.
    /// </summary>
    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public object CustomData;
    }

    public static class PlayFabSettings
    {
        /// <summary>
        /// Never read in this stub, so calls go through with no TitleId set, whereas the SDK
        /// refuses a call when PlayFabSettings.TitleId is empty.
        /// </summary>
        public static string TitleId;
        static string deviceId;

        public static string DeviceUniqueIdentifier
        {
            get { return deviceId ?? SystemInfo.deviceUniqueIdentifier; }
            set { deviceId = value; }
        }
    }

    public static class PlayFabClientAPI
    {
        internal static string playFabId;

        internal static void Clear()
        {
            playFabId = null;
        }

        // The server works out the answer when it arrives, after PlayFabServer.Delay of unscaled time and at least one frame.
        static void Send<T>(bool needsLogin, Func<T> answer, Action<T> resultCallback, Action<PlayFabError> errorCallback, object customData) where T : PlayFabResultCommon
        {
            Engine.After(PlayFabServer.Delay, delegate
            {
                T result = null;
                PlayFabError error = null;
                try
                {
                    if (PlayFabServer.Offline)
                    {
                        throw PlayFabServer.Fail(PlayFabErrorCode.ServiceUnavailable, "Cannot connect to the game server", 0);
                    }
                    // Here a call made before login fails later through errorCallback as
                    // NotAuthenticated, while the SDK throws from the call itself when no player
                    // is logged in.
                    if (needsLogin && playFabId == null)
                    {
                        throw PlayFabServer.Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
                    }
                    result = answer();
                    result.CustomData = customData;
                }
                catch (Exception e)
                {
                    PlayFabServer.Failure f = e as PlayFabServer.Failure;
                    error = f != null ? f.error : new PlayFabError { Error = PlayFabErrorCode.InternalServerError, ErrorMessage = e.Message, HttpCode = 500 };
                    error.CustomData = customData;
                }
                ExecuteCloudScriptResult script = result as ExecuteCloudScriptResult;
                Debug.Log("[PlayFab] " + typeof(T).Name.Replace("Result", string.Empty) + (script != null ? " " + script.FunctionName : string.Empty)
                    + (error != null ? ": " + error.Error : script != null && script.Error != null ? ": " + script.Error.Error : ": ok"));
                if (error == null && resultCallback != null)
                {
                    resultCallback(result);
                }
                else if (error != null && errorCallback != null)
                {
                    errorCallback(error);
                }
            });
        }

        /// <summary>
        /// InfoRequestParameters is ignored, so this LoginResult never carries the
        /// InfoResultPayload that PlayFab fills when it is asked for.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(false, () => PlayFabServer.Login(null, request.CustomId, request.CreateAccount == true), resultCallback, errorCallback, customData);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(false, () => PlayFabServer.Login(request.AndroidDeviceId, null, request.CreateAccount == true), resultCallback, errorCallback, customData);
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.Link(false, request.CustomId, request.ForceLink == true, new LinkCustomIDResult()), resultCallback, errorCallback, customData);
        }

        public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.Unlink(false, request.CustomId, new UnlinkCustomIDResult()), resultCallback, errorCallback, customData);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.Link(true, request.AndroidDeviceId, request.ForceLink == true, new LinkAndroidDeviceIDResult()), resultCallback, errorCallback, customData);
        }

        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.Unlink(true, request.AndroidDeviceId, new UnlinkAndroidDeviceIDResult()), resultCallback, errorCallback, customData);
        }

        public static void AddGenericID(AddGenericIDRequest request, Action<AddGenericIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.AddGenericID(request.GenericId), resultCallback, errorCallback, customData);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, PlayFabServer.GetAccountInfo, resultCallback, errorCallback, customData);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.ExecuteCloudScript(request), resultCallback, errorCallback, customData);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // request.Keys is ignored and every title data pair comes back, where PlayFab returns
            // only the listed keys when Keys is given.
            Send(true, PlayFabServer.GetTitleData, resultCallback, errorCallback, customData);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, PlayFabServer.GetCatalogItems, resultCallback, errorCallback, customData);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, PlayFabServer.GetUserInventory, resultCallback, errorCallback, customData);
        }

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // Keys and PlayFabId in the request are ignored: the result is always all of the
            // signed-in player's read-only data, where PlayFab can filter by key or read another
            // player.
            Send(true, PlayFabServer.GetUserReadOnlyData, resultCallback, errorCallback, customData);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(true, () => PlayFabServer.GetPlayerStatistics(request.StatisticNames), resultCallback, errorCallback, customData);
        }
    }
}
