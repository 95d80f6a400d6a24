namespace SweetMeat
{
    /// <summary>
    /// Mission type names the client knows. A mission of type NONE shows no clock.
    /// </summary>
    public static class DailyMissionManager
    {
        public const string NONE = "NONE";
        public const string DISTANCE = "distance";
        public const string CHARACTER_DISTANCE = "characterDistance";
        public const string NO_LEGS_DISTANCE = "noLegsDistance";
        public const string AIR_DISTANCE = "airDistance";
        public const string RUNS = "runs";
        public const string ADRENALINE_SHOTS = "adrenalineShots";
    }
}
