using UnityEngine;

/// <summary>
/// The game's mix: which snapshot plays (REGULAR in menus, 1 during a run) and whether audio is
/// off. A persisted off or on is kept in PlayerPrefs.
/// </summary>
public static class AudioSnapshots
{
    public const int REGULAR = 0;
    const string MUTED_KEY = "audioMuted";

    private static bool muted = PlayerPrefs.GetInt(MUTED_KEY, 0) == 1;

    public static bool Muted
    {
        get { return muted; }
    }

    public static void SetSnapshot(int snapshot, float transitionTime)
    {
    }

    public static void TurnOn(float transitionTime, bool persist)
    {
        Set(false, persist);
    }

    public static void TurnOff(float transitionTime, bool persist)
    {
        Set(true, persist);
    }

    private static void Set(bool off, bool persist)
    {
        muted = off;
        if (persist)
        {
            PlayerPrefs.SetInt(MUTED_KEY, off ? 1 : 0);
        }
    }
}
