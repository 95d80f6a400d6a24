/*
 * Builds, inside the callback given to Engine.BuildBootScene, the objects that are kept across
 * scene changes. These are a Scenes object pointed at "Play Scene", a backend object carrying the
 * backend, ads, purchase, social and player components, and a screen-sized canvas. The canvas
 * holds the dialogs and tutorial managers, plus the components their child objects need. A pool
 * manager is stocked from Prefabs.Pooled, so Prefabs.Register has to run before Build, as
 * Host.Start does.
 */
using SweetMeat;
using SweetMeat.IAP;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first scene Unity loads: the services that live through every scene change.
/// </summary>
public static class BootScene
{
    public static void Build()
    {
        // The project's DOTween settings: UI tweens run while the game is paused (Time.timeScale 0).
        DG.Tweening.DOTween.defaultTimeScaleIndependent = true;
        Engine.BuildBootScene(() =>
        {
            GameObject scenes = new GameObject("Scenes");
            // The name has to match the one PlayScene.Register passes to
            // SceneManager.RegisterScene.
            scenes.AddComponent<Scenes>().autoSceneName = "Play Scene";

            Wiring.Make("Backend", null, typeof(Backend), typeof(MoPubBackend), typeof(IAPurchaser), typeof(SocialBackend), typeof(Player));

            GameObject canvas = Wiring.Make("Canvas", null, typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            DialogsManager dialogs = Wiring.Make("Dialogs", canvas.transform, typeof(DialogsManager)).GetComponent<DialogsManager>();
            // Host.Click reads blocksRaycasts from the shadow's CanvasGroup added next, so that
            // group must exist.
            Wiring.Set(dialogs, "shadowAlpha", 0.6f);
            ((GameObject)Wiring.Get(dialogs, "shadowObj")).AddComponent<CanvasGroup>();
            ((GameObject)Wiring.Get(dialogs, "gearsObj")).AddComponent<CanvasGroup>();
            GameObject dialog = (GameObject)Wiring.Get(dialogs, "dialogObj");
            dialog.AddComponent<CanvasGroup>();
            Wiring.Add<Dialog>(dialog);

            TutorialManager tutorial = Wiring.Make("Tutorial", canvas.transform, typeof(TutorialManager)).GetComponent<TutorialManager>();
            GameObject hand = (GameObject)Wiring.Get(tutorial, "handGO");
            // The hand's animations show the hint label on their "textIn" event.
            SkeletonDataAsset handData = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            foreach (string animation in new string[] { "jump", "long-jump" })
            {
                // Each event sits 0.3 s into its animation, the same for both jumps.
                handData.GetSkeletonData(false).FindAnimation(animation).AddEvent(0.3f, "textIn");
            }
            Wiring.Add<SkeletonGraphic>(hand).skeletonDataAsset = handData;
            Wiring.Add<CanvasGroup>(hand);
            GameObject label = (GameObject)Wiring.Get(tutorial, "tapLabelGO");
            Wiring.Add<Text>(label);
            Wiring.Add<CanvasGroup>(label);

            // The pool gets the very list Prefabs.Register built, threat hazards included; before
            // Register runs it is null.
            Wiring.Make("Pool", null, typeof(PoolManager)).GetComponent<PoolManager>().objects = Prefabs.Pooled();
        });
    }
}
