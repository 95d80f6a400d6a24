/*
 * Tests of start-up against the game server emulated by PlayFabServer: sign in and data load, the
 * preloader on a new load, a failed login script or catalog read, and a server that needs a newer
 * build. TestGame.Start gives each start fresh files, while Restart reuses them. Account edits
 * saved with PlayFabServer.Save are therefore what the next start reads.
 */
using System.Reflection;
using PlayFab;
using SweetMeat;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartSignsInLoadsThePlayersDataAndHandsOverToThePlayScene()
    {
        // The first start creates the account; the test then writes coins and a high score to it
        // and saves them for the restart.
        TestGame.Start();
        TestGame.Wait(5);
        Assert.True(Backend.IsConnected);
        PlayFabServer.Account account = PlayFabServer.Current;
        account.Coins = 250;
        account.Statistics["HighScore"] = 42;
        PlayFabServer.Save();

        TestGame.Restart();
        TestGame.Wait(2);
        // Two seconds after the restart the preloader is still loaded. By six seconds the data is
        // in and the play scene has replaced the preloader.
        Assert.True(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        TestGame.Wait(4);
        Assert.True(Backend.IsConnected);
        Assert.Equal(250, Player.TweetCoins);
        Assert.Equal(42, Player.HighScore);
        // One character for each catalog entry.
        Assert.Equal(PlayFabServer.Catalog.Count, Game.Characters.Count);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Play Scene").isLoaded);

        // A new load goes through the preloader again, one load at a time, and it holds for its
        // three seconds.
        Assert.True(Scenes.Load("Play Scene"));
        // A second load while one is under way is refused.
        Assert.False(Scenes.Load("Play Scene"));
        int preloader = 0;
        // 480 steps, eight seconds at 60 steps a second, counting the steps on which the preloader
        // is loaded. At least 180 steps means it held for three seconds.
        for (int i = 0; i < 8 * 60; i++)
        {
            Host.Step();
            preloader += SceneManager.GetSceneByName("Preloader Scene").isLoaded ? 1 : 0;
        }
        Assert.True(preloader >= 3 * 60);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Play Scene").isLoaded);
    }

    [Fact]
    public void AFailedLoginScriptOrCatalogReportsTheFailedConnection()
    {
        TestGame.Start();
        bool failed = false;
        // The listener only sets the flag checked after the failure.
        Backend.failedConnectionListeners += () => failed = true;
        // The server goes away between the login and its login script.
        for (int i = 0; i < 600 && !TestGame.Printed(Host.Step).Contains("[PlayFab] Login: ok"); i++)
        {
        }
        // Printed(Host.Step) captures each frame's output, and stepping stops, within 600 steps,
        // on the frame that prints the login's ok. Going offline right then makes the next request
        // fail.
        PlayFabServer.Offline = true;
        TestGame.Wait(1);
        Assert.True(failed);

        // A new start on fresh files, with the flag cleared and a listener added again.
        TestGame.Start();
        failed = false;
        Backend.failedConnectionListeners += () => failed = true;
        // The catalog alone cannot be read.
        for (int i = 0; i < 600 && !TestGame.Printed(Host.Step).Contains("[PlayFab] GetTitleData: ok"); i++)
        {
        }
        // Once title data is read, the private static catalog field is cleared through reflection,
        // so the catalog request finds nothing.
        typeof(PlayFabServer).GetField("catalog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        TestGame.Wait(2);
        Assert.True(failed);
        Assert.False(Backend.IsConnected);
    }

    [Fact]
    public void AServerThatNeedsANewerBuildShowsTheUpdateDialogAndLoadsNothingMore()
    {
        TestGame.Start();
        // Set right after the start, before the backend reads title data. The check then leaves
        // the game unconnected, shows the update dialog and keeps the preloader.
        PlayFabServer.TitleData["minBuildRequired"] = "50";
        TestGame.Wait(6);
        Assert.False(Backend.IsConnected);
        Assert.True(Dialogs.DialogShow);
        Assert.Contains(I18N.Dialogs.Get("buildNotSupported", I18NBundle.CaseType.FIRST_LETTER_UPPER), TestGame.Show());
        Assert.True(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
    }
}
