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
        // The run is fixed by the seed: a jump on the flat start, one over the saw at 90 m; the
        // first threat makes five, and the chest comes down to the runner at about 238 m.
        TestGame.Wait(4.1f);
        Host.Tap();
        TestGame.Wait(11.3f);
        Host.Tap();
        TestGame.Wait(30);
        Assert.True(Session.isChestCollected);
        Assert.Equal(0, PlayerPrefs.GetInt("threatsCount", -1));
    }
}
