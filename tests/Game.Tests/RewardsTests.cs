/*
 * Tests of the main menu's rewards. Each test restarts a saved player on the main menu with the
 * coins or data it needs, taps banners and buttons by object name, lets game seconds pass, and
 * then checks the server account, the screen dump from Show and the game's static state. The menu
 * has two banner slots. The first holds the coin box's call to action, and the second is drawn at
 * random, so tests enter the menu again through MenuWithBanner until the wanted banner shows.
 * MoPub.FailAds is static, so every test that sets it resets it in finally.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using SweetMeat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RewardsTests
{
    /// <summary>
    /// The error dialog's text as Show prints it, inside double quotes, so that Contains matches
    /// the whole quoted text and not a part of another one.
    /// </summary>
    static string Error()
    {
        return "\"" + I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\"";
    }

    [Fact]
    public void TheFirstBannerThatHoldsLeadsAndTheSecondIsDrawnAmongTheOthersWithTheSessionsValues()
    {
        // Set before the start so that the game meets failing ads from its first load, and reset
        // in finally whatever the asserts do.
        MoPub.FailAds = true;
        try
        {
            TestGame.StartAgainWith(delegate (PlayFabServer.Account account)
            {
                // With 120 coins, the NextMysteryInXCoins banner shows the cost minus 120. The
                // gameRated key is saved in PlayerPrefs before the restart, as if the player had
                // already rated the game.
                account.Coins = 120;
                PlayerPrefs.SetInt("gameRated", 1);
            });

            // Each menu entry keeps the coin box first and draws the second among the others that hold.
            HashSet<string> drawn = new HashSet<string>();
            // Stops at 30 menu entries or as soon as all three names have been seen. The cap keeps
            // a banner that never shows from looping without end, and the count check after the
            // loop then fails.
            for (int i = 0; i < 30 && drawn.Count < 3; i++)
            {
                Assert.Equal(I18N.CallToActions.Get("ClaimCoinBoxTime"), TestGame.BannerText("menu_main_callToAction1"));
                // The name of the call to action drawn for the second slot, compared with the
                // names checked below.
                string second = Host.Find("menu_main_callToAction2").GetComponent<CallToActionController>().debugCallToAction.name;
                if (second == "NextMysteryInXCoins")
                {
                    // The text key is used as it stands and differs in spelling from the call to
                    // action's name. The number is the cost minus the 120 coins, so a cost of 500
                    // would read 380.
                    Assert.Equal(I18N.CallToActions.Format("NextMisteryInXCoins", Game.MysteryBoxCost - 120), TestGame.BannerText("menu_main_callToAction2"));
                }
                // Any other call to action drawn here is ignored rather than failing the test.
                if (second == "BuyCharacter" || second == "NextMysteryInXCoins" || second == "SendHashtag")
                {
                    drawn.Add(second);
                }
                // Going to the settings and back draws the second banner again.
                TestGame.BackToTheMenu();
            }
            Assert.Equal(3, drawn.Count);

            // A locked character is offered by name, and the tap asks the store for it.
            Assert.Equal("menu_main_callToAction2", TestGame.MenuWithBanner("BuyCharacter"));
            // The character the banner offers is read from the session, so the text can be checked
            // against that character's name in the catalog.
            string locked = (string)Session.info[Session.RANDOM_LOCKED_CHARACTER_HANDLER];
            Assert.Equal(I18N.CallToActions.Format("BuyCharacter", Game.Characters[locked].Name), TestGame.BannerText("menu_main_callToAction2"));
            // Printed captures what the game writes to the console during the tap and the three
            // seconds after it; that output must report the failed store purchase for this
            // character.
            string printed = TestGame.Printed(delegate { Assert.True(Host.Click("menu_main_callToAction2")); TestGame.Wait(3); });
            Assert.Contains("Store: purchase of " + locked + " failed", printed);
            Assert.Contains(Error(), TestGame.Show());
            // firstButton closes the error dialog. After that, the first banner still opens the
            // coin box.
            Assert.True(Host.Click("firstButton"));
            TestGame.Wait(3);
            Assert.True(Host.Click("menu_main_callToAction1"));
            TestGame.Wait(1);
            Assert.Contains("menu_coin_box [button]", TestGame.Show());
        }
        finally
        {
            // Restores working ads for the tests that follow, since the flag is static.
            MoPub.FailAds = false;
        }
    }

    [Fact]
    public void TheFreeCoinBoxOpensOnTapCountsTheCoinsUpAndTheBannerCountsDown()
    {
        // Zero coins and no claim yet, so the first banner offers the free coin box.
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click("menu_main_callToAction1"));
        TestGame.Wait(3);
        // The claim puts the 100 coins on the server at once, before the box is opened.
        Assert.Equal(100, PlayFabServer.Current.Coins);
        Assert.Contains("menu_coin_box [button]", TestGame.Show());
        // No text group is shown yet; the count appears only after the box opens.
        Assert.DoesNotContain("textGroup/text", TestGame.Show());

        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(0.5f);
        // Half a second into the opening, the counter is still counting, so its value lies between
        // 1 and 99.
        int counted = int.Parse(Host.Find("Coins Container").GetComponent<CoinCounter>().counter.text);
        Assert.InRange(counted, 1, 99);
        TestGame.Wait(3);
        Assert.Contains("menu_coin_box/textGroup/text: \"100\"", TestGame.Show());
        // The first opening marks the reward tutorial as done on the server.
        Assert.Equal("true", PlayFabServer.Current.ReadOnlyData["RewardTutorialCompleted"]);

        // A second tap closes the box. The counter pads to four digits, so 100 reads "0100".
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.Contains("Coins Container/counter: \"0100\"", TestGame.Show());
        // Formatting with "03:5" gives the banner's text up to the first digits of the time left.
        // A time such as 03:59:40 therefore passes StartsWith, while any time under 03:50 would
        // not.
        Assert.StartsWith(I18N.CallToActions.Format("FreeGiftInTime", "03:5"), TestGame.BannerText(TestGame.MenuWithBanner("FreeGiftInTime")));
        // The next free box is 240 minutes after the claim, checked within one minute to allow for
        // the seconds already waited.
        Assert.InRange(Player.NextRewardTime, DateTime.UtcNow.AddMinutes(239), DateTime.UtcNow.AddMinutes(240));
    }

    [Fact]
    public void ACoinBoxClaimedTooEarlyIsRefusedWithTheErrorDialog()
    {
        TestGame.StartOnTheMainMenu(0);
        // Claimed meanwhile on another device: the server's wait has not passed.
        PlayFabServer.Current.ReadOnlyData["RewardPreviousClaimTimestamp"] = ((long)(PlayFabServer.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
        // Just before this tap, the account's last claim time is set to the server's current time
        // in milliseconds since the Unix epoch. The server therefore refuses the claim: the error
        // dialog shows and no coins are added.
        Assert.True(Host.Click("menu_main_callToAction1"));
        TestGame.Wait(3);
        Assert.Contains(Error(), TestGame.Show());
        Assert.Equal(0, PlayFabServer.Current.Coins);

        // Dismissing the dialog brings back the menu, and the counter stays at "0000".
        Assert.True(Host.Click("firstButton"));
        TestGame.Wait(3);
        Assert.False(Dialogs.DialogShow);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
        Assert.Contains("Coins Container/counter: \"0000\"", TestGame.Show());

        // The back key on the error dialog also finds the menu behind it.
        Assert.True(Host.Click("menu_main_callToAction1"));
        TestGame.Wait(3);
        Assert.Contains(Error(), TestGame.Show());
        // Escape closes the error dialog the same way firstButton does.
        Host.Key(KeyCode.Escape);
        TestGame.Wait(3);
        Assert.False(Dialogs.DialogShow);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
    }

    [Fact]
    public void ARewardedVideoPlaysAndThenGivesItsCoinsInABox()
    {
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click(TestGame.MenuWithBanner("EarnCoinWatchVideo")));
        TestGame.Wait(0.5f);
        // While the video plays, game time is stopped and the server counts one ad watched but not
        // yet rewarded.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, PlayFabServer.Current.UnrewardedAds);

        // Once the ad ends, time runs again, the unrewarded count goes back to zero, and 50 coins
        // are already on the server before the box is opened.
        TestGame.Wait(3);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, PlayFabServer.Current.UnrewardedAds);
        Assert.Equal(50, PlayFabServer.Current.Coins);
        // The first tap opens the box and shows 50; the second closes it, and the counter reads
        // "0050".
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.Contains("menu_coin_box/textGroup/text: \"50\"", TestGame.Show());
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(3);
        Assert.Contains("Coins Container/counter: \"0050\"", TestGame.Show());
    }

    [Fact]
    public void AnAdThatFailsShowsTheErrorDialogAndGoesBackToTheMenu()
    {
        TestGame.StartOnTheMainMenu(0);
        // The banner is found while ads still work, so only the tap after it meets the failing ad.
        string video = TestGame.MenuWithBanner("EarnCoinWatchVideo");
        MoPub.FailAds = true;
        try
        {
            Assert.True(Host.Click(video));
            TestGame.Wait(1);
            Assert.Contains(Error(), TestGame.Show());
            // After the failed ad, game time runs at normal speed, not stopped as during a video.
            Assert.Equal(1f, Time.timeScale);

            Assert.True(Host.Click("firstButton"));
            TestGame.Wait(3);
            Assert.False(Dialogs.DialogShow);
            Assert.Contains("menu_main_playButton [button]", TestGame.Show());
            Assert.Equal(0, PlayFabServer.Current.Coins);
        }
        finally
        {
            MoPub.FailAds = false;
        }
    }

    [Fact]
    public void AMysteryBoxSpendsTheCoinsAndRevealsALockedCharacter()
    {
        // 600 coins leave 100 after the box, so here the box costs 500.
        TestGame.StartOnTheMainMenu(600);
        Assert.True(Host.Click(TestGame.MenuWithBanner("UnlockMysteryBox")));
        TestGame.Wait(3);
        PlayFabServer.Account account = PlayFabServer.Current;
        Assert.Equal(100, account.Coins);
        // The revealed character is the account's second item and is also in the player's unlocked
        // list.
        Assert.Equal(2, account.Items.Count);
        string unlocked = account.Items[1];
        Assert.Contains(unlocked, Player.UnlockedCharactersHandlers);

        Text name = Host.Find("nameLabel").GetComponent<Text>();
        Assert.Equal(Game.Characters[unlocked].Name, name.text);
        // The character's name is set but fully transparent until the first tap on the box front
        // reveals it.
        Assert.Equal(0f, name.color.a);
        Assert.True(Host.Click("boxFront"));
        TestGame.Wait(3);
        Assert.Equal(1f, name.color.a);
        Assert.True(Host.Find("character").activeSelf);

        // The second tap closes the box, and the revealed character becomes the one selected for
        // the session.
        Assert.True(Host.Click("boxFront"));
        TestGame.Wait(3);
        Assert.Contains("Coins Container/counter: \"0100\"", TestGame.Show());
        Assert.Equal(unlocked, Session.Character.Handler);
    }

    [Fact]
    public void RatingTheGameMarksItRatedAndAddsTheCoins()
    {
        // Ads fail throughout; finally restores them.
        MoPub.FailAds = true;
        try
        {
            TestGame.StartOnTheMainMenu(120);
            // The rating is applied on the tap itself, with no wait: the game is marked rated and
            // 100 coins are added to the 120, giving 220.
            Assert.True(Host.Click(TestGame.MenuWithBanner("RateUs")));
            Assert.True(Player.GameRated);
            Assert.Equal(220, Player.TweetCoins);
        }
        finally
        {
            MoPub.FailAds = false;
        }
    }
}
