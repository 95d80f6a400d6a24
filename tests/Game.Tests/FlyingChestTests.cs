using PlayFab;
using SweetMeat;
using UnityEngine;
using Xunit;

public class FlyingChestTests
{
    [Fact]
    public void AfterTheFifthThreatTheRunnerCatchesTheFlyingChestAndAfterTheDeathItsVideoPaysIt()
    {
        TestGame.Start();
        TestGame.Wait(6);
        PlayFabServer.Current.ReadOnlyData["RunningTutorialCompleted"] = "true";
        PlayFabServer.Save();
        PlayerPrefs.SetInt("threatsCount", 4);
        PlayerPrefs.Save();
        TestGame.Restart();
        TestGame.Wait(8);
        Assert.True(Host.Click("menu_main_playButton"));
        // The run is fixed by the seed: a jump on the flat start, one over the saw at 110 m; the
        // first threat (about 186 m) makes five, the chest comes and meets the runner at 235 m.
        TestGame.Wait(4);
        Host.Tap();
        TestGame.Wait(14.9f);
        Host.Tap();
        TestGame.Wait(24);
        Assert.True(Session.isChestCollected);
        Assert.Equal(0, PlayerPrefs.GetInt("threatsCount", -1));
        // A saw kills the runner at 491 m.
        TestGame.Wait(41.5f);
        int coins = PlayFabServer.Current.Coins;
        Assert.True(Host.Click("gameplay_chestAdOffer_acceptButton"));
        TestGame.Wait(5);
        Assert.Equal(coins + 50, PlayFabServer.Current.Coins);
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Host.Click("gameplay_chest"));
            TestGame.Wait(0.5f);
        }
        TestGame.Wait(0.5f);
        Assert.Contains("gameplay_chest/textGroup/text: \"50\"", TestGame.Show());
    }
}
