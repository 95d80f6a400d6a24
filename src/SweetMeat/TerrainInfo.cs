namespace SweetMeat
{
    /// <summary>
    /// Terrain generation settings from the title data, in meters and seconds.
    /// </summary>
    public class TerrainInfo
    {
        public float FrequencyInMeters = 100f;
        public float MaxDifficultyInMeters = 1000f;
        public float RestTimeInSeconds = 3f;
        public float ThreatsFrequencyInMeters = 300f;
        public float FirstThreatPositionInMeters = 150f;
    }
}
