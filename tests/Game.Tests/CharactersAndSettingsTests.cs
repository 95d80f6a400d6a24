/*
 * Drives the menu's character selector, store purchases, settings, leaderboard sign-in and box
 * tutorials, and checks the screen dump, the session and the PlayFabServer account after each
 * step. StartOnTheCharacterSelector gives the account the listed item handlers and opens the
 * selector. The other tests begin with TestGame.StartOnTheMainMenu. Static switches such as
 * Billing.Store.NextPurchaseSucceeds and PlayGamesPlatform.FailSignIn decide how the next store or
 * sign-in call answers; FailSignIn is reset in a finally block so that later tests sign in
 * normally.
 */
using GooglePlayGames;
using PlayFab;
using SweetMeat;
using UnityEngine;
using Xunit;

public class CharactersAndSettingsTests
{
    private static void StartOnTheCharacterSelector(params string[] owned)
    {
        // With no arguments AddRange adds nothing, so only the default character, whose handler is
        // meatboy, is owned.
        TestGame.StartAgainWith(delegate (PlayFabServer.Account account) { account.Items.AddRange(owned); });
        Assert.True(Host.Click("menu_main_character_button"));
        TestGame.Wait(2);
    }

    [Fact]
    public void PickingAnUnlockedCharacterMakesItTheRunner()
    {
        // The carousel opens on Meaty, and one forward arrow moves it to Granny.
        StartOnTheCharacterSelector("granny");
        Assert.Contains("menu_characters_name: \"Meaty\"", TestGame.Show());
        Assert.True(Host.Click("menu_characters_carousel_forwardArrow"));
        TestGame.Wait(1);
        string screen = TestGame.Show();
        Assert.Contains("menu_characters_name: \"Granny\"", screen);
        Assert.Contains("menu_characters_kind: \"Common\"", screen);
        // The stats are one text with a newline between the lines; the \n is escaped because the
        // dump shows it as a backslash and n.
        Assert.Contains("menu_characters_statsContainer: \"speed x0.9\\nstrength x1.2\"", screen);
        // An owned character offers no buy button.
        Assert.DoesNotContain("menu_characters_buyButton", screen);

        Assert.True(Host.Click("menu_backButton"));
        TestGame.Wait(3);
        Assert.Equal("granny", Session.Character.Handler);
        CharacterController runner = Host.Find("Character").GetComponent<CharacterController>();
        // The runner in the menu holds the very same character object as the session, not a copy
        // with the same handler.
        Assert.Same(Session.Character, Wiring.Get(runner, "character"));
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
    }

    [Fact]
    public void AnUnpaidPurchaseShowsTheDialogAndUnlocksNothing_APaidOneUnlocksAndIsRestored()
    {
        StartOnTheCharacterSelector();
        Assert.True(Host.Click("menu_characters_carousel_forwardArrow"));
        TestGame.Wait(1);
        Assert.Contains("menu_characters_price: \"300\"", TestGame.Show());
        // With the store left in its default state the purchase fails: the unavailable dialog
        // shows, nothing is unlocked, no purchase reaches the server, and firstButton closes the
        // dialog.
        Assert.True(Host.Click("menu_characters_buyButton"));
        TestGame.Wait(1);
        Assert.Contains("\"" + I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER) + "\"", TestGame.Show());
        Assert.DoesNotContain("granny", Player.UnlockedCharactersHandlers);
        Assert.Equal("meatboy", Session.Character.Handler);
        Assert.Equal(0, PlayFabServer.Current.Purchases);
        Assert.True(Host.Click("firstButton"));
        TestGame.Wait(1);

        Billing.Store.NextPurchaseSucceeds = true;
        Assert.True(Host.Click("menu_characters_buyButton"));
        TestGame.Wait(1);
        // A paid purchase shows no dialog, unlocks the character and makes it the session's runner
        // at once.
        Assert.False(Dialogs.DialogShow);
        Assert.Contains("granny", Player.UnlockedCharactersHandlers);
        Assert.Equal("granny", Session.Character.Handler);
        Assert.Equal(1, PlayFabServer.Current.Purchases);
        Assert.DoesNotContain("menu_characters_buyButton", TestGame.Show());

        // The store restores it at the next start.
        TestGame.Restart();
        // Eight seconds let the restarted game finish starting before the restored item is checked
        // on the client and the server.
        TestGame.Wait(8);
        Assert.Contains("granny", Player.UnlockedCharactersHandlers);
        Assert.Contains("granny", PlayFabServer.Current.Items);
    }

    [Fact]
    public void SettingsChangeTheLanguageShowTheCreditsAndRestartTheTutorials()
    {
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click("menu_settingsButton"));
        TestGame.Wait(2);
        Assert.Contains("menu_settings_button01/buttonText: \"Log in\"", TestGame.Show());
        // The language takes effect at once: the button label is in Spanish without any wait.
        Assert.True(Host.Click("es"));
        Assert.Equal("es", I18N.CultureInfoName);
        Assert.Contains("menu_settings_button01/buttonText: \"Iniciar sesión\"", TestGame.Show());

        Assert.True(Host.Click("menu_settings_button03"));
        TestGame.Wait(1);
        Assert.Contains("menu_creditsCanvasGroup [button]", TestGame.Show());
        Assert.True(Host.Click("menu_creditsCanvasGroup"));
        TestGame.Wait(1);
        Assert.DoesNotContain("menu_creditsCanvasGroup", TestGame.Show());

        // The flag is set first so that button02 can be seen writing "false" back to the server;
        // after a restart the coin box call to action and its tutorial hand return.
        PlayFabServer.Current.ReadOnlyData["RewardTutorialCompleted"] = "true";
        Assert.True(Host.Click("menu_settings_button02"));
        TestGame.Wait(1);
        Assert.Equal("false", PlayFabServer.Current.ReadOnlyData["RewardTutorialCompleted"]);
        TestGame.Restart();
        TestGame.Wait(8);
        Assert.Contains("menu_main_callToAction1/textRenderer: \"" + I18N.CallToActions.Get("ClaimCoinBoxTime") + "\"", TestGame.Show());
        Assert.Contains("handGO [tutorial hand]", TestGame.Show());
    }

    [Fact]
    public void TheLeaderboardSignsInFirstAndAfterARunHoldsTheHighScore()
    {
        // Sign-in fails only during startup, so the menu opens signed out. The achievements click
        // must then sign in before it prints the achievements, which TestGame.Printed captures.
        PlayGamesPlatform.FailSignIn = true;
        try
        {
            TestGame.StartOnTheMainMenu(0);
        }
        finally
        {
            PlayGamesPlatform.FailSignIn = false;
        }
        Assert.False(Backend.IsSocialLoggedIn);
        Assert.Contains("Achievements:", TestGame.Printed(delegate { Host.Click("menu_main_achievementsButton"); TestGame.Wait(1); }));
        Assert.True(Backend.IsSocialLoggedIn);

        Assert.True(Host.Click("menu_main_playButton"));
        // With no taps the run ends in a death within 25 seconds and the menu returns. The high
        // score and one step toward the DIE_10_TIMES achievement show that the result was
        // recorded.
        TestGame.Wait(25);
        Assert.Contains("menu_main_playButton [button]", TestGame.Show());
        Assert.True(Player.HighScore > 0);
        Assert.Equal(1, PlayGamesPlatform.Instance.steps[AchievementsManager.DIE_10_TIMES]);
        string printed = TestGame.Printed(delegate { Host.Click("menu_main_leaderboardButton"); });
        // The leaderboard click prints its id followed by the current high score.
        Assert.Contains(AchievementsManager.GLOBAL_LEADERBOARD + " " + Player.HighScore, printed);
    }

    [Fact]
    public void TheBoxTutorialHandsShowUntilEachBoxIsOpened()
    {
        TestGame.StartOnTheMainMenu(600);
        Assert.Contains("handGO [tutorial hand]", TestGame.Show());
        // The menu entered again (a death shared without reward) keeps the hand where it is, once
        // its banner is in.
        CanvasGroup hand = Host.Find("handGO").GetComponent<CanvasGroup>();
        Object.FindObjectOfType<PlaySceneController>().GoToShareDeath();
        TestGame.Wait(1);
        Object.FindObjectOfType<PlaySceneController>().GoToShareDeath();
        // For sixty single frames the hand's alpha must stay at 1, so it never fades while the
        // menu is entered again.
        for (int i = 0; i < 60; i++)
        {
            Assert.Equal(1f, hand.alpha);
            Host.Step();
        }
        // The first call to action leads to the coin box; opening it removes the hand and marks
        // the reward tutorial as done on the server.
        Assert.True(Host.Click("menu_main_callToAction1"));
        TestGame.Wait(2);
        Assert.Contains("handGO [tutorial hand]", TestGame.Show());
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(2);
        Assert.DoesNotContain("handGO", TestGame.Show());
        Assert.Equal("true", PlayFabServer.Current.ReadOnlyData["RewardTutorialCompleted"]);

        Assert.True(Host.Click("menu_backButton"));
        TestGame.Wait(3);
        // Once the coin box tutorial is done, the call to action moves on to the mystery box, with
        // a new hand until boxFront is opened.
        Assert.Contains("menu_main_callToAction1/textRenderer: \"" + I18N.CallToActions.Get("UnlockMisteryBox") + "\"", TestGame.Show());
        Assert.Contains("handGO [tutorial hand]", TestGame.Show());
        Assert.True(Host.Click("menu_main_callToAction1"));
        TestGame.Wait(2);
        Assert.True(Host.Click("boxFront"));
        TestGame.Wait(2);
        Assert.DoesNotContain("handGO", TestGame.Show());
        Assert.Equal("true", PlayFabServer.Current.ReadOnlyData["MysteryBoxTutorialCompleted"]);
    }

    [Fact]
    public void ABoxOpenedWhileItsHandMovesThereLeavesNoHand()
    {
        TestGame.StartOnTheMainMenu(0);
        Assert.True(Host.Click("menu_main_callToAction1"));
        // At 0.4 seconds the hand is still moving toward the box when the box is opened, and no
        // hand may be left behind.
        TestGame.Wait(0.4f);
        Assert.True(Host.Click("menu_coin_box"));
        TestGame.Wait(2);
        Assert.DoesNotContain("handGO", TestGame.Show());
    }
}
