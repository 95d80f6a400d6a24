/*
 * Checks the daily mission flow: the pop-up after the start, completion by a run, a reward paid
 * once despite failed claims, and an expired mission replaced by a new one.
 * StartWithADistanceMission writes a one-mission DailyMissions entry right after TestGame.Start,
 * before the eight-second wait after which the tests expect the pop-up. WaitFor polls the screen
 * dump every half second. The tests change the server's mission, coins, offline flag and clock,
 * and through reflection its private scripts table, whose claim script is restored in a finally
 * block.
 */
using System;
using System.Collections;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PlayFab;
using SweetMeat;
using Xunit;

public class DailyMissionTests
{
    const string POPUP = "menu_dailyMissionPopUp/";

    /// <summary>
    /// Starts a new player whose day's mission is to run that many meters for 100 coins.
    /// </summary>
    static void StartWithADistanceMission(int objective)
    {
        TestGame.Start();
        // The objective is spliced into the text as a number, so 20 gives Objective:20, with a
        // fixed reward of 100.
        PlayFabServer.TitleData["DailyMissions"] = "[{Type:'distance',Statistic:'missionDistance',Objective:" + objective + ",Reward:100}]";
        TestGame.Wait(8);
    }

    /// <summary>
    /// Waits up to that many seconds for the text to be on screen.
    /// </summary>
    static bool WaitFor(string text, float seconds)
    {
        // For 10 seconds the screen is checked 20 times, at 0, 0.5 and so on up to 9.5 seconds.
        // The last half-second wait is not followed by a check before false is returned.
        for (float t = 0; t < seconds; t += 0.5f)
        {
            if (TestGame.Show().Contains(text))
            {
                return true;
            }
            TestGame.Wait(0.5f);
        }
        return false;
    }

    [Fact]
    public void TheDaysMissionShowsAfterTheStartAndARunThatCoversItsDistanceCompletesIt()
    {
        StartWithADistanceMission(20);
        string screen = TestGame.Show();
        Assert.Contains(POPUP + "popupName: \"" + I18N.DailyMissions.Get("distance-name") + "\"", screen);
        Assert.Contains(POPUP + "popupDescription: \"Run 20 m in total\"", screen);
        Assert.Contains(POPUP + "popupProgress: \"0/20 m\"", screen);
        Assert.Contains(POPUP + "popupReward: \"Reward: 100 coins\"", screen);
        Assert.True(Host.Click("menu_dailyMissionPopUpCloseButton"));
        TestGame.Wait(2);
        Assert.Contains("menu_dailyMissionClock/clockTime", TestGame.Show());

        Assert.True(Host.Click("menu_main_playButton"));
        Assert.True(WaitFor("gameplay_dailyMissionAnoucement/annoucementText", 10));
        Assert.True(PlayFabServer.Current.Mission.Completed);
        Assert.True(PlayFabServer.Current.Statistics["missionDistance"] >= 20);

        // After the run the completed mission opens the pop-up, whose button claims the reward.
        Assert.True(WaitFor(POPUP + "popupTime: \"" + I18N.DailyMissions.Get("claim") + "\"", 30));
        // Once the mission is ready to claim, the pop-up no longer shows its progress.
        Assert.DoesNotContain(POPUP + "popupProgress", TestGame.Show());
    }

    [Fact]
    public void TheRewardOfACompletedMissionIsPaidOnceAndItsPopUpStaysUntilThen()
    {
        StartWithADistanceMission(20);
        PlayFabServer.Current.Mission.Completed = true;
        PlayFabServer.Current.Coins = 5;
        // Saving stores the completed mission and the 5 coins so that the restarts below start
        // from them.
        PlayFabServer.Save();
        // A claim that the server drops, or whose script fails, shows the error and leaves the
        // reward for later.
        IDictionary scripts = (IDictionary)typeof(PlayFabServer).GetField("scripts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        object claim = scripts["OnClaimDailyMission"];
        for (int i = 0; i < 2; i++)
        {
            TestGame.Restart();
            TestGame.Wait(8);
            Assert.True(Host.Click("menu_dailyMissionPopUpCloseButton"));
            TestGame.Wait(4);
            Assert.True(Host.Click("menu_dailyMissionPopUp"));
            // The first round fails by being offline; the second is online, but its claim script
            // throws.
            PlayFabServer.Offline = i == 0;
            scripts["OnClaimDailyMission"] = i == 0 ? claim : new Func<PlayFabServer.Account, JObject, object>((a, p) => { throw new InvalidOperationException("no mission"); });
            try
            {
                TestGame.Wait(2);
            }
            finally
            {
                // The real claim script goes back in even if the wait fails, so the last claim and
                // other tests use it.
                scripts["OnClaimDailyMission"] = claim;
            }
            Assert.Contains("\"" + I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\"", TestGame.Show());
            Assert.True(Host.Click("firstButton"));
            TestGame.Wait(3);
            Assert.Contains("menu_main_playButton [button]", TestGame.Show());
            // Both failures leave the mission unclaimed, so the reward is still owed at the next
            // start.
            Assert.False(PlayFabServer.Current.Mission.Claimed);
        }
        TestGame.Restart();
        TestGame.Wait(8);
        // The first pop-up's close button opens it again, without that button, until claimed.
        Assert.True(Host.Click("menu_dailyMissionPopUpCloseButton"));
        TestGame.Wait(4);
        string popUp = TestGame.Show();
        Assert.Contains(POPUP + "popupTime: \"" + I18N.DailyMissions.Get("claim") + "\"", popUp);
        Assert.DoesNotContain("menu_dailyMissionPopUpCloseButton", popUp);
        Assert.True(Host.Click("menu_dailyMissionPopUp"));
        TestGame.Wait(2);
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.Contains("menu_coin_box/textGroup/text: \"100\"", TestGame.Show());
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        // The 5 saved coins plus the 100 reward give 105, which the four-digit counter shows as
        // "0105".
        Assert.Contains("Coins Container/counter: \"0105\"", TestGame.Show());
        Assert.True(PlayFabServer.Current.Mission.Claimed);

        TestGame.Restart();
        TestGame.Wait(8);
        string screen = TestGame.Show();
        Assert.Contains("menu_main_playButton [button]", screen);
        // Once claimed, the mission opens no pop-up at the next start.
        Assert.DoesNotContain(POPUP, screen);
    }

    [Fact]
    public void AnExpiredMissionLeavesThePopUpAndTheServerGivesANewOne()
    {
        StartWithADistanceMission(20);
        // The mission ran out a minute ago but is still marked new, and it is saved so the
        // restarted game sees it.
        PlayFabServer.Current.Mission.Deadline = DateTime.UtcNow.AddMinutes(-1);
        PlayFabServer.Current.Mission.IsNew = true;
        PlayFabServer.Save();
        TestGame.Restart();
        // The server's clock is behind: it still hands out the mission that has run out here.
        PlayFabServer.ClockOffset = TimeSpan.FromHours(-1);
        TestGame.Wait(8);
        string screen = TestGame.Show();
        Assert.Contains("menu_main_playButton [button]", screen);
        Assert.DoesNotContain(POPUP, screen);
        // The expired mission shows neither its pop-up nor its clock, even though the server still
        // hands it out.
        Assert.DoesNotContain("menu_dailyMissionClock", screen);

        TestGame.Restart();
        TestGame.Wait(8);
        // At the second restart the server has issued a mission that has not run out, and its
        // progress starts at 0.
        Assert.True(PlayFabServer.Current.Mission.Deadline > DateTime.UtcNow);
        Assert.Contains(POPUP + "popupProgress: \"0/", TestGame.Show());
    }
}
