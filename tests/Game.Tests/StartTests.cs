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
    }

    [Fact]
    public void AFailedLoadReportsTheConnectionAsFailedAndTheGameStillMovesOn()
    {
        TestGame.Start();
        PlayFabServer.Offline = true;
        bool failed = false;
        Backend.failedConnectionListeners += () => failed = true;
        TestGame.Wait(6);
        Assert.True(failed);
        Assert.False(Backend.IsConnected);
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
