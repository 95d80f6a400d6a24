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
        Engine.BuildBootScene(() =>
        {
            GameObject scenes = new GameObject("Scenes");
            scenes.AddComponent<Scenes>().autoSceneName = "Play Scene";

            Wiring.Make("Backend", null, typeof(Backend), typeof(MoPubBackend), typeof(IAPurchaser), typeof(SocialBackend), typeof(Player));

            GameObject canvas = Wiring.Make("Canvas", null, typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            DialogsManager dialogs = Wiring.Make("Dialogs", canvas.transform, typeof(DialogsManager)).GetComponent<DialogsManager>();
            Wiring.Set(dialogs, "shadowAlpha", 0.6f);
            ((GameObject)Wiring.Get(dialogs, "shadowObj")).AddComponent<CanvasGroup>();
            ((GameObject)Wiring.Get(dialogs, "gearsObj")).AddComponent<CanvasGroup>();
            GameObject dialog = (GameObject)Wiring.Get(dialogs, "dialogObj");
            dialog.AddComponent<CanvasGroup>();
            Wiring.Add<Dialog>(dialog);

            TutorialManager tutorial = Wiring.Make("Tutorial", canvas.transform, typeof(TutorialManager)).GetComponent<TutorialManager>();
            GameObject hand = (GameObject)Wiring.Get(tutorial, "handGO");
            Wiring.Add<SkeletonGraphic>(hand);
            Wiring.Add<CanvasGroup>(hand);
            GameObject label = (GameObject)Wiring.Get(tutorial, "tapLabelGO");
            Wiring.Add<Text>(label);
            Wiring.Add<CanvasGroup>(label);

            Wiring.Make("Pool", null, typeof(PoolManager)).GetComponent<PoolManager>().objects = Prefabs.Pooled();
        });
    }
}
