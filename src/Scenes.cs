/*
 * Moves the game between Unity scenes with an optional preloader scene in between, stepping the
 * transition forward once per frame. Load records the scene wanted next and, when a preloader name
 * is set, a fresh preloader descriptor. Update then ticks every descriptor and takes at most one
 * step, chosen by which of current and preloader exist. Each SceneDescriptor runs its own state
 * machine from Unloaded through Loading, Loaded, Intro, Active, Outro and Done to Unloading and
 * back, and finds the scene's SceneController by the "SceneManager" tag. When the desired scene
 * becomes active it becomes current and the other slots are cleared, so a new Load is accepted.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SweetMeat
{
public class Scenes : MonoBehaviour
{
    /// <summary>
    /// Null or empty disables the preloader, so Load sets up direct transitions.
    /// </summary>
    public static string preloaderSceneName = "Preloader Scene";
    public string autoSceneName = "First Scene";

    /// <summary>
    /// The three slots are static, so transitions are shared by all Scenes instances and by static
    /// Load calls.
    /// </summary>
    private static SceneDescriptor preloader;
    private static SceneDescriptor current;
    private static SceneDescriptor desired;

    private float accum;

    private void Start()
    {
        // A null or empty autoSceneName loads nothing at start.
        if (autoSceneName != null && !autoSceneName.Equals(string.Empty))
        {
            Load(autoSceneName);
        }
    }

    private void Update()
    {
        if (Application.isShowingSplashScreen)
        {
            return;
        }

        // Descriptors tick before the step chain, so the state checks below see this frame's
        // results, such as a load that has just finished.
        if (current != null)
        {
            current.Update();
        }
        if (preloader != null)
        {
            preloader.Update();
        }
        if (desired != null)
        {
            desired.Update();
        }

        // The else-if chains take at most one step per frame, so each transition spans several
        // frames.
        if (desired != null)
        {
            // Reached only on the first transition with no preloader name set; when a name is set,
            // Load always supplies a preloader.
            if (current == null && preloader == null) // no scenes has been loaded, load directly our desired
            {
                if (desired.IsUnloaded())
                {
                    desired.Load();
                }
                else if (desired.IsLoaded() && !Application.isShowingSplashScreen) // scene loaded, intro it
                {
                    desired.Intro();
                }
                else if (desired.IsActive()) // scene active, move it to current
                {
                    current = desired;
                    desired = null;
                    preloader = null;
                }
            }
            else if (current == null && preloader != null) // current scene is unloaded, load the preloader, when desired is loaded it will intro into desired
            {
                // Requiring desired to be unloaded keeps loads one at a time: the desired scene
                // starts loading only once the preloader is active.
                if (preloader.IsUnloaded() && desired.IsUnloaded())
                {
                    preloader.Load();
                }
                else if (preloader.IsLoaded() && desired.IsUnloaded() && !Application.isShowingSplashScreen)
                {
                    preloader.Intro();
                }
                else if (preloader.IsActive() && desired.IsUnloaded())
                {
                    desired.Load();
                }
                else if (preloader.IsActive() && preloader.PreloaderReady && desired.IsLoaded())
                {
                    // Runs only once the preloader reports ready; then the preloader's outro and
                    // the desired scene's intro start in the same frame.
                    preloader.Outro();
                    desired.Intro();
                }
                else if (preloader.IsDone() && desired.IsActive())
                {
                    preloader.Unload();
                }
                else if (preloader.IsUnloaded() && desired.IsActive())
                {
                    current = desired;
                    desired = null;
                    preloader = null;
                }
            }
            else if (current != null && preloader == null) // we have an scene previously loaded, load desired directly
            {
                // Desired loads in the background while current stays active, then current's outro
                // and desired's intro run together.
                if (current.IsActive() && desired.IsUnloaded())
                {
                    desired.Load();
                }
                else if (current.IsActive() && desired.IsLoaded())
                {
                    current.Outro();
                    desired.Intro();
                }
                else if (current.IsDone() && desired.IsActive())
                {
                    // Current is unloaded only after its outro has completed and desired is
                    // active.
                    current.Unload();
                }
                else if (current.IsUnloaded() && desired.IsActive())
                {
                    current = desired;
                    desired = null;
                    preloader = null;
                }
            }
            else // we have an scene previously loaded, we have preloader, load it and then desired
            {
                // Current stays active while the preloader loads, then hands over to the
                // preloader's intro.
                if (current.IsActive() && preloader.IsUnloaded())
                {
                    preloader.Load();
                }
                else if (current.IsActive() && preloader.IsLoaded())
                {
                    current.Outro();
                    preloader.Intro();
                }
                else if (current.IsDone() && preloader.IsActive())
                {
                    current.Unload();
                }
                else if (preloader.IsActive() && desired.IsUnloaded())
                {
                    // Desired can start loading while current is still unloading, since this step
                    // no longer checks current.
                    desired.Load();
                }
                else if (preloader.IsActive() && preloader.PreloaderReady && desired.IsLoaded())
                {
                    preloader.Outro();
                    desired.Intro();
                }
                else if (preloader.IsDone() && desired.IsActive())
                {
                    preloader.Unload();
                }
                else if (preloader.IsUnloaded() && desired.IsActive())
                {
                    // Promotion drops the old descriptors; a later Load builds new ones.
                    current = desired;
                    desired = null;
                    preloader = null;
                }
            }
        }
    }

    // tries to load the given scene, returns true if it is possible
    public static bool Load(string sceneName)
    {
        // Only one transition can be pending: a call made before the desired scene is promoted
        // returns false and changes nothing.
        if (desired != null)
        {
            return false;
        }

        if (preloaderSceneName != null && !preloaderSceneName.Equals(string.Empty))
        {
            // A new preloader descriptor starts in Unloaded for each transition, so the preloader
            // scene is loaded again every time.
            preloader = new SceneDescriptor(preloaderSceneName);
        }
        else
        {
            preloader = null;
        }
        desired = new SceneDescriptor(sceneName);
        return true;
    }

    public static SceneController CurrentController
    {
        get
        {
            // Returns desired's controller only while desired is exactly in Loaded; in every other
            // case it returns current's controller.
            return (desired != null && desired.IsLoaded()) ? desired.Controller : current.Controller;
        }
    }

    /// <summary>
    /// Per-scene lifecycle wrapper; each state object is created once and reused for every pass
    /// through that state.
    /// </summary>
    private class SceneDescriptor
    {
        private readonly UnloadedState unloadedState;
        private readonly LoadingState loadingState;
        private readonly LoadedState loadedState;
        private readonly IntroState introState;
        private readonly ActiveState activeState;
        private readonly OutroState outroState;
        private readonly DoneState doneState;
        private readonly UnloadingState unloadingState;

        private DefaultStateMachine<SceneDescriptor, State<SceneDescriptor>> stateMachine;

        private string name;
        private Scene scene;
        /// <summary>
        /// tmpScene is the empty scene made active during loading; it is merged into scene once
        /// loading completes.
        /// </summary>
        private Scene tmpScene;

        private bool preloaderReady;

        private SceneController controller;

        public SceneDescriptor(string name)
        {
            this.name = name;

            unloadedState = new UnloadedState();
            loadingState = new LoadingState();
            loadedState = new LoadedState();
            introState = new IntroState();
            activeState = new ActiveState();
            outroState = new OutroState();
            doneState = new DoneState();
            unloadingState = new UnloadingState();

            stateMachine = new DefaultStateMachine<SceneDescriptor, State<SceneDescriptor>>(this);
            stateMachine.State = unloadedState;
        }

        public bool PreloaderReady
        {
            get
            {
                // Scenes without a controller, or with a controller that is not a
                // PreloaderController, never hold up a transition.
                return controller == null || !(controller is PreloaderController) || (controller as PreloaderController).IsReady();
            }
        }

        public SceneController Controller
        {
            get
            {
                return controller;
            }
        }

        public bool IsUnloaded()
        {
            return stateMachine.IsInState(unloadedState);
        }
        public bool IsLoaded()
        {
            return stateMachine.IsInState(loadedState);
        }
        public bool IsActive()
        {
            return stateMachine.IsInState(activeState);
        }
        public bool IsDone()
        {
            return stateMachine.IsInState(doneState);
        }

        public void Update()
        {
            stateMachine.Update();
        }

        public void Load()
        {
            // A call made from the wrong state does nothing; Intro, Outro and Unload below guard
            // the same way.
            if (!IsUnloaded())
            {
                return;
            }

            stateMachine.State = loadingState;
        }
        public void Intro()
        {
            if (!IsLoaded())
            {
                return;
            }

            stateMachine.State = introState;
        }
        public void Outro()
        {
            if (!IsActive())
            {
                return;
            }

            stateMachine.State = outroState;
        }
        public void Unload()
        {
            if (!IsDone())
            {
                return;
            }

            stateMachine.State = unloadingState;
        }

        private class UnloadedState : StateAdapter<SceneDescriptor>
        {
        }
        private class LoadingState : StateAdapter<SceneDescriptor>
        {
            public override void Enter(SceneDescriptor descriptor)
            {
                // this is a little hack, create an empty scene so we can merge our additive loaded scene with the current one
                descriptor.tmpScene = SceneManager.CreateScene("Tmp Scene");
                SceneManager.SetActiveScene(descriptor.tmpScene);

                // then load our scene
                SceneManager.LoadSceneAsync(descriptor.name, LoadSceneMode.Additive);
                // Taken right after the async load starts; Update polls this handle's isLoaded
                // until loading finishes.
                descriptor.scene = SceneManager.GetSceneByName(descriptor.name);
            }
            public override void Update(SceneDescriptor descriptor)
            {
                if (descriptor.scene.isLoaded)
                {
                    // Only tagged objects inside this scene count. With none, the controller stays
                    // null and Intro and Outro finish at once; with several, the last one found
                    // wins.
                    GameObject[] sceneManagers = GameObject.FindGameObjectsWithTag("SceneManager");
                    for (int i = 0, c = sceneManagers.Length; i < c; i++)
                    {
                        GameObject sceneManagerGameObject = sceneManagers[i];
                        if (sceneManagerGameObject.scene == descriptor.scene)
                        {
                            descriptor.controller = sceneManagerGameObject.GetComponent<SceneController>();
                        }
                    }

                    descriptor.stateMachine.State = descriptor.loadedState;
                }
            }
        }
        private class LoadedState : StateAdapter<SceneDescriptor>
        {
            public override void Enter(SceneDescriptor descriptor)
            {
                // Moves the temporary scene's objects into the loaded scene, removing the
                // temporary scene, and makes the loaded scene active.
                SceneManager.MergeScenes(descriptor.tmpScene, descriptor.scene);
                SceneManager.SetActiveScene(descriptor.scene);
            }
        }
        private class IntroState : StateAdapter<SceneDescriptor>
        {
            private SceneDescriptor descriptor;
            public override void Enter(SceneDescriptor descriptor)
            {
                // Stored because IntroFinished is called as a listener with no arguments.
                this.descriptor = descriptor;

                if (descriptor.controller != null)
                {
                    // Subscribes before calling Intro, so a controller that finishes at once still
                    // triggers the move to Active.
                    descriptor.controller.introListeners += IntroFinished;
                    descriptor.controller.Intro();
                }
                else
                {
                    IntroFinished();
                }
            }
            public override void Exit(SceneDescriptor descriptor)
            {
                if (descriptor.controller != null)
                {
                    // Unsubscribing keeps a later intro of the same controller from firing this
                    // handler again.
                    descriptor.controller.introListeners -= IntroFinished;
                }
            }

            private void IntroFinished()
            {
                descriptor.stateMachine.State = descriptor.activeState;
            }
        }
        private class ActiveState : StateAdapter<SceneDescriptor>
        {
        }
        private class OutroState : StateAdapter<SceneDescriptor>
        {
            private SceneDescriptor descriptor;
            public override void Enter(SceneDescriptor descriptor)
            {
                this.descriptor = descriptor;

                if (descriptor.controller != null)
                {
                    descriptor.controller.outroListeners += OutroFinished;
                    descriptor.controller.Outro();
                }
                else
                {
                    // Without a controller, the outro completes at once and the descriptor goes
                    // straight to Done.
                    OutroFinished();
                }
            }
            public override void Exit(SceneDescriptor descriptor)
            {
                if (descriptor.controller != null)
                {
                    descriptor.controller.outroListeners -= OutroFinished;
                }
            }

            private void OutroFinished()
            {
                descriptor.stateMachine.State = descriptor.doneState;
            }
        }
        private class DoneState : StateAdapter<SceneDescriptor>
        {
        }
        private class UnloadingState : StateAdapter<SceneDescriptor>
        {
            public override void Enter(SceneDescriptor descriptor)
            {
                // Unloads by name; Update then polls until the scene reports it is not loaded and
                // returns the descriptor to Unloaded.
                SceneManager.UnloadScene(descriptor.name);
            }
            public override void Update(SceneDescriptor descriptor)
            {
                if (!descriptor.scene.isLoaded)
                {
                    descriptor.stateMachine.State = descriptor.unloadedState;
                }
            }
        }
    }
}
}
