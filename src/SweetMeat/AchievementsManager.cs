namespace SweetMeat
{
    /// <summary>
    /// Ids of the achievements and the leaderboard as registered with the social service.
    /// </summary>
    public static class AchievementsManager
    {
        public const string COMPLETE_TUTORIAL = "achievement_complete_tutorial";
        public const string DIE_10_TIMES = "achievement_die_10_times";
        public const string DIE_100_TIMES = "achievement_die_100_times";
        public const string DIE_WITHOUT_LIMBS = "achievement_die_without_limbs";
        public const string REST_IN_PEACE = "achievement_rest_in_peace";
        public const string GLOBAL_LEADERBOARD = "leaderboard_global";
    }
}
