// Stand-in for the Google Play Games plugin (no Google services here): sign-in, achievements and scores kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        // Setting: sign-in fails (also env GPG_FAIL=1).
        public static bool FailSignIn = Environment.GetEnvironmentVariable("GPG_FAIL") == "1";

        static PlayGamesPlatform instance;

        // Host/test view: progress in percent, incremental steps, and the best score of each leaderboard.
        public Dictionary<string, double> progress = new Dictionary<string, double>();
        public Dictionary<string, int> steps = new Dictionary<string, int>();
        public Dictionary<string, long> scores = new Dictionary<string, long>();
        PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null) instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // Engine.Reset signs out and forgets everything; the next Activate installs a fresh platform.
        static PlayGamesPlatform()
        {
            Engine.resetListeners += delegate { instance = null; };
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double old;
            if (user.authenticated && (!this.progress.TryGetValue(achievementID, out old) || old < progress))
            {
                this.progress[achievementID] = progress;
            }
            if (callback != null) callback(user.authenticated);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            int old;
            if (user.authenticated)
            {
                this.steps.TryGetValue(achievementID, out old);
                this.steps[achievementID] = old + steps;
            }
            if (callback != null) callback(user.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            long old;
            // A higher score always counts as better here, whereas a Google Play leaderboard can
            // be set to rank lower scores first.
            if (user.authenticated && (!scores.TryGetValue(board, out old) || old < score))
            {
                scores[board] = score;
            }
            if (callback != null) callback(user.authenticated);
        }

        /// <summary>
        /// This and ShowLeaderboardUI only log the recorded values, where the plugin opens Google's
        /// own screens.
        /// </summary>
        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements:");
            foreach (KeyValuePair<string, double> pair in progress)
            {
                Debug.Log("  " + pair.Key + " " + pair.Value + "%");
            }
            foreach (KeyValuePair<string, int> pair in steps)
            {
                Debug.Log("  " + pair.Key + " " + pair.Value + " steps");
            }
        }

        public void ShowLeaderboardUI()
        {
            ShowLeaderboardUI(null);
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            Debug.Log("Leaderboard " + (leaderboardId == null ? "(all)" : leaderboardId) + ":");
            foreach (KeyValuePair<string, long> pair in scores)
            {
                if (leaderboardId == null || pair.Key == leaderboardId) Debug.Log("  " + pair.Key + " " + pair.Value);
            }
        }
    }

    class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated;

        // Answers on the next frame.
        public void Authenticate(Action<bool> callback)
        {
            Engine.After(0f, delegate
            {
                authenticated = !PlayGamesPlatform.FailSignIn;
                if (callback != null) callback(authenticated);
            });
        }
    }
}
