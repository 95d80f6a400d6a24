using System.Collections.Generic;
using SweetMeat;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScenesTests
{
    [Fact]
    public void BootGoesThroughThePreloaderToThePlayScene_AndASecondLoadAgain()
    {
        Host.Start();
        List<string> seen = RunRecordingActiveScenes(6f);
        Assert.Equal("Play Scene", SceneManager.GetActiveScene().name);
        Assert.Contains("Preloader Scene", seen);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);

        Assert.True(Scenes.Load("Play Scene"));
        Assert.False(Scenes.Load("Play Scene"));
        seen = RunRecordingActiveScenes(6f);
        Assert.Contains("Preloader Scene", seen);
        Assert.Equal("Play Scene", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("Preloader Scene").isLoaded);
        Assert.True(Scenes.Load("Play Scene"));
    }

    private static List<string> RunRecordingActiveScenes(float seconds)
    {
        List<string> seen = new List<string>();
        for (float t = 0; t < seconds; t += Host.FRAME)
        {
            Host.Step();
            seen.Add(SceneManager.GetActiveScene().name);
        }
        return seen;
    }
}
