/*
 * Tests of the run itself. Play restarts a player with the running tutorial done or not. When
 * given a chunk name, it replaces the game's easy chunk list with that one prefab and empties the
 * medium and hard lists before the game loads them, so every chunk laid is the same. Tests then
 * drive the game frame by frame with Host.Step, Tap, Hold and the touch state, and read the
 * runner's position, state machines and body parts. RunTo, Peak and PlaySceneState step to a
 * distance, measure a jump's highest point and read the play scene's current state.
 */
using System.Collections.Generic;
using PlayFab;
using Spine.Unity;
using SweetMeat;
using UnityEngine;
using Xunit;

public class RunTests
{
    /// <summary>
    /// Set by Play; every test calls Play before using it.
    /// </summary>
    private CharacterController runner;

    /// <summary>
    /// Starts a player on the main menu and presses play. With a chunk name, the run is laid with that
    /// chunk only (a floor and, 12 m in, its coin or obstacle), as the game's chunk lists are.
    /// </summary>
    private void Play(bool tutorialDone, string chunk)
    {
        TestGame.StartAgainWith(delegate (PlayFabServer.Account account)
        {
            account.ReadOnlyData["RunningTutorialCompleted"] = tutorialDone ? "true" : "false";
        }, delegate
        {
            if (chunk != null)
            {
                // Runs in beforeLoad, after the restart and before the wait in which the game
                // loads its data, so the run lays only this chunk.
                Game.easyChunks = new List<GameObject> { Resources.Load<GameObject>("Chunks/" + chunk) };
                Game.mediumChunks = new List<GameObject>();
                Game.hardChunks = new List<GameObject>();
            }
        });
        // Found before play is pressed, so X reads this runner from the first frame.
        runner = Host.Find("Character").GetComponent<CharacterController>();
        Assert.True(Host.Click("menu_main_playButton"));
    }

    private float X
    {
        get { return runner.transform.position.x; }
    }

    private void RunTo(float x)
    {
        // Also stops when the runner dies, so a death before x ends the stepping and the test's
        // own asserts decide. Any error the engine logged fails the test.
        while (X < x && !runner.IsDead)
        {
            Host.Step();
        }
        Assert.Empty(Engine.errors);
    }

    /// <summary>
    /// The highest the runner gets from leaving the floor until it is back on it.
    /// </summary>
    private float Peak()
    {
        float peak = 0;
        bool left = false;
        // Up to 600 steps. The loop ends on the first step the runner is on the floor again after
        // having left it; left stays true once set.
        for (int i = 0; i < 600 && !(left && runner.IsOnFloor); i++)
        {
            left = left || !runner.IsOnFloor;
            peak = Mathf.Max(peak, runner.transform.position.y);
            Host.Step();
        }
        // Fails if, within the 600 steps, the runner never left the floor or never landed again.
        Assert.True(left && runner.IsOnFloor);
        return peak;
    }

    private string PlaySceneState()
    {
        object machine = Wiring.Get(Object.FindObjectOfType<PlaySceneController>(), "stateMachine");
        // The runtime type name of the state machine's State property, such as "DeadState".
        return machine.GetType().GetProperty("State").GetValue(machine).GetType().Name;
    }

    [Fact]
    public void TheRunnerStartsAfterHalfASecondTheCounterFollowsTheDistanceAndPauseStopsIt()
    {
        Play(true, "easy-2");
        // At 0.4 s the runner has not moved yet; it starts at half a second.
        TestGame.Wait(0.4f);
        Assert.Equal(0f, X);
        TestGame.Wait(3);
        Assert.True(runner.MovementStateMachine.IsInState(CharacterController.ON_GROUND_STATE));
        PlayerGameplayStatus status = Object.FindObjectOfType<PlayerGameplayStatus>();
        float distance = status.ScaledDistance;
        Assert.True(distance > 10);
        // The score shows the distance cut to a whole number and padded to three digits, so 12.7
        // reads "012".
        Assert.Contains("gameplay_scoreContainer/counter: \"" + ((int)distance).ToString("000") + "\"", TestGame.Show());
        TestGame.Wait(2);
        Assert.True(status.ScaledDistance > distance + 10);

        // Pausing freezes the distance and shows the tweet feed. Escape resumes the run and hides
        // the feed again.
        Assert.True(Host.Click("gameplay_pause"));
        distance = status.ScaledDistance;
        TestGame.Wait(2);
        Assert.Equal(distance, status.ScaledDistance);
        Assert.Contains("twitterFeed/contentObj/tweet(Clone)/text", TestGame.Show());
        Host.Key(KeyCode.Escape);
        TestGame.Wait(1);
        Assert.True(status.ScaledDistance > distance);
        Assert.DoesNotContain("twitterFeed/contentObj/tweet(Clone)/text", TestGame.Show());
    }

    [Fact]
    public void ATapJumpsOffTheFloorAndBackAndHoldingJumpsHigher()
    {
        Play(true, "start-1");
        TestGame.Wait(2);
        Host.Tap();
        Assert.True(runner.MovementStateMachine.IsInState(CharacterController.JUMP_STATE));
        float jump = Peak();
        Assert.True(jump > 3);
        TestGame.Wait(0.5f);
        Assert.True(runner.MovementStateMachine.IsInState(CharacterController.ON_GROUND_STATE));

        // The touch is held for one step and through the whole of Peak, so the jump is held until
        // landing. It must reach more than 1.5 times the tapped jump.
        UnityEngine.Input.SetTouch(true);
        Host.Step();
        float longJump = Peak();
        UnityEngine.Input.SetTouch(false);
        Assert.True(longJump > jump * 1.5f);
    }

    [Fact]
    public void ACoinTouchedIsCountedAndFliesToTheCoinCounter()
    {
        // The coin total is read before the run, so the check after the coin counts just that one
        // coin.
        Play(true, "easy-1");
        int coins = Player.TweetCoins;
        RunTo(30);
        PlayerGameplayStatus status = Object.FindObjectOfType<PlayerGameplayStatus>();
        Assert.Equal(0, status.Coins);
        // The coin is picked up between x 30 and 34: none counted at 30, one at 34.
        RunTo(34);
        Assert.Equal(1, status.Coins);
        // After a second, the coin flying to the counter is added to the player's total, and the
        // counter pads it to four digits.
        TestGame.Wait(1);
        Assert.Equal(coins + 1, Player.TweetCoins);
        Assert.Equal((coins + 1).ToString("0000"), Host.Find("Coins Container").GetComponent<CoinCounter>().counter.text);
    }

    [Fact]
    public void ATrapTakesTheLegsAndTheRunnerGoesOnWithoutThem()
    {
        // The trap takes both legs. The body state and the animation switch to running without
        // legs, and the runner keeps going past 36.
        Play(true, "medium-1");
        RunTo(34);
        Assert.False(runner.BodyPartsActive[Ragdoll.LEFT_LEG]);
        Assert.False(runner.BodyPartsActive[Ragdoll.RIGHT_LEG]);
        Assert.True(runner.BodyStateMachine.IsInState(CharacterController.NO_LEGS_STATE));
        Assert.Equal("running-no-legs", runner.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name);
        Assert.False(runner.IsDead);
        TestGame.Wait(1);
        Assert.True(X > 36);
    }

    [Fact]
    public void AHitOnTheHeadKillsAndThePlaySceneGoesToDead()
    {
        // The hit removes the lower head but leaves the legs. The killer is recorded as "saw", and
        // half a second later the play scene is in its dead state.
        Play(true, "hard-1");
        RunTo(40);
        Assert.True(runner.IsDead);
        Assert.False(runner.BodyPartsActive[Ragdoll.LOWER_HEAD]);
        Assert.True(runner.BodyPartsActive[Ragdoll.LEFT_LEG]);
        Assert.Equal("saw", Session.killerObstacle);
        TestGame.Wait(0.5f);
        Assert.Equal("DeadState", PlaySceneState());
    }

    [Fact]
    public void TheFirstRunShowsTheJumpHintsAndMarksTheTutorialDoneOnTheServer()
    {
        // No chunk is given, so the game's own chunk lists are used.
        Play(false, null);
        RunTo(24);
        // The first hint asks for a tap. At 80 the second asks for a hold, met by a 0.4 s hold,
        // and the runner must still be alive at 120.
        Assert.Contains("tapLabelGO: \"" + I18N.UI.Get("tapTutorial", I18NBundle.CaseType.ALL_UPPER) + "\"", TestGame.Show());
        Host.Tap();
        RunTo(80);
        Assert.Contains("tapLabelGO: \"" + I18N.UI.Get("holdTutorial", I18NBundle.CaseType.ALL_UPPER) + "\"", TestGame.Show());
        Host.Hold(0.4f);
        RunTo(120);
        Assert.False(runner.IsDead);
        // A second later the tutorial is marked done both for the player and on the server.
        TestGame.Wait(1);
        Assert.True(Player.RunningTutorialDone);
        Assert.Equal("true", PlayFabServer.Current.ReadOnlyData["RunningTutorialCompleted"]);
    }
}
