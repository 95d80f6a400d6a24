/*
 * Tests of the Twitter features: linking the handle from the settings button, logging out, a
 * failed login, the tweet feed, tweets that turn into threats during the run, and the share
 * banners after a death. A login yields Twitter.SampleUserName, and tweets are read from the file
 * at Twitter.TweetsPath. Helpers restart a player with given tweets, threat spacing on the terrain
 * and account edits. Twitter.TweetsPath and Twitter.FailLogin are static, and every test that
 * changes them restores them in finally.
 */
using System.Collections.Generic;
using Fabric.Twitter;
using PlayFab;
using SweetMeat;
using UnityEngine;
using Xunit;

public class TwitterTests
{
    /// <summary>
    /// The button's label as Show prints it, in double quotes.
    /// </summary>
    static string LogInText
    {
        get { return "\"" + I18N.UI.Get("logIn", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\""; }
    }

    static string LogOutText
    {
        get { return "\"" + I18N.UI.Get("logOut", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\""; }
    }

    /// <summary>
    /// Opens the settings and taps the session button, which logs in when logged out and logs out
    /// when logged in.
    /// </summary>
    static void ClickTwitterSessionButton()
    {
        Assert.True(Host.Click("menu_settingsButton"));
        TestGame.Wait(3);
        Assert.True(Host.Click("menu_settings_button01"));
        TestGame.Wait(2);
    }

    [Fact]
    public void LoginLinksTheHandleAndTheNextStartSignsInWithIt()
    {
        TestGame.StartOnTheMainMenu(0);
        string playFabId = PlayFabServer.Current.PlayFabId;
        ClickTwitterSessionButton();
        // After the login, the button offers to log out, and the handle is stored as the account's
        // custom id and in PlayerPrefs.
        Assert.Contains("menu_settings_button01/buttonText: " + LogOutText, TestGame.Show());
        Assert.Equal(Twitter.SampleUserName, PlayFabServer.Current.CustomId);
        Assert.Equal(Twitter.SampleUserName, PlayerPrefs.GetString("customID"));

        // Without the custom id this device would now get a new account.
        PlayFabServer.Current.DeviceId = null;
        // Saved so that the restart reads the account without its device id.
        PlayFabServer.Save();
        TestGame.Restart();
        TestGame.Wait(8);
        Assert.True(Backend.IsConnected);
        // The start signs in through the stored custom id and reaches the same account.
        Assert.Equal(playFabId, PlayFabServer.Current.PlayFabId);
        Assert.True(Host.Click("menu_settingsButton"));
        TestGame.Wait(3);
        Assert.Contains("menu_settings_button01/buttonText: " + LogOutText, TestGame.Show());
    }

    [Fact]
    public void LoginMergesThisDevicesAccountIntoTheOneThatHasTheHandle()
    {
        TestGame.StartOnTheMainMenu(0);
        string twitterAccount = PlayFabServer.Current.PlayFabId;
        ClickTwitterSessionButton();
        Assert.Equal(Twitter.SampleUserName, PlayFabServer.Current.CustomId);

        // Another device with coins of its own.
        PlayFabServer.Current.DeviceId = "another device";
        // The handle's account now belongs to another device id. PlayerPrefs is cleared, so this
        // device starts with no custom id and gets a new account.
        PlayFabServer.Save();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        TestGame.Restart();
        TestGame.Wait(8);
        Assert.NotEqual(twitterAccount, PlayFabServer.Current.PlayFabId);
        // The new account is given 70 coins before it is linked.
        PlayFabServer.Current.Coins = 70;
        Host.Key(KeyCode.Escape);
        TestGame.Wait(2);
        ClickTwitterSessionButton();
        // Linking carries the new account's 70 coins to the handle's account, and this device's id
        // now points to that account.
        Assert.Equal(70, PlayFabServer.FindAccount(twitterAccount).Coins);
        Assert.Equal(twitterAccount, PlayFabServer.Accounts.Find(a => a.DeviceId == SystemInfo.deviceUniqueIdentifier).PlayFabId);
    }

    [Fact]
    public void LogOutForgetsTheHandle()
    {
        TestGame.StartOnTheMainMenu(0);
        ClickTwitterSessionButton();
        Assert.True(PlayerPrefs.HasKey("customID"));
        // Tapping the button again logs out.
        Assert.True(Host.Click("menu_settings_button01"));
        TestGame.Wait(1);
        Assert.Contains("menu_settings_button01/buttonText: " + LogInText, TestGame.Show());
        Assert.False(PlayerPrefs.HasKey("customID"));
        Assert.Null(Twitter.Session);
    }

    [Fact]
    public void AFailedLoginShowsTheErrorDialog()
    {
        TestGame.StartOnTheMainMenu(0);
        // The login fails only for this one tap; finally resets the flag before any asserts.
        Twitter.FailLogin = true;
        try
        {
            ClickTwitterSessionButton();
        }
        finally
        {
            Twitter.FailLogin = false;
        }
        string screen = TestGame.Show();
        Assert.Contains("\"" + I18N.Dialogs.Get("twitterLoginError", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\"", screen);
        Assert.Contains("menu_settings_button01/buttonText: " + LogInText, screen);
        Assert.False(PlayerPrefs.HasKey("customID"));

        // The next login that works links the handle once.
        int logins = 0;
        // Counts successful connections from this point, so the retry must link exactly once.
        Backend.twitterSuccessfulConnectionListeners += () => logins++;
        Assert.True(Host.Click("firstButton"));
        TestGame.Wait(1);
        Assert.True(Host.Click("menu_settings_button01"));
        TestGame.Wait(2);
        Assert.Equal(1, logins);
        Assert.Equal(Twitter.SampleUserName, PlayFabServer.Current.CustomId);
    }

    [Fact]
    public void TheFeedListsTheTweetsNewestOnTopAndTheTutorialShowsOnce()
    {
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click("menu_main_twitterButton"));
        TestGame.Wait(2);
        string screen = TestGame.Show();
        // The tutorial overlay shows on the first visit. In the dump, the newer tweet's screen
        // name comes before the older one's, and hashtags are colored inside the text.
        Assert.Contains("menu_twitterTutorialCanvasGroup [button]", screen);
        int newest = screen.IndexOf("@ritaruns</color>\"");
        Assert.True(newest > 0 && newest < screen.IndexOf("@farmerjoe</color>\""));
        Assert.Contains("one more run <color=#0001DBFF>#knight</color> <color=#0001DBFF>#halfgravity</color>\"", screen);
        Assert.DoesNotContain("New personal best", screen);

        // A new tweet goes on top and the oldest row leaves (the feed holds 10).
        string path = Twitter.TweetsPath;
        string file = System.IO.Path.GetTempFileName();
        // Copies the sample file with a new tweet in front. TrimStart and Substring(1) drop the
        // array's opening bracket, so the new object and a comma go before the rest of the list.
        System.IO.File.WriteAllText(file, "[{ \"id\": \"2000\", \"name\": \"New One\", \"screenName\": \"newone\", \"text\": \"Here it comes #anvil\" }," + System.IO.File.ReadAllText(path).TrimStart().Substring(1));
        Twitter.TweetsPath = file;
        try
        {
            // The feed is fetched while the path points at the copy, and the path is restored
            // whatever happens.
            Backend.ForceTweetsFetch();
        }
        finally
        {
            Twitter.TweetsPath = path;
        }
        TestGame.Wait(1);
        screen = TestGame.Show();
        Assert.True(screen.IndexOf("@newone</color>\"") < screen.IndexOf("@ritaruns</color>\""));
        // With the new tweet on top, the oldest row leaves the feed.
        Assert.DoesNotContain("@nightowl", screen);

        // Once dismissed, the tutorial stays away on the next visit to the feed.
        Assert.True(Host.Click("menu_twitterTutorialCanvasGroup"));
        TestGame.Wait(2);
        Assert.DoesNotContain("menu_twitterTutorialCanvasGroup", TestGame.Show());
        Assert.True(Host.Click("menu_backButton"));
        TestGame.Wait(3);
        Assert.True(Host.Click("menu_main_twitterButton"));
        TestGame.Wait(2);
        Assert.DoesNotContain("menu_twitterTutorialCanvasGroup", TestGame.Show());
    }

    /// <summary>
    /// A player past the running tutorial, on easy terrain all along, the first threat after 20 m.
    /// The tweets, when given, replace the sample feed (newest first); edit changes the account too.
    /// </summary>
    static void StartARunnerWithThreatsEvery(int meters, string tweets = null, System.Action<PlayFabServer.Account> edit = null)
    {
        // The feed file is replaced before the start and the original path is put back after it,
        // even if the start fails.
        string path = Twitter.TweetsPath;
        if (tweets != null)
        {
            Twitter.TweetsPath = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(Twitter.TweetsPath, tweets);
        }
        try
        {
            TestGame.StartAgainWith(delegate (PlayFabServer.Account account)
            {
                account.ReadOnlyData["RunningTutorialCompleted"] = "true";
                if (edit != null)
                {
                    edit(account);
                }
            }, delegate
            {
                // Difficulty frequencies of 100000 m keep the terrain easy for the whole run, and
                // threats come every given number of meters, the first at 20 m.
                PlayFabServer.TitleData["TerrainInfo"] = "{\"FrequencyInMeters\":100000,\"MaxDifficultyInMeters\":100000,\"RestTimeInSeconds\":3,\"ThreatsFrequencyInMeters\":" + meters + ",\"FirstThreatPositionInMeters\":20}";
            });
        }
        finally
        {
            Twitter.TweetsPath = path;
        }
    }

    [Fact]
    public void ATweetsHashtagBecomesAThreatThatActsAndEndsAtTheBillboard()
    {
        // The feed holds just this one tweet, so it is the only one the threat can take.
        StartARunnerWithThreatsEvery(300, "[{ \"id\": \"1\", \"name\": \"N\", \"screenName\": \"n\", \"text\": \"Still can't sleep #halfgravity\" }]");
        // Shows the next tweet in the queue without taking it.
        Tweet tweet = Backend.PeekTweet();
        Assert.Equal("n", tweet.screenName);
        Vector2 gravity = Physics2D.gravity;
        Assert.True(Host.Click("menu_main_playButton"));

        TestGame.Wait(8);
        Assert.Contains("tweetDisplayObj/textObj: \"Still can't sleep", TestGame.Show());
        // The threat carries the tweet shown on the billboard.
        Threat threat = Threats.HALF_GRAVITY_THREAT;
        Assert.Same(tweet, threat.Tweet);
        TestGame.Wait(3);
        Assert.Equal(Threat.State.ACTIVE, threat.CurrentState);
        // While active, the threat halves gravity.
        Assert.Equal(gravity * 0.5f, Physics2D.gravity);

        // It lasts 20 s, then ends when the billboard passes, with the runner still running.
        TestGame.Wait(18);
        Assert.Equal(Threat.State.ACTIVE, threat.CurrentState);
        // At most 20 waits of half a second, ending as soon as the threat leaves its active state.
        for (int i = 0; i < 20 && threat.CurrentState == Threat.State.ACTIVE; i++)
        {
            TestGame.Wait(0.5f);
        }
        Assert.Equal(Threat.State.INACTIVE, threat.CurrentState);
        Assert.True(Session.isRunning);
        Assert.Equal(gravity, Physics2D.gravity);
        // The end restores gravity, and the used tweet has left the head of the queue.
        Assert.NotSame(tweet, Backend.PeekTweet());
    }

    [Fact]
    public void TheKnightLaysOneChunkAndItsTweetMakesWayForTheNextThreat()
    {
        // The source lists the newest first: the knight's tweet is queued before the anvil's.
        StartARunnerWithThreatsEvery(40, "[{ \"id\": \"2\", \"name\": \"A\", \"screenName\": \"a\", \"text\": \"#anvil\" }, { \"id\": \"1\", \"name\": \"K\", \"screenName\": \"k\", \"text\": \"#knight\" }]");
        // The knight's tweet comes first, as the comment above explains.
        Tweet knight = Backend.PeekTweet();
        Assert.Equal("k", knight.screenName);
        Assert.True(Host.Click("menu_main_playButton"));

        // The runner jumps the hazards of the knight's chunk and of the billboard, 12 m into each.
        Transform runner = Host.Find("Character").transform;
        // The builder's private list of laid chunks, read through Wiring and checked on every
        // step.
        List<Chunk> laid = (List<Chunk>)Wiring.Get(Object.FindObjectOfType<TerrainBuilder>(), "chunks");
        HashSet<float> chunks = new HashSet<float>();
        List<float> jumps = new List<float>();
        int knightChunks = 0;
        // At most 3600 steps, one minute at 60 a second. The loop ends once the anvil threat holds
        // the tweet from "a".
        for (int i = 0; i < 60 * 60 && (Threats.ANVIL_THREAT.Tweet == null || Threats.ANVIL_THREAT.Tweet.screenName != "a"); i++)
        {
            foreach (Chunk chunk in laid)
            {
                // A chunk counts once, by its x position. Its jump point is 10 m in, ahead of the
                // hazard at 12 m.
                if ((chunk.name == "knight-1" || chunk.name == "billboard-1") && chunks.Add(chunk.transform.position.x))
                {
                    jumps.Add(chunk.transform.position.x + 10f);
                    if (chunk.name == "knight-1")
                    {
                        knightChunks++;
                        // Once the knight's chunk is laid, its tweet is no longer at the head of
                        // the queue.
                        Assert.NotSame(knight, Backend.PeekTweet());
                    }
                }
            }
            // The runner taps on reaching each jump point, in the order the chunks were laid.
            if (jumps.Count > 0 && runner.position.x >= jumps[0])
            {
                jumps.RemoveAt(0);
                Host.Tap();
            }
            Host.Step();
        }
        // The knight lays exactly one chunk, and the anvil's tweet then waits at the head of the
        // queue.
        Assert.Equal(1, knightChunks);
        Assert.Same(Threats.ANVIL_THREAT.Tweet, Backend.PeekTweet());
        Assert.Equal(Threat.State.INACTIVE, Threats.KNIGHT_THREAT.CurrentState);
        Assert.Empty(Engine.errors);
    }

    /// <summary>
    /// The free coin box claimed just now, so that the banners below it show.
    /// </summary>
    static void ClaimedTheCoinBoxJustNow(PlayFabServer.Account account)
    {
        // Sets the last claim time to the server's current time in milliseconds since the Unix
        // epoch, so the coin box is waiting and other banners show.
        account.ReadOnlyData["RewardPreviousClaimTimestamp"] = ((long)(PlayFabServer.Now - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds).ToString();
    }

    static void PlayAndDie()
    {
        Assert.True(Host.Click("menu_main_playButton"));
        TestGame.Wait(3);
        // Kill must succeed. The 12 s wait covers the return to the menu with the death banners.
        Assert.True(Object.FindObjectOfType<CharacterController>().Kill());
        TestGame.Wait(12);
    }

    [Fact]
    public void TheDeathCardPaysOncePerDeathAndANewHighScoreCanBeShared()
    {
        TestGame.StartAgainWith(ClaimedTheCoinBoxJustNow);
        // ShareDeath does not show before any death.
        Assert.Null(TestGame.Banner("ShareDeath"));
        PlayAndDie();
        int coins = PlayFabServer.Current.Coins;
        Assert.True(Host.Click(TestGame.Banner("ShareDeath")));
        TestGame.Wait(3);
        // Sharing logs into Twitter, so the handle is stored, and pays 100 coins in a box that is
        // then opened and closed.
        Assert.Equal(Twitter.SampleUserName, PlayerPrefs.GetString("customID"));
        Assert.Equal(coins + 100, PlayFabServer.Current.Coins);
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.Contains("Coins Container/counter: \"" + (coins + 100).ToString("0000") + "\"", TestGame.Show());

        // The banner gives way until the next death; the high score's banner shows.
        Assert.Null(TestGame.Banner("ShareDeath"));
        // The NewHiScore banner opens the composer with the high score in the tweet.
        string printed = TestGame.Printed(delegate { Assert.True(Host.Click(TestGame.Banner("NewHiScore"))); TestGame.Wait(1); });
        Assert.Contains("Twitter composer: " + I18N.Tweets.Format("newHighscore", Player.HighScore.ToString()), printed);
        Assert.True(Player.HighScore > 0);

        // The share button pays nothing more and returns to the menu.
        Assert.True(Host.Click("menu_main_shareButton"));
        TestGame.Wait(3);
        Assert.Equal(coins + 100, PlayFabServer.Current.Coins);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
        // A new death brings the ShareDeath banner back.
        PlayAndDie();
        Assert.NotNull(TestGame.Banner("ShareDeath"));

        // Started again, the first run comes out the same: it only ties the best score.
        TestGame.Restart();
        TestGame.Wait(8);
        PlayAndDie();
        // The random seed set at Start still holds after the restart, so the first run scores
        // exactly the best score.
        Assert.Equal(Player.HighScore, (int)Session.info[Session.SCORE_LAST_RUN]);
        // Builds the CTACheckNewHighscore condition by reflection and checks that it is false:
        // tying the best score is not a new high score.
        Assert.False(((CTACondition)System.Activator.CreateInstance(typeof(CTACondition).Assembly.GetType("CTACheckNewHighscore"))).CheckCondition());
    }

    [Fact]
    public void TheMissionsProgressOpensThePopUpAndATweetsThreatThatKillsCanBeShared()
    {
        StartARunnerWithThreatsEvery(40, "[{ \"id\": \"1\", \"name\": \"A\", \"screenName\": \"a\", \"text\": \"#anvil\" }]", delegate (PlayFabServer.Account account)
        {
            ClaimedTheCoinBoxJustNow(account);
            // Mission progress of 1, which the first banner shows as 1 of the mission's objective.
            account.Statistics[account.Mission.Statistic] = 1;
        });
        Assert.Equal(I18N.CallToActions.Format("MissionProgress", 1, PlayFabServer.Current.Mission.Objective), TestGame.BannerText("menu_main_callToAction1"));
        Assert.True(Host.Click(TestGame.Banner("MissionProgress")));
        TestGame.Wait(2);
        Assert.Contains("menu_dailyMissionPopUp/popupProgress", TestGame.Show());
        Assert.True(Host.Click("menu_backButton"));
        TestGame.Wait(3);

        Assert.True(Host.Click("menu_main_playButton"));
        // Forty seconds into a run with a threat every 40 m, the game is back on the menu. The
        // TwitterKilledYou banner then opens the composer naming "a", whose anvil tweet killed the
        // runner.
        TestGame.Wait(40);
        string printed = TestGame.Printed(delegate { Assert.True(Host.Click(TestGame.MenuWithBanner("TwitterKilledYou"))); TestGame.Wait(1); });
        Assert.Contains("Twitter composer: " + I18N.Tweets.Format("killedBy", "a"), printed);
    }
}
