namespace SweetMeat
{
    /// <summary>
    /// The game's single leaderboard of high scores on the social service.
    /// </summary>
    public static class Leaderboard
    {
        public static void ShowGlobalLeaderboard()
        {
            Backend.ShowScoreUI(AchievementsManager.GLOBAL_LEADERBOARD);
        }

        public static void SubmitScore(int score)
        {
            Backend.SubmitScore(score, AchievementsManager.GLOBAL_LEADERBOARD);
        }
    }
}
