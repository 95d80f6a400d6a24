using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The content of "Preloader Scene", the loading screen shown between scenes.
/// </summary>
public static class PreloaderScene
{
    public static void Register()
    {
        SceneManager.RegisterScene("Preloader Scene", () =>
        {
            GameObject sceneManager = new GameObject("Preloader Scene Manager");
            sceneManager.tag = "SceneManager";
        });
    }
}
