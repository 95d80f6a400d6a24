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
            GameObject sceneManager = Wiring.Make("Preloader Scene Manager", null, typeof(PreloaderSceneController));
            sceneManager.tag = "SceneManager";
            Wiring.Set(sceneManager.GetComponent<PreloaderSceneController>(), "introTime", 0.5f);
            Wiring.Set(sceneManager.GetComponent<PreloaderSceneController>(), "outroTime", 0.5f);
        });
    }
}
