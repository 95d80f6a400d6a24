/*
 * Plays runs to the end and checks what follows the runner's death: the result pushed to the
 * PlayFabServer account and shown on the menu, the adrenaline-shot revive, a chest offer paid even
 * when its video fails, and the order of the offers. Each test calls StartARun, which seeds the
 * account, presses play and lets three seconds pass. It then kills the runner and advances time
 * with TestGame.Wait before reading the screen dump from TestGame.Show. The static states list is
 * shared: RecordStates clears it and hooks Note into the play scene's state machine by reflection,
 * and only the last test reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayFab;
using SweetMeat;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Xunit;

public class AfterDeathTests
{
    /// <summary>
    /// Starts on the main menu a player who has finished the running tutorial and played enough
    /// runs for the adrenaline shot (or not), then starts a run.
    /// </summary>
    private static void StartARun(bool veteran)
    {
        // With veteran false the delegate changes nothing, so the account starts as a new
        // player's.
        TestGame.StartAgainWith(delegate (PlayFabServer.Account account)
        {
            if (veteran)
            {
                account.ReadOnlyData["RunningTutorialCompleted"] = "true";
                account.Statistics["historicRuns"] = 3;
            }
        });
        Assert.True(Host.Click("menu_main_playButton"));
        // Three seconds of play pass before the caller reads the runner, which is why the first
        // test can expect a score above zero.
        TestGame.Wait(3);
    }

    private static CharacterController Runner()
    {
        return Object.FindObjectOfType<CharacterController>();
    }

    private static List<string> states = new List<string>();

    /// <summary>
    /// From now on notes each state the play scene's machine enters (a state that another's Enter
    /// moves on from is noted after it).
    /// </summary>
    private static void RecordStates()
    {
        states.Clear();
        // The machine is reached by the controller's member name, so renaming stateMachine,
        // changedStateListeners or State breaks this only when the test runs.
        object machine = Wiring.Get(Object.FindObjectOfType<PlaySceneController>(), "stateMachine");
        PropertyInfo listeners = machine.GetType().GetProperty("changedStateListeners");
        // Note is closed over the machine's state type so that CreateDelegate can build a delegate
        // of exactly the listener property's type.
        MethodInfo note = typeof(AfterDeathTests).GetMethod("Note", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(machine.GetType().GetProperty("State").PropertyType);
        // Delegate.Combine appends Note to the listeners already there, so the game's own
        // listeners keep running.
        listeners.SetValue(machine, Delegate.Combine((Delegate)listeners.GetValue(machine), note.CreateDelegate(listeners.PropertyType)));
    }

    private static void Note<S>(S from, S to)
    {
        // Only the entered state's type name is kept; the state being left is ignored.
        states.Add(to.GetType().Name);
    }

    [Fact]
    public void TheEndOfARunPushesTheResultAndTheMenuShowsTheScoresAndTheServersCoins()
    {
        StartARun(false);
        PlayerGameplayStatus status = Object.FindObjectOfType<PlayerGameplayStatus>();
        int score = (int)status.ScaledDistance;
        int runCoins = status.Coins;
        Assert.True(score > 0);
        // Coins the server holds beyond the local count (granted elsewhere) come back with the result.
        PlayFabServer.Current.Coins += 100;
        Assert.True(Runner().Kill());
        TestGame.Wait(12);

        PlayFabServer.Account account = PlayFabServer.Current;
        // The account had no coins of its own before the extra 100, so a run that picked up 7
        // coins must leave 107 on the server.
        Assert.Equal(100 + runCoins, account.Coins);
        Assert.Equal(score, account.Statistics["HighScore"]);
        Assert.Equal(1, account.Statistics["historicRuns"]);
        Assert.Equal(account.Coins, Player.TweetCoins);
        Assert.Equal(score, Player.HighScore);
        Assert.True(File.Exists(ReplayRecorder.lastImageFullPath));
        string screen = TestGame.Show();
        Assert.Contains("menu_main_playButton [button]", screen);
        // The "000" format pads the score to three digits (42 shows as "042"), and the coin
        // counter below uses four (107 shows as "0107").
        Assert.Contains("menu_lastScoreContainer/counter: \"" + score.ToString("000") + "\"", screen);
        Assert.Contains("menu_bestScoreContainer/counter: \"" + score.ToString("000") + "\"", screen);
        Assert.Contains("Coins Container/counter: \"" + account.Coins.ToString("0000") + "\"", screen);
        Assert.Same(ReplayRecorder.Texture, Host.Find("menu_main_polaroid").GetComponent<RawImage>().texture);
        Assert.NotNull(ReplayRecorder.Texture);
    }

    [Fact]
    public void AcceptingTheAdrenalineShotRevivesTheRunnerWithAShieldAfterACountdown()
    {
        StartARun(true);
        float speed = (float)Wiring.Get(Runner(), "speed");
        Assert.True(Runner().Kill());
        // After 3.2 seconds the offer's accept button must already be on screen for the click to
        // succeed.
        TestGame.Wait(3.2f);
        Assert.True(Host.Click("gameplay_adrenalineShotAdOffer_acceptButton"));
        TestGame.Wait(1.5f);
        Assert.False(Runner().IsDead);
        Assert.True(Runner().IsImmune);
        Assert.Contains("gameplay_countdown: \"3\"", TestGame.Show());
        float x = Runner().transform.position.x;
        TestGame.Wait(2.5f);
        // More than three units covered in 2.5 seconds shows that the revived runner is moving
        // again.
        Assert.True(Runner().transform.position.x > x + 3);
        Assert.DoesNotContain("gameplay_countdown", TestGame.Show());
        // The speed eases up again from the start, and has run less than before the death.
        Assert.True((float)Wiring.Get(Runner(), "speed") < speed);
    }

    [Fact]
    public void ACaughtChestIsOfferedAndPaidEvenWhenItsVideoFails()
    {
        // FailVideos is static, so the finally block resets it even when an assert fails, and
        // later tests get working videos.
        MoPub.FailVideos = true;
        try
        {
            StartARun(false);
            // As the flying chest does when the runner touches it.
            Session.isChestCollected = true;
            Assert.True(Runner().Kill());
            TestGame.Wait(3.2f);
            int coins = PlayFabServer.Current.Coins;
            Assert.True(Host.Click("gameplay_chestAdOffer_acceptButton"));
            TestGame.Wait(1);
            Assert.Equal(coins + 50, PlayFabServer.Current.Coins);
            Assert.Equal(coins + 50, Player.TweetCoins);
            // The 50 coins are credited before any "50" is on screen; the chest shows them only
            // after three clicks.
            Assert.DoesNotContain("\"50\"", TestGame.Show());
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Host.Click("gameplay_chest"));
                TestGame.Wait(0.5f);
            }
            TestGame.Wait(1);
            Assert.Contains("gameplay_chest/textGroup/text: \"50\"", TestGame.Show());
        }
        finally
        {
            MoPub.FailVideos = false;
        }
    }

    [Fact]
    public void AfterADeathTheAdrenalineShotComesFirstThenTheChestThenTheInterstitialThenTheEnd()
    {
        StartARun(true);
        Session.isChestCollected = true;
        RecordStates();
        Assert.True(Runner().Kill());
        TestGame.Wait(3.2f);
        Assert.True(Host.Click("gameplay_adrenalineShotAdOffer_dismissButton"));
        TestGame.Wait(0.5f);
        Assert.True(Host.Click("gameplay_chestAdOffer_dismissButton"));
        TestGame.Wait(2);
        // DeadState entries are dropped because a state that moves on in its Enter is noted after
        // the next one, so only the order of the offers is compared.
        states.RemoveAll(s => s == "DeadState");
        Assert.Equal(new string[] { "AdrenalineShotAdOfferState", "ChestAdOfferState", "InterstitialAdState", "EndState" }, states);
    }
}
