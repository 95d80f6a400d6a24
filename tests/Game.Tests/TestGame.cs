using System;
using System.IO;
using PlayFab;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as the host does, with its saved files (PlayerPrefs, the game server's accounts)
/// in a folder of the test's own, so that a test can also start it again over the same files.
/// </summary>
public static class TestGame
{
    public static void Start()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("RANDOM_SEED", "12345");
        PlayerPrefs.FilePath = Path.Combine(folder, "PlayerPrefs.json");
        PlayFabServer.FilePath = Path.Combine(folder, "PlayFabServer.json");
        Billing.Store.FilePath = Path.Combine(folder, "Store.json");
        Restart();
    }

    /// <summary>
    /// A new start of the program over the same saved files.
    /// </summary>
    public static void Restart()
    {
        Host.Start();
        PlayFabServer.Offline = false;
    }

    /// <summary>
    /// Starts a player whose day's mission is no longer new, so the play scene opens on the main menu.
    /// </summary>
    public static void StartOnTheMainMenu(int coins)
    {
        TestGame.Start();
        TestGame.Wait(6);
        PlayFabServer.Current.Coins = coins;
        PlayFabServer.Save();
        TestGame.Restart();
        TestGame.Wait(8);
    }

    public static void Wait(float seconds)
    {
        Host.Wait(seconds);
        Assert.Empty(Engine.errors);
    }

    public static string Show()
    {
        return Host.Show();
    }

    /// <summary>
    /// What the game prints while the action runs.
    /// </summary>
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }
}
