using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The content of "Play Scene": the menus, the run and everything around it.
/// </summary>
public static class PlayScene
{
    public static void Register()
    {
        SceneManager.RegisterScene("Play Scene", () =>
        {
            GameObject sceneManager = new GameObject("Play Scene Manager");
            sceneManager.tag = "SceneManager";
        });
    }
}
