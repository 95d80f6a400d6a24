using SweetMeat;
using UnityEngine;

/// <summary>
/// The first scene Unity loads: the objects that live through every scene change.
/// </summary>
public static class BootScene
{
    public static void Build()
    {
        Engine.BuildBootScene(() =>
        {
            GameObject scenes = new GameObject("Scenes");
            scenes.AddComponent<Scenes>().autoSceneName = "Play Scene";
        });
    }
}
