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
        // first threat makes five, the chest comes, and a jump at 225 m meets it.
        TestGame.Wait(4.1f);
        Host.Tap();
        TestGame.Wait(14.8f);
        Host.Tap();
        TestGame.Wait(21.2f);
        Host.Tap();
        TestGame.Wait(4);
        Assert.True(Session.isChestCollected);
        Assert.Equal(0, PlayerPrefs.GetInt("threatsCount", -1));
    }
}
