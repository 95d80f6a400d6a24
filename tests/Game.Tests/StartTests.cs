using PlayFab;
using SweetMeat;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartSignsInLoadsThePlayersDataAndHandsOverToThePlayScene()
    {
        TestGame.Start();
        TestGame.Wait(5);
        Assert.True(Backend.IsConnected);
        PlayFabServer.Account account = PlayFabServer.Current;
        account.Coins = 250;
        account.Statistics["HighScore"] = 42;
        PlayFabServer.Save();

        TestGame.Restart();
        TestGame.Wait(2);
        Assert.True(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        TestGame.Wait(4);
        Assert.True(Backend.IsConnected);
        Assert.Equal(250, Player.TweetCoins);
        Assert.Equal(42, Player.HighScore);
        Assert.Equal(PlayFabServer.Catalog.Count, Game.Characters.Count);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Play Scene").isLoaded);

        // A new load goes through the preloader again, one load at a time.
        Assert.True(Scenes.Load("Play Scene"));
        Assert.False(Scenes.Load("Play Scene"));
        bool preloader = false;
        for (int i = 0; i < 6 * 60; i++)
        {
            Host.Step();
            preloader = preloader || SceneManager.GetSceneByName("Preloader Scene").isLoaded;
        }
        Assert.True(preloader);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Play Scene").isLoaded);
    }

    [Fact]
    public void AServerThatNeedsANewerBuildShowsTheUpdateDialogAndLoadsNothingMore()
    {
        TestGame.Start();
        PlayFabServer.TitleData["minBuildRequired"] = "50";
        TestGame.Wait(6);
        Assert.False(Backend.IsConnected);
        Assert.True(Dialogs.DialogShow);
        Assert.Contains(I18N.Dialogs.Get("buildNotSupported", I18NBundle.CaseType.FIRST_LETTER_UPPER), TestGame.Show());
        Assert.True(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
    }
}
