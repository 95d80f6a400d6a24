// Stand-in for Unity's SceneManager and Scene: scenes whose content the host registers by name (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        internal SceneManager.Data data
        {
            get { return SceneManager.Get(handle); }
        }

        public string name
        {
            get { return data != null ? data.name : null; }
        }

        public bool isLoaded
        {
            get { return data != null && Engine.frameCount >= data.loadedFrame; }
        }

        public bool IsValid()
        {
            return data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.transform.parent == null && go.sceneHandle == handle && handle != 0)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handle == b.handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handle != b.handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).handle == handle;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        internal class Data
        {
            public string name;
            public int handle;
            public int loadedFrame;
        }

        private static readonly List<Data> scenes = new List<Data>();
        private static readonly Dictionary<string, Action> builds = new Dictionary<string, Action>();
        private static int nextHandle;
        private static int activeHandle;
        internal static int buildTarget;

        // Host-facing: the content of a scene, built when LoadSceneAsync loads it.
        public static void RegisterScene(string name, Action build)
        {
            builds[name] = build;
        }

        internal static Data Get(int handle)
        {
            return scenes.Find(s => s.handle == handle);
        }

        internal static int TargetHandle()
        {
            return buildTarget != 0 ? buildTarget : activeHandle;
        }

        internal static void Reset()
        {
            scenes.Clear();
            builds.Clear();
            activeHandle = 0;
            buildTarget = 0;
        }

        public static int sceneCount
        {
            get { return scenes.Count; }
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index].handle);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                return false;
            }
            activeHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            Data data = scenes.Find(s => s.name == name);
            return new Scene(data != null ? data.handle : 0);
        }

        private static Data Add(string name, int loadedFrame)
        {
            Data data = new Data();
            data.name = name;
            data.handle = ++nextHandle;
            data.loadedFrame = loadedFrame;
            scenes.Add(data);
            return data;
        }

        public static Scene CreateScene(string sceneName)
        {
            // Unity throws when a scene of that name already exists; here a duplicate is added.
            return new Scene(Add(sceneName, 0).handle);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            Action build;
            if (!builds.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not registered.");
                // Unity returns null for a scene it can't load; here a new operation is returned
                // instead.
                return operation;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (Data other in scenes.ToArray())
                {
                    // The old scenes and their roots go at this call; Unity unloads them only when
                    // the new scene is activated.
                    Unload(other);
                }
            }
            Data data = Add(sceneName, Engine.frameCount + 1);
            operation.doneFrame = data.loadedFrame;
            if (mode == LoadSceneMode.Single)
            {
                activeHandle = data.handle;
            }
            Engine.Build(data.handle, build);
            return operation;
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject go in sourceScene.GetRootGameObjects())
            {
                go.sceneHandle = destinationScene.handle;
            }
            Unload(sourceScene.data);
        }

        public static bool UnloadScene(string sceneName)
        {
            Data data = scenes.Find(s => s.name == sceneName);
            Unload(data);
            return data != null;
        }

        private static void Unload(Data data)
        {
            if (data == null)
            {
                return;
            }
            foreach (GameObject go in new Scene(data.handle).GetRootGameObjects())
            {
                Engine.DestroyNow(go);
            }
            scenes.Remove(data);
            if (activeHandle == data.handle)
            {
                activeHandle = scenes.Count > 0 ? scenes[0].handle : 0;
            }
        }
    }
}
