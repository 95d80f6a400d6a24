using System;
using System.IO;
using PlayFab;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as the host does, with its saved files (PlayerPrefs, the game server's accounts)
/// in a folder of the test's own, so that a test can also start it again over the same files.
/// </summary>
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
    /// Starts a new player, lets edit change what is saved (the game server's account, PlayerPrefs),
    /// then starts the program again over it: the day's mission is no longer new, so the play scene
    /// opens on the main menu. beforeLoad runs at the new start before the game loads its data.
    /// </summary>
    public static void StartAgainWith(Action<PlayFabServer.Account> edit, Action beforeLoad = null)
    {
        Start();
        Wait(6);
        edit(PlayFabServer.Current);
        PlayFabServer.Save();
        Restart();
        if (beforeLoad != null)
        {
            beforeLoad();
        }
        Wait(8);
    }

    public static void StartOnTheMainMenu(int coins)
    {
        StartAgainWith(delegate (PlayFabServer.Account account) { account.Coins = coins; });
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
    /// The menu's banner that shows the call to action of that name (Call To Actions/Config), or null.
    /// </summary>
    public static string Banner(string name)
    {
        for (int i = 1; i <= 2; i++)
        {
            CallToAction shown = Host.Find("menu_main_callToAction" + i).GetComponent<CallToActionController>().debugCallToAction;
            if (shown != null && shown.name == name)
            {
                return "menu_main_callToAction" + i;
            }
        }
        return null;
    }

    public static string BannerText(string banner)
    {
        return Host.Find(banner).GetComponent<CallToActionController>().textRenderer.text;
    }

    /// <summary>
    /// Enters the main menu again (the settings, then back) until that call to action shows: the
    /// second banner is drawn at random.
    /// </summary>
    public static string MenuWithBanner(string name)
    {
        for (int i = 0; i < 30 && Banner(name) == null; i++)
        {
            BackToTheMenu();
        }
        return Banner(name);
    }

    public static void BackToTheMenu()
    {
        Assert.True(Host.Click("menu_settingsButton"));
        Wait(3);
        Assert.True(Host.Click("menu_backButton"));
        Wait(3);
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
