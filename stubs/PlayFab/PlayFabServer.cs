// Stand-in for the PlayFab game service: a small server inside the process with title data, catalog,
// player accounts and one handler per cloud script function the game calls. State is kept in a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    public static class PlayFabServer
    {
        public class Mission
        {
            public string Id;
            public string Type;
            public string Statistic;
            public int Objective;
            public string Condition = "";
            public int Reward;
            public DateTime Deadline;
            public bool Completed;
            public bool Claimed;
            public bool IsNew;
        }

        public class Account
        {
            public string PlayFabId;
            public string DeviceId;
            public string CustomId;
            public string GenericId;
            public int Coins;
            public List<string> Items = new List<string>();
            public Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public Mission Mission;
            public int UnrewardedAds;
            public int Purchases;
        }

        public class Failure : Exception
        {
            public PlayFabError error;
        }

        const string PREVIOUS_CLAIM = "RewardPreviousClaimTimestamp";
        const string WAIT = "TimeUntilNextReward";
        static readonly string[] tutorials = { "RunningTutorialCompleted", "RewardTutorialCompleted", "ChestTutorialCompleted", "MysteryBoxTutorialCompleted", "TwitterTutorialCompleted" };
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Used when the title data has no "DailyMissions" (a JSON array of missions like these); one a day, in turn.
        // Types are SweetMeat.DailyMissionManager's; a characterDistance mission without Condition gets one of the player's characters.
        const string DEFAULT_MISSIONS = "[{Type:'distance',Statistic:'missionDistance',Objective:1000,Reward:100}," +
            "{Type:'runs',Statistic:'missionRuns',Objective:5,Reward:100}," +
            "{Type:'characterDistance',Statistic:'missionCharacterDistance',Objective:500,Reward:150}," +
            "{Type:'noLegsDistance',Statistic:'missionNoLegsDistance',Objective:100,Reward:150}," +
            "{Type:'airDistance',Statistic:'missionAirDistance',Objective:200,Reward:150}," +
            "{Type:'adrenalineShots',Statistic:'missionAdrenalineShots',Objective:2,Reward:150}]";

        public static string FilePath = Path.Combine(AppContext.BaseDirectory, "PlayFabServer.json");
        public static string SeedFolder = Path.Combine(AppContext.BaseDirectory, "PlayFab");
        public static bool Offline = Environment.GetEnvironmentVariable("PLAYFAB_OFFLINE") == "1";
        public static float Delay = 0.2f;
        /// <summary>
        /// Now adds this to DateTime.UtcNow, and every mission deadline, mission day and coin box
        /// check reads Now, so server time can be shifted here as PlayFab's own clock cannot.
        /// </summary>
        public static TimeSpan ClockOffset;
        public static System.Random Random = new System.Random();
        static Dictionary<string, string> titleData;
        static List<CatalogItem> catalog;
        static List<Account> accounts;
        static Dictionary<string, Func<Account, JObject, object>> scripts = new Dictionary<string, Func<Account, JObject, object>>
        {
            { "OnLogin", OnLogin },
            { "MergeAccounts", MergeAccounts },
            { "OnPushGameResults", OnPushGameResults },
            { "IncrementDailyMission", IncrementDailyMission },
            { "OnClaimDailyMission", OnClaimDailyMission },
            { "OnClaimMisteryBox", OnClaimMisteryBox },
            { "OnTutorialsRestarted", (a, p) => SetTutorials(a, tutorials, "false") },
            { "OnRunningTutorialCompleted", (a, p) => SetTutorials(a, new[] { tutorials[0] }, "true") },
            { "OnRewardTutorialCompleted", (a, p) => SetTutorials(a, new[] { tutorials[1] }, "true") },
            { "OnChestTutorialCompleted", (a, p) => SetTutorials(a, new[] { tutorials[2] }, "true") },
            { "OnMysteryBoxTutorialCompleted", (a, p) => SetTutorials(a, new[] { tutorials[3] }, "true") },
            { "OnTwitterTutorialCompleted", (a, p) => SetTutorials(a, new[] { tutorials[4] }, "true") },
            { "OnPlayerPurchase", (a, p) => { a.Purchases++; return null; } },
            { "OnVideoAdWatched", OnVideoAdWatched },
            { "OnVideoAdRewardRequest", OnVideoAdRewardRequest },
            { "OnShareDeath", (a, p) => Grant(a, Title("ShareReward", 100)) },
            { "OnClaimReward", OnClaimReward },
            { "OnClaimChest", (a, p) => Grant(a, Title("ChestReward", 50)) },
            { "OnRestorePurchase", OnRestorePurchase }
        };

        static PlayFabServer()
        {
            UnityEngine.Engine.resetListeners += Reset;
        }

        public static DateTime Now
        {
            get { return DateTime.UtcNow + ClockOffset; }
        }

        public static Dictionary<string, string> TitleData
        {
            get { Load(false); return titleData; }
        }

        public static List<CatalogItem> Catalog
        {
            get { Load(false); return catalog; }
        }

        public static List<Account> Accounts
        {
            get { Load(false); return accounts; }
        }

        // The account of the signed-in player, or null.
        public static Account Current
        {
            get { return FindAccount(PlayFabClientAPI.playFabId); }
        }

        public static Account FindAccount(string playFabId)
        {
            return Accounts.Find(a => a.PlayFabId == playFabId);
        }

        // Reloads the seeds and FilePath, forgets the session, and puts clock and Offline back (Engine.Reset,
        // which calls it, also drops the calls not yet answered).
        public static void Reset()
        {
            ClockOffset = TimeSpan.Zero;
            Offline = Environment.GetEnvironmentVariable("PLAYFAB_OFFLINE") == "1";
            PlayFabClientAPI.Clear();
            Load(true);
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Accounts, Formatting.Indented));
        }

        static void Load(bool again)
        {
            if (accounts != null && !again)
            {
                return;
            }
            titleData = new Dictionary<string, string>();
            string path = Path.Combine(SeedFolder, "TitleData.json");
            if (File.Exists(path))
            {
                foreach (KeyValuePair<string, JToken> pair in JObject.Parse(File.ReadAllText(path)))
                {
                    titleData[pair.Key] = pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString(Formatting.None);
                }
            }
            path = Path.Combine(SeedFolder, "Catalog.json");
            catalog = File.Exists(path) ? JsonConvert.DeserializeObject<List<CatalogItem>>(File.ReadAllText(path)) : new List<CatalogItem>();
            accounts = File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(FilePath)) : new List<Account>();
        }

        internal static Failure Fail(PlayFabErrorCode code, string message, int httpCode = 400)
        {
            Failure f = new Failure();
            f.error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = httpCode };
            return f;
        }

        static int Title(string key, int fallback)
        {
            string value;
            int n;
            return TitleData.TryGetValue(key, out value) && int.TryParse(value, out n) ? n : fallback;
        }

        static long Milliseconds(DateTime time)
        {
            return (long)(time - epoch).TotalMilliseconds;
        }

        static int Stat(Account a, string name)
        {
            int value;
            return name != null && a.Statistics.TryGetValue(name, out value) ? value : 0;
        }

        static bool IsFree(CatalogItem item)
        {
            if (item.VirtualCurrencyPrices != null)
            {
                foreach (uint price in item.VirtualCurrencyPrices.Values)
                {
                    if (price > 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        static JsonObject Result(params object[] pairs)
        {
            JsonObject o = new JsonObject();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                o[(string)pairs[i]] = pairs[i + 1];
            }
            return o;
        }

        #region Client API

        internal static LoginResult Login(string deviceId, string customId, bool create)
        {
            if (string.IsNullOrEmpty(deviceId) && string.IsNullOrEmpty(customId))
            {
                throw Fail(PlayFabErrorCode.InvalidParams, "No id to log in with");
            }
            Account a = Accounts.Find(x => deviceId != null ? x.DeviceId == deviceId : x.CustomId == customId);
            if (a == null && !create)
            {
                throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            bool created = a == null;
            if (created)
            {
                a = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), DeviceId = deviceId, CustomId = customId, Coins = Title("InitialTweetCoins", 0) };
                foreach (CatalogItem item in Catalog)
                {
                    if (IsFree(item))
                    {
                        a.Items.Add(item.ItemId);
                    }
                }
                a.ReadOnlyData[PREVIOUS_CLAIM] = "0";
                a.ReadOnlyData[WAIT] = Title("CoinBoxWaitMinutes", 240).ToString();
                a.ReadOnlyData["videoAdWatchedTimestamp"] = "0";
                SetTutorials(a, tutorials, "false");
                a.Statistics["HighScore"] = a.Statistics["historicRuns"] = a.Statistics["historicAverageScore"] = 0;
                Accounts.Add(a);
                Save();
            }
            PlayFabClientAPI.playFabId = a.PlayFabId;
            // This session ticket is only the id plus the clock ticks in hex, not a real PlayFab
            // ticket, and no call in this stub reads it back.
            return new LoginResult { PlayFabId = a.PlayFabId, SessionTicket = a.PlayFabId + "-" + Now.Ticks.ToString("X"), NewlyCreated = created };
        }

        // Links a device id (device true) or a custom id to the signed-in account; ForceLink takes it from another.
        internal static T Link<T>(bool device, string id, bool force, T result)
        {
            Account a = Current;
            Account other = Accounts.Find(x => x != a && (device ? x.DeviceId : x.CustomId) == id);
            if (string.IsNullOrEmpty(id))
            {
                throw Fail(PlayFabErrorCode.InvalidParams, "No id to link");
            }
            if (other != null && !force)
            {
                throw Fail(PlayFabErrorCode.LinkedIdentifierAlreadyClaimed, "That id is linked to another account");
            }
            if (other != null)
            {
                SetId(other, device, null);
            }
            SetId(a, device, id);
            Save();
            return result;
        }

        internal static T Unlink<T>(bool device, string id, T result)
        {
            Account a = Current;
            string linked = device ? a.DeviceId : a.CustomId;
            if (linked == null || (id != null && id != linked))
            {
                throw Fail(PlayFabErrorCode.AccountNotLinked, "That id is not linked to this account");
            }
            SetId(a, device, null);
            Save();
            return result;
        }

        static void SetId(Account a, bool device, string id)
        {
            if (device)
            {
                a.DeviceId = id;
            }
            else
            {
                a.CustomId = id;
            }
        }

        internal static AddGenericIDResult AddGenericID(GenericServiceId genericId)
        {
            string id = genericId.ServiceName + ":" + genericId.UserId;
            if (Accounts.Exists(x => x.GenericId == id && x != Current))
            {
                throw Fail(PlayFabErrorCode.LinkedIdentifierAlreadyClaimed, "That generic id is linked to another account");
            }
            Current.GenericId = id;
            Save();
            return new AddGenericIDResult();
        }

        internal static GetAccountInfoResult GetAccountInfo()
        {
            Account a = Current;
            UserCustomIdInfo customIdInfo = a.CustomId == null ? null : new UserCustomIdInfo { CustomId = a.CustomId };
            // Only PlayFabId and CustomIdInfo are filled, so AndroidDeviceInfo stays null even
            // when a device id is linked, unlike PlayFab's account info.
            return new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = a.PlayFabId, CustomIdInfo = customIdInfo } };
        }

        internal static GetTitleDataResult GetTitleData()
        {
            return new GetTitleDataResult { Data = new Dictionary<string, string>(TitleData) };
        }

        internal static GetCatalogItemsResult GetCatalogItems()
        {
            return new GetCatalogItemsResult { Catalog = new List<CatalogItem>(Catalog) };
        }

        internal static GetUserInventoryResult GetUserInventory()
        {
            Account a = Current;
            List<ItemInstance> inventory = new List<ItemInstance>();
            foreach (string id in a.Items)
            {
                CatalogItem item = Catalog.Find(c => c.ItemId == id) ?? new CatalogItem();
                // Instance ids are the account id plus the item's position in Items rather than
                // ids PlayFab generates per grant, and TC is the only virtual currency reported.
                inventory.Add(new ItemInstance { ItemId = id, ItemInstanceId = a.PlayFabId + "-" + inventory.Count, ItemClass = item.ItemClass, DisplayName = item.DisplayName });
            }
            return new GetUserInventoryResult { Inventory = inventory, VirtualCurrency = new Dictionary<string, int> { { "TC", a.Coins } } };
        }

        internal static GetUserDataResult GetUserReadOnlyData()
        {
            Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, string> pair in Current.ReadOnlyData)
            {
                // LastUpdated is the time of this read, not the time the key was last written as
                // PlayFab reports it, so it cannot show which values changed.
                data[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = Now };
            }
            return new GetUserDataResult { Data = data };
        }

        // Only statistics the player has are returned, as PlayFab does.
        internal static GetPlayerStatisticsResult GetPlayerStatistics(List<string> names)
        {
            List<StatisticValue> statistics = new List<StatisticValue>();
            foreach (KeyValuePair<string, int> pair in Current.Statistics)
            {
                if (names == null || names.Contains(pair.Key))
                {
                    statistics.Add(new StatisticValue { StatisticName = pair.Key, Value = pair.Value });
                }
            }
            return new GetPlayerStatisticsResult { Statistics = statistics };
        }

        // A function that throws reports a JavascriptException in the result's Error, as PlayFab does.
        internal static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request)
        {
            ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = new List<LogStatement>() };
            Func<Account, JObject, object> script;
            if (request.FunctionName == null || !scripts.TryGetValue(request.FunctionName, out script))
            {
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No cloud script function " + request.FunctionName };
                return result;
            }
            try
            {
                result.FunctionResult = script(Current, request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter));
            }
            catch (Exception e)
            {
                result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = "at " + request.FunctionName };
                result.Logs.Add(new LogStatement { Level = "Error", Message = e.Message });
            }
            Save();
            return result;
        }

        #endregion

        #region Cloud script

        static object SetTutorials(Account a, string[] keys, string value)
        {
            foreach (string key in keys)
            {
                a.ReadOnlyData[key] = value;
            }
            return null;
        }

        static object Grant(Account a, int reward)
        {
            a.Coins += reward;
            return Result("RewardValue", reward, "newTweetCoinAmount", a.Coins);
        }

        // Returns the day's mission as a JSON string; a new one, with its statistic back at 0, when the last has expired.
        static object OnLogin(Account a, JObject p)
        {
            if (a.Mission == null || Now >= a.Mission.Deadline)
            {
                string missions;
                JArray list = JArray.Parse(TitleData.TryGetValue("DailyMissions", out missions) ? missions : DEFAULT_MISSIONS);
                int day = (int)(Now.Date - epoch).TotalDays;
                a.Mission = list[day % list.Count].ToObject<Mission>();
                a.Mission.Id = Now.ToString("yyyyMMdd");
                a.Mission.Deadline = Now.Date.AddDays(1);
                a.Mission.IsNew = true;
                if (a.Mission.Type == "characterDistance" && string.IsNullOrEmpty(a.Mission.Condition) && a.Items.Count > 0)
                {
                    a.Mission.Condition = a.Items[day % a.Items.Count];
                }
                a.Statistics[a.Mission.Statistic] = 0;
            }
            string json = JsonConvert.SerializeObject(a.Mission);
            a.Mission.IsNew = false;
            return json;
        }

        static object IncrementDailyMission(Account a, JObject p)
        {
            Mission m = a.Mission;
            if (m == null || p.Value<string>("Id") != m.Id || Now >= m.Deadline)
            {
                return Result("missionAccomplished", false);
            }
            int progress = Stat(a, m.Statistic) + p.Value<int>("value");
            a.Statistics[m.Statistic] = progress;
            m.Completed = m.Completed || progress >= m.Objective;
            return Result("missionAccomplished", m.Completed, "statResult", progress);
        }

        // Pays a completed mission once; otherwise the reward is 0.
        static object OnClaimDailyMission(Account a, JObject p)
        {
            Mission m = a.Mission;
            int reward = m != null && m.Completed && !m.Claimed ? m.Reward : 0;
            if (reward > 0)
            {
                m.Claimed = true;
                a.Coins += reward;
            }
            return Result("rewardValue", reward, "newTweetCoinAmount", a.Coins);
        }

        static object OnPushGameResults(Account a, JObject p)
        {
            double distance;
            double.TryParse(p.Value<string>("Distance"), NumberStyles.Float, CultureInfo.CurrentCulture, out distance);
            int score = (int)distance;
            int runs = Stat(a, "historicRuns") + 1;
            a.Coins += Math.Max(0, int.Parse(p.Value<string>("TC") ?? "0"));
            a.Statistics["historicAverageScore"] = (int)Math.Round(((double)Stat(a, "historicAverageScore") * (runs - 1) + score) / runs);
            a.Statistics["historicRuns"] = runs;
            a.Statistics["HighScore"] = Math.Max(Stat(a, "HighScore"), score);
            return Result("TweetCoins", a.Coins);
        }

        static object OnClaimMisteryBox(Account a, JObject p)
        {
            int cost = Title("MysteryBoxCost", 1000);
            List<CatalogItem> locked = Catalog.FindAll(i => !a.Items.Contains(i.ItemId));
            if (a.Coins < cost || locked.Count == 0)
            {
                throw new Exception(locked.Count == 0 ? "Every character is unlocked" : "Not enough coins");
            }
            string id = locked[Random.Next(locked.Count)].ItemId;
            a.Coins -= cost;
            a.Items.Add(id);
            return Result("ItemId", id, "newTweetCoinAmount", a.Coins);
        }

        // The coin box: pays when the wait since the last claim has passed, then starts the wait again.
        static object OnClaimReward(Account a, JObject p)
        {
            long now = Milliseconds(Now);
            if (now < long.Parse(a.ReadOnlyData[PREVIOUS_CLAIM]) + long.Parse(a.ReadOnlyData[WAIT]) * 60000L)
            {
                throw new Exception("The next reward is not ready yet");
            }
            int wait = Title("CoinBoxWaitMinutes", 240);
            a.ReadOnlyData[PREVIOUS_CLAIM] = now.ToString();
            a.ReadOnlyData[WAIT] = wait.ToString();
            JsonObject result = (JsonObject)Grant(a, Title("CoinBoxReward", 100));
            result[PREVIOUS_CLAIM] = now;
            result[WAIT] = wait;
            return result;
        }

        static object OnVideoAdWatched(Account a, JObject p)
        {
            a.ReadOnlyData["videoAdWatchedTimestamp"] = Milliseconds(Now).ToString();
            a.UnrewardedAds++;
            return null;
        }

        // Each watched video pays one reward.
        static object OnVideoAdRewardRequest(Account a, JObject p)
        {
            if (a.UnrewardedAds <= 0)
            {
                throw new Exception("No video was watched");
            }
            a.UnrewardedAds--;
            return Grant(a, Title("VideoAdReward", 50));
        }

        static object OnRestorePurchase(Account a, JObject p)
        {
            string id = p.Value<string>("ItemId");
            bool known = Catalog.Exists(i => i.ItemId == id);
            if (known && !a.Items.Contains(id))
            {
                a.Items.Add(id);
            }
            return Result("result", known, "itemId", id);
        }

        // Moves the device account's (playFabIDTwo) coins, characters and best statistics into the Twitter one (playFabIDOne).
        static object MergeAccounts(Account a, JObject p)
        {
            Account one = FindAccount(p.Value<string>("playFabIDOne"));
            Account two = FindAccount(p.Value<string>("playFabIDTwo"));
            if (one == null || two == null || one == two)
            {
                throw new Exception("Nothing to merge");
            }
            one.Coins += two.Coins;
            two.Coins = 0;
            foreach (string id in two.Items)
            {
                if (!one.Items.Contains(id))
                {
                    one.Items.Add(id);
                }
            }
            foreach (KeyValuePair<string, int> pair in two.Statistics)
            {
                one.Statistics[pair.Key] = Math.Max(Stat(one, pair.Key), pair.Value);
            }
            return null;
        }

        #endregion
    }
}
