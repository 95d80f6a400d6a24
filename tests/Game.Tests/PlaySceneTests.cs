/*
 * Checks the play scene around its main menu: what it shows after the start, how Escape acts in
 * each place, that buttons survive a quick return, and the offline connection dialog retrying
 * until the server answers. Each test starts a new game through TestGame. The offline test sets
 * PlayFabServer.Offline before the startup wait and registers on Backend.failedConnectionListeners
 * to see the failure.
 */
using PlayFab;
using SweetMeat;
using UnityEngine;
using Xunit;

public class PlaySceneTests
{
    [Fact]
    public void AfterTheStartThePlaySceneOpensOnTheMainMenu()
    {
        TestGame.StartOnTheMainMenu(120);
        string screen = TestGame.Show();
        Assert.Contains("menu_main_playButton [button]", screen);
        // 120 coins show as "0120", and a new player's best score as "000".
        Assert.Contains("Coins Container/counter: \"0120\"", screen);
        Assert.Contains("menu_bestScoreContainer/counter: \"000\"", screen);
        Assert.Contains("menu_main_callToAction1/textRenderer", screen);
        Assert.Contains("menu_main_callToAction2/textRenderer", screen);
        Assert.False(Dialogs.DialogShow);
    }

    [Fact]
    public void EscapeAsksToQuitInTheMainMenuAndGoesBackEverywhereElse()
    {
        TestGame.StartOnTheMainMenu(0);
        Host.Key(KeyCode.Escape);
        TestGame.Wait(1);
        Assert.Contains("\"" + I18N.Dialogs.Get("exit") + "\"", TestGame.Show());
        // A second Escape closes the quit dialog and quits nothing.
        Host.Key(KeyCode.Escape);
        TestGame.Wait(1);
        Assert.False(Dialogs.DialogShow);

        Assert.True(Host.Click("menu_settingsButton"));
        TestGame.Wait(3);
        Assert.DoesNotContain("menu_main_playButton", TestGame.Show());
        // Outside the main menu, Escape goes back to it without asking anything.
        Host.Key(KeyCode.Escape);
        TestGame.Wait(3);
        Assert.False(Dialogs.DialogShow);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());

        Host.Key(KeyCode.Escape);
        TestGame.Wait(1);
        Assert.False(Host.Execute("click secondButton"));
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void ComingBackToTheMenuWhileItsButtonsLeaveKeepsThem()
    {
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click("menu_settingsButton"));
        // Escape comes half a second into leaving the menu, while its buttons are still on their
        // way out.
        TestGame.Wait(0.5f);
        Host.Key(KeyCode.Escape);
        TestGame.Wait(3);
        Assert.Contains("menu_main_achievementsButton [button]", TestGame.Show());
        Assert.True(Host.Click("menu_main_playButton"));
    }

    [Fact]
    public void OfflineTheFailedConnectionShowsItsDialogInThePlaySceneWhichRetriesUntilTheServerAnswers()
    {
        TestGame.Start();
        PlayFabServer.Offline = true;
        bool failed = false;
        Backend.failedConnectionListeners += () => failed = true;
        TestGame.Wait(8);
        Assert.True(failed);
        string error = "\"" + I18N.Dialogs.Get("connectionError", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\"";
        Assert.Contains(error, TestGame.Show());
        // The dialog's shadow takes the touch meant for the menu behind it.
        Assert.False(Host.Click("menu_main_playButton"));
        Assert.True(Host.Click("firstButton"));
        // A retry while still offline fails again and brings the same dialog back.
        TestGame.Wait(3);
        Assert.Contains(error, TestGame.Show());

        PlayFabServer.Offline = false;
        // Once the server answers, the next retry connects and the dialog closes.
        Assert.True(Host.Click("firstButton"));
        TestGame.Wait(3);
        Assert.True(Backend.IsConnected);
        Assert.False(Dialogs.DialogShow);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
    }
}
