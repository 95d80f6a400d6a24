/*
 * Holds static, session-wide state for the UI and the run: a dictionary of display values keyed by
 * the string constants, the current environment and a few run flags. The static constructor seeds
 * the dictionary and calls five of the seven Refresh methods, so Game.Characters, Player and
 * Threats must be ready the first time Session is touched. Each Refresh method recomputes its keys
 * from Player and Game when called, and nothing in Session calls them again, so callers refresh
 * before reading. UnlockedEnvironments derives unlocking from Player.HighScore each time, and both
 * NewEnvironment and RefreshEnvironmentLocked use it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SweetMeat
{
    /// <summary>
    /// What the current session knows: the values the calls to action and the mission pop-up show
    /// (info, filled by the Refresh methods), the character and environment of the run, and the run
    /// flags. Environments unlock as the high score passes their distance.
    /// </summary>
    public static class Session
    {
        /// <summary>
        /// Keys of info. Values are stored as object, so a reader must unbox to the exact type the
        /// writing method produced.
        /// </summary>
        public const string SCORE_LAST_RUN = "SCORE_LAST_RUN";
        public const string RANDOM_LOCKED_CHARACTER_HANDLER = "RANDOM_LOCKED_CHARACTER_HANDLER";
        public const string RANDOM_LOCKED_CHARACTER_NAME = "RANDOM_LOCKED_CHARACTER_NAME";
        public const string REMAINING_TIME_FOR_REWARD = "REMAINING_TIME_FOR_REWARD";
        public const string COINS_NEEDED_TO_MYSTERY_BOX = "COINS_NEEDED_TO_MYSTERY_BOX";
        public const string RANDOM_CHARACTER_HANDLER = "RANDOM_CHARACTER_HANDLER";
        public const string RANDOM_CHARACTER_NAME = "RANDOM_CHARACTER_NAME";
        public const string RANDOM_CHARACTER_QUOTE = "RANDOM_CHARACTER_QUOTE";
        public const string SHARE_HASHTAG = "SHARE_HASHTAG";
        public const string LOCKED_ENVIRONMENT_NAME = "LOCKED_ENVIRONMENT_NAME";
        public const string DISTANCE_TO_UNLOCK_ENVIRONMENT = "DISTANCE_TO_UNLOCK_ENVIRONMENT";
        public const string DEFEATED_HANDLER = "DEFEATED_HANDLER";
        public const string KILLED_BY_HANDLER = "KILLED_BY_HANDLER";
        public const string ACHIEVEMENT_UNLOCKED_NAME = "ACHIEVEMENT_UNLOCKED_NAME";
        public const string MISSION_TYPE = "MISSION_TYPE";
        public const string MISSION_OBJECTIVE = "MISSION_OBJECTIVE";
        public const string MISSION_STATISTIC_VALUE = "MISSION_STATISTIC_VALUE";
        public const string MISSION_CONDITION_VALUE = "MISSION_CONDITION_VALUE";
        public const string MISSION_REWARD = "MISSION_REWARD";
        public const string MISSION_DEADLINE = "MISSION_DEADLINE";
        public const string MISSION_HR = "MISSION_HR";
        public const string MISSION_MIN = "MISSION_MIN";
        public const string MISSION_SEC = "MISSION_SEC";

        /// <summary>
        /// These are parallel arrays: the environment at index i unlocks once Player.HighScore
        /// reaches ENVIRONMENT_UNLOCK_DISTANCES[i]. The first distance is never read, because
        /// UnlockedEnvironments starts counting at one, so Forest is always available. Distances
        /// must rise with the index, since counting stops at the first one not reached, and both
        /// arrays must keep the same length.
        /// </summary>
        static readonly string[] ENVIRONMENTS = { "Forest", "Desert", "Snow" };
        static readonly int[] ENVIRONMENT_UNLOCK_DISTANCES = { 0, 500, 1500 };

        /// <summary>
        /// Entries stay until overwritten. REMAINING_TIME_FOR_REWARD and
        /// COINS_NEEDED_TO_MYSTERY_BOX are absent until their Refresh methods first run, so
        /// indexing them earlier throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, object> info = new Dictionary<string, object>();
        public static Character Character;
        public static bool isRunning;
        public static bool isChestCollected;
        public static bool mustGiveShareReward;
        public static string killerObstacle = string.Empty;
        public static string killerChunkName = string.Empty;
        public static List<string> instantiatedChunksNames = new List<string>();

        /// <summary>
        /// This is null until NewEnvironment runs. Environment returns this last pick without
        /// choosing again.
        /// </summary>
        private static TerrainEnvironment environment;

        static Session()
        {
            // These placeholders make the keys exist before anything else writes them.
            info[SCORE_LAST_RUN] = 0;
            info[DEFEATED_HANDLER] = string.Empty;
            info[KILLED_BY_HANDLER] = string.Empty;
            info[ACHIEVEMENT_UNLOCKED_NAME] = string.Empty;
            RefreshRandomLockedCharacter();
            RefreshRandomCharacterQuote();
            RefreshShareHashtag();
            RefreshCurrentDailyMission();
            RefreshEnvironmentLocked();
        }

        public static TerrainEnvironment Environment
        {
            get { return environment; }
        }

        /// <summary>
        /// Picks one of the unlocked environments at random for the next run.
        /// </summary>
        public static TerrainEnvironment NewEnvironment()
        {
            // Random.Range with int bounds excludes the upper one, so the index lies in
            // 0..unlocked-1. With a high score of 700, UnlockedEnvironments returns 2 and the pick
            // is Forest or Desert, each half the time.
            string name = ENVIRONMENTS[UnityEngine.Random.Range(0, UnlockedEnvironments())];
            string path = "Environments/" + name + "/";
            // Each call makes a new object, so anything still holding the previous environment
            // keeps its assets. FogTint and the three layers' Tint keep their white defaults; only
            // the name, sprite, textures and terrain materials are set.
            environment = new TerrainEnvironment();
            environment.Name = name;
            // Resources.Load gives null when no asset of that type exists at the path, so every
            // environment folder needs all ten assets under these file names.
            environment.SkySprite = Resources.Load<Sprite>(path + "sky");
            environment.BackgroundTexture = Resources.Load<Texture>(path + "background");
            environment.CloudsDownTexture = Resources.Load<Texture>(path + "clouds-down");
            environment.CloudsMidTexture = Resources.Load<Texture>(path + "clouds-mid");
            environment.CloudsTopTexture = Resources.Load<Texture>(path + "clouds-top");
            environment.ForegroundTexture = Resources.Load<Texture>(path + "foreground");
            environment.GrassParticleTexture = Resources.Load<Texture>(path + "grass-particle");
            environment.MainLayer.TerrainMaterial = Resources.Load<Ferr2DT_TerrainMaterial>(path + "main");
            environment.CaveLayer.TerrainMaterial = Resources.Load<Ferr2DT_TerrainMaterial>(path + "cave");
            environment.ParallaxLayer.TerrainMaterial = Resources.Load<Ferr2DT_TerrainMaterial>(path + "parallax");
            return environment;
        }

        /// <summary>
        /// How many environments, from the first, the high score has unlocked.
        /// </summary>
        static int UnlockedEnvironments()
        {
            // Trace with a high score of 700: index 1 needs 500, which is reached, giving 2; index
            // 2 needs 1500, which is not reached, so the loop returns 2. A high score of 1500 or
            // more returns 3, the array length, which ends the loop.
            int unlocked = 1;
            while (unlocked < ENVIRONMENTS.Length && ENVIRONMENT_UNLOCK_DISTANCES[unlocked] <= Player.HighScore)
            {
                unlocked++;
            }
            return unlocked;
        }

        /// <summary>
        /// An empty handler and name when every character is unlocked.
        /// </summary>
        public static void RefreshRandomLockedCharacter()
        {
            // Every character whose handler is missing from Player.UnlockedCharactersHandlers
            // counts as locked, and each of them has an equal chance of being picked.
            var locked = new List<Character>();
            foreach (Character character in Game.Characters.Values)
            {
                if (!Player.UnlockedCharactersHandlers.Contains(character.Handler))
                {
                    locked.Add(character);
                }
            }
            Character pick = locked.Count > 0 ? locked[UnityEngine.Random.Range(0, locked.Count)] : null;
            info[RANDOM_LOCKED_CHARACTER_HANDLER] = pick != null ? pick.Handler : string.Empty;
            info[RANDOM_LOCKED_CHARACTER_NAME] = pick != null ? pick.Name : string.Empty;
        }

        /// <summary>
        /// Time left for the free coin box as "hh:mm:ss", "00:00:00" once it can be claimed.
        /// </summary>
        public static void RefreshRemainingTimeForReward()
        {
            // The difference is negative once the reward time has passed, and it is clamped to
            // zero below.
            TimeSpan left = Player.NextRewardTime - DateTime.UtcNow;
            if (left < TimeSpan.Zero)
            {
                left = TimeSpan.Zero;
            }
            // Whole hours come from TotalHours, so the first field can pass 23: 26 h 5 min 3 s
            // shows as 26:05:03.
            info[REMAINING_TIME_FOR_REWARD] = string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }

        public static void RefreshCoinsNeededToMysteryBox()
        {
            // For example, a cost of 100 with 30 coins stores 70; with 150 coins the difference is
            // negative and Math.Max stores 0.
            info[COINS_NEEDED_TO_MYSTERY_BOX] = Math.Max(0, Game.MysteryBoxCost - Player.TweetCoins);
        }

        public static void RefreshRandomCharacterQuote()
        {
            // Unlike the locked pick, any character may be chosen here, locked or not. With no
            // characters, all three keys become empty strings.
            var all = new List<Character>(Game.Characters.Values);
            Character pick = all.Count > 0 ? all[UnityEngine.Random.Range(0, all.Count)] : null;
            info[RANDOM_CHARACTER_HANDLER] = pick != null ? pick.Handler : string.Empty;
            info[RANDOM_CHARACTER_NAME] = pick != null ? pick.Name : string.Empty;
            info[RANDOM_CHARACTER_QUOTE] = pick != null ? pick.Quote : string.Empty;
        }

        /// <summary>
        /// A threat hashtag, without the '#'.
        /// </summary>
        public static void RefreshShareHashtag()
        {
            // HASHTAGS is built from Threats.ALL, so each threat's hashtag has the same chance.
            info[SHARE_HASHTAG] = Threats.HASHTAGS[UnityEngine.Random.Range(0, Threats.HASHTAGS.Length)];
        }

        /// <summary>
        /// The next environment still locked and the meters of high score it needs; an empty name
        /// once all are unlocked.
        /// </summary>
        public static void RefreshEnvironmentLocked()
        {
            // The count of unlocked environments is also the index of the first locked one. A high
            // score of 700 gives 2, so Snow is stored with 1500 - 700 = 800 meters to go. Once all
            // three are unlocked, the index equals the length, so the name is empty and the
            // distance is 0.
            int next = UnlockedEnvironments();
            info[LOCKED_ENVIRONMENT_NAME] = next < ENVIRONMENTS.Length ? ENVIRONMENTS[next] : string.Empty;
            info[DISTANCE_TO_UNLOCK_ENVIRONMENT] = next < ENVIRONMENTS.Length ? ENVIRONMENT_UNLOCK_DISTANCES[next] - Player.HighScore : 0;
        }

        /// <summary>
        /// Copies the player's mission into info; the time left stops at 0 once the deadline passes.
        /// </summary>
        public static void RefreshCurrentDailyMission()
        {
            DailyMission mission = Player.CurrentDailyMission;
            info[MISSION_TYPE] = mission.Type;
            info[MISSION_OBJECTIVE] = mission.Objective;
            // The progress value is read from Player.DailyMissionProgress rather than from the
            // mission object.
            info[MISSION_STATISTIC_VALUE] = Player.DailyMissionProgress;
            // A null condition is stored as an empty string, so this key never holds null.
            info[MISSION_CONDITION_VALUE] = mission.Condition != null ? mission.Condition : string.Empty;
            info[MISSION_REWARD] = mission.Reward;
            info[MISSION_DEADLINE] = mission.Deadline;
            TimeSpan left = mission.Deadline - DateTime.UtcNow;
            if (left < TimeSpan.Zero)
            {
                left = TimeSpan.Zero;
            }
            // Hours, Minutes and Seconds are TimeSpan components, not totals. After the clamp, all
            // three are zero once the deadline has passed.
            info[MISSION_HR] = left.Hours;
            info[MISSION_MIN] = left.Minutes;
            info[MISSION_SEC] = left.Seconds;
        }
    }
}
