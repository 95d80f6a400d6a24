/*
 * Loading-screen controller that starts the backend connection and fades a Spine graphic in and
 * out for scene transitions. It reports ready once a connection attempt has ended and three
 * seconds have passed since Intro.
 */
using DG.Tweening;
using SweetMeat;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Spine;

public class PreloaderSceneController : PreloaderController
{
    [SerializeField]
    private float introTime;
    [SerializeField]
    private float outroTime;

    [SerializeField]
    public SkeletonGraphic spine;

    private float enterTime;
    private bool connected;

    private void Start()
    {
        Backend.Initialize();
    }
    private void OnEnable()
    {
        Backend.successfulConnectionListeners += SuccessfulConection;
        Backend.failedConnectionListeners += FailedConection;
    }
    private void OnDisable()
    {
        Backend.successfulConnectionListeners -= SuccessfulConection;
        Backend.failedConnectionListeners -= FailedConection;
    }

    public override void Intro()
    {
        // A zero-length fade sets alpha to 0 at once, so the fade-in starts from transparent.
        spine.DOFade(0, 0);
        spine.DOFade(1, introTime).OnComplete(() =>
        {
            if (introListeners != null)
            {
                introListeners();
            }
        });

        spine.AnimationState.SetAnimation(0, "intro", false);
        spine.AnimationState.AddAnimation(0, "loop", true, 0);

        // audio snapshot
        AudioSnapshots.SetSnapshot(AudioSnapshots.REGULAR, 1f);

        enterTime = Time.time;
        // Resets readiness for this intro; the connection callbacks set it again.
        connected = false;
    }

    public override bool IsReady()
    {
        // Example: Intro at time 10 and a connection result at 11 make it ready from time 13.
        return connected && Time.time - enterTime >= 3f;
    }

    public override void Outro()
    {
        Resources.UnloadUnusedAssets();
        spine.DOFade(0, outroTime).OnComplete(() =>
        {
            if (outroListeners != null)
            {
                outroListeners();
            }
        });
    }

    private void SuccessfulConection()
    {
        connected = true;
    }

    private void FailedConection()
    {
        // A failure also sets connected, so readiness waits only for the attempt to end.
        connected = true;
    }
}
