using System;

namespace SweetMeat
{
    /// <summary>
    /// The player's daily mission as the server sends it on log-in (JSON with these field names), and
    /// the tracker that counts the current run toward it. The server keeps the progress in the player
    /// statistic named Statistic: IncrementDailyMission adds what a run counted and answers the new
    /// total and whether Objective is reached. Type is one of the DailyMissionManager names: meters
    /// run in total, with the character whose handler is Condition, without legs, or in the air;
    /// runs played; adrenaline shots taken.
    /// </summary>
    public class DailyMission
    {
        public string Id = string.Empty;
        public string Type = DailyMissionManager.NONE;
        public string Statistic = string.Empty;
        public int Objective;
        public string Condition = string.Empty;
        public int Reward;
        public DateTime Deadline;
        public bool Completed;
        public bool Claimed;
        public bool IsNew;

        public static event Action OnMissionAccomplished;

        /// <summary>
        /// The runner's latest states, set by CharacterDailyMissionLink.
        /// </summary>
        public static CharacterBodyStateMachine characterBodyState;
        public static CharacterMovementStateMachine characterMovementState;

        private static int lastDistance;
        private static int pending;

        public static void Play()
        {
            lastDistance = 0;
            pending = 0;
            Count(DailyMissionManager.RUNS, 1);
        }

        public static void AdrenalineShot()
        {
            Count(DailyMissionManager.ADRENALINE_SHOTS, 1);
        }

        /// <summary>
        /// Takes the run's whole meters; only the growth since the last call counts, and a lower value
        /// starts a new run.
        /// </summary>
        public static void UpdateDistance(int distance)
        {
            int meters = distance - lastDistance;
            lastDistance = distance;
            if (meters <= 0)
            {
                return;
            }
            Count(DailyMissionManager.DISTANCE, meters);
            if (Session.Character != null && Session.Character.Handler == Player.CurrentDailyMission.Condition)
            {
                Count(DailyMissionManager.CHARACTER_DISTANCE, meters);
            }
            if (characterBodyState is NoLegsState || characterBodyState is CreepingState || characterBodyState is CreepingNoArmsState)
            {
                Count(DailyMissionManager.NO_LEGS_DISTANCE, meters);
            }
            if (characterMovementState is JumpState || characterMovementState is FallState)
            {
                Count(DailyMissionManager.AIR_DISTANCE, meters);
            }
        }

        /// <summary>
        /// Sends what the run counted and not yet sent. An expired, completed or offline mission drops it.
        /// </summary>
        public static void SubmitProgress()
        {
            DailyMission mission = Player.CurrentDailyMission;
            if (pending > 0 && !mission.Completed && DateTime.UtcNow < mission.Deadline && Backend.IsConnected)
            {
                Backend.IncrementDailyMission(mission.Id, pending);
            }
            pending = 0;
        }

        public static void UpdateProgress(int progress)
        {
            Player.SetCurrentDailyMissionProgress(progress);
        }

        /// <summary>
        /// Listeners hear only the first accomplishment of the mission.
        /// </summary>
        public static void MissionAccomplished(bool accomplished)
        {
            DailyMission mission = Player.CurrentDailyMission;
            if (!accomplished || mission.Completed)
            {
                return;
            }
            mission.Completed = true;
            if (OnMissionAccomplished != null)
            {
                OnMissionAccomplished();
            }
        }

        /// <summary>
        /// Reaching the objective is sent at once, so the server confirms it during the run.
        /// </summary>
        private static void Count(string type, int value)
        {
            DailyMission mission = Player.CurrentDailyMission;
            if (mission.Type != type || mission.Completed)
            {
                return;
            }
            pending += value;
            if (Player.DailyMissionProgress + pending >= mission.Objective)
            {
                SubmitProgress();
            }
        }
    }
}
