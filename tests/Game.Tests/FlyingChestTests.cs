using PlayFab;
using SweetMeat;
using UnityEngine;
using Xunit;

public class FlyingChestTests
{
    [Fact]
    public void AfterTheFifthThreatTheRunnerCatchesTheFlyingChest()
    {
        TestGame.StartAgainWith(delegate (PlayFabServer.Account account)
        {
            account.ReadOnlyData["RunningTutorialCompleted"] = "true";
            PlayerPrefs.SetInt("threatsCount", 4);
        });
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
    }
}
