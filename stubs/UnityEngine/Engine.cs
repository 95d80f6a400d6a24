// Stand-in for Unity's player loop: frames, messages, coroutines, Invoke, Destroy and Instantiate (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FRAME = 1f / 60f;

        // Stand-ins that advance per frame hook here; called after the Update messages.
        public static Action updateListeners;
        // Called right after the FixedUpdate messages with the fixed step (the physics step).
        public static Action<float> fixedUpdateListeners;
        // Called by Reset so stand-ins can forget their state.
        public static Action resetListeners;
        // Exceptions thrown by messages, coroutines and invokes (also logged, as Unity does).
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> behaviours = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Timer> invokes = new List<Timer>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static readonly string[] frameMessages = { "Start", "FixedUpdate", "Update", "LateUpdate" };
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static int building;

        private class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        public static int frameCount { get; private set; }

        private static int resets;

        // For stand-ins that answer later: runs the action once, on a frame's update pass after the
        // given unscaled time has passed (0: the next pass); Reset drops what has not run yet.
        public static void After(float seconds, Action action)
        {
            int generation = resets;
            Action tick = null;
            tick = delegate
            {
                seconds -= Time.unscaledDeltaTime;
                if (generation == resets && seconds > 0f)
                {
                    return;
                }
                updateListeners -= tick;
                if (generation == resets)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // As in Unity, an exception in a callback is logged and the frame goes on.
                        errors.Add(e);
                        Debug.LogException(e);
                    }
                }
            };
            updateListeners += tick;
        }

        public static void Step(float dt)
        {
            frameCount++;
            Time.Advance(dt);
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = behaviours[i];
                if (!c.started && c.enableSent && !c.destroyed)
                {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            // Runs FixedUpdate and its listeners exactly once in each frame whose scaled time
            // moved; Unity runs FixedUpdate zero or more times per frame, as many fixed steps as
            // fit into the elapsed time.
            if (Time.deltaTime > 0f)
            {
                Pass("FixedUpdate");
                if (fixedUpdateListeners != null) fixedUpdateListeners(Time.fixedDeltaTime);
            }
            Pass("Update");
            if (updateListeners != null) updateListeners();
            RunCoroutines(false);
            RunInvokes();
            Pass("LateUpdate");
            RunCoroutines(true);
            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToArray())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    if (entry.Key) DestroyNow(entry.Key);
                }
            }
            behaviours.RemoveAll(c => c.destroyed);
        }

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            errors.Clear();
            building = 0;
            frameCount = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Load();
            SceneManager.Reset();
            Resources.Reset();
            // A new seed each start, as in Unity; the setting RANDOM_SEED=n fixes it.
            string seed = Environment.GetEnvironmentVariable("RANDOM_SEED");
            Random.InitState(seed != null ? int.Parse(seed) : Environment.TickCount);
            Application.quitRequested = false;
            resets++;
            if (resetListeners != null) resetListeners();
        }

        // Builds the first scene at once: objects made by build go to it, then Awake and OnEnable run.
        public static void BuildBootScene(Action build)
        {
            Scene scene = SceneManager.CreateScene("Boot Scene");
            SceneManager.SetActiveScene(scene);
            Build(scene.handle, build);
        }

        // A GameObject in no scene that gets no messages: an asset to Instantiate later.
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, true);
        }

        internal static void Build(int handle, Action build)
        {
            building++;
            SceneManager.buildTarget = handle;
            try
            {
                build();
            }
            finally
            {
                SceneManager.buildTarget = 0;
                building--;
            }
            List<Component> all = new List<Component>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Collect(go.transform, all);
                }
            }
            SyncList(all);
        }

        private static void Collect(Transform t, List<Component> list)
        {
            list.AddRange(t.go.components);
            foreach (Transform child in t.children)
            {
                Collect(child, list);
            }
        }

        internal static void Sync(GameObject go)
        {
            if (building == 0 && go != null)
            {
                List<Component> list = new List<Component>();
                Collect(go.transform, list);
                SyncList(list);
            }
        }

        private static void SyncList(List<Component> list)
        {
            foreach (Component c in list)
            {
                if (!c.destroyed && !c.awoken && c.go.activeInHierarchy)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
            }
            foreach (Component c in list)
            {
                SyncComponent(c);
            }
        }

        internal static void SyncComponent(Component c)
        {
            if (building > 0 || c.destroyed)
            {
                return;
            }
            bool active = c.go.activeInHierarchy;
            bool live = c.awoken && active && c.isEnabled;
            if (live != c.enableSent)
            {
                c.enableSent = live;
                Send(c, live ? "OnEnable" : "OnDisable");
            }
            if (!active && coroutines.Count > 0 && c is MonoBehaviour)
            {
                StopCoroutines((MonoBehaviour)c, null);
            }
        }

        internal static void Added(Component c)
        {
            foreach (string message in frameMessages)
            {
                if (FindMethod(c.GetType(), message, 0) != null)
                {
                    behaviours.Add(c);
                    break;
                }
            }
            if (building == 0 && c.go.activeInHierarchy)
            {
                c.awoken = true;
                Send(c, "Awake");
                SyncComponent(c);
            }
        }

        private static void Pass(string message)
        {
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = behaviours[i];
                if (c.started && c.enableSent && !c.destroyed)
                {
                    Send(c, message);
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + "." + name + "/" + parameters;
            MethodInfo found;
            if (!methods.TryGetValue(key, out found))
            {
                for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameters && !m.ContainsGenericParameters)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }

        private static void Send(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message, 0);
            if (m != null)
            {
                IEnumerator routine = Invoke(m, c, null) as IEnumerator;
                MonoBehaviour owner = c as MonoBehaviour;
                // Any message that returns an IEnumerator becomes a coroutine of its MonoBehaviour
                // here, per-frame ones such as Update too; Unity runs Start this way but reports
                // an error for an Update written as a coroutine.
                if (routine != null && owner != null)
                {
                    owner.StartCoroutine(routine);
                }
            }
        }

        // Calls a method by name, with the argument if one is given and a one-parameter method exists.
        internal static object Call(Component c, string name, object arg)
        {
            MethodInfo m = arg != null ? FindMethod(c.GetType(), name, 1) : null;
            if (m != null)
            {
                return Invoke(m, c, new object[] { arg });
            }
            m = FindMethod(c.GetType(), name, 0);
            return m != null ? Invoke(m, c, null) : null;
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        private static void Report(Exception e)
        {
            errors.Add(e);
            Debug.LogException(e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            co.stepFrame = frameCount;
            co.wait = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    co.done = true;
                    break;
                }
                if (co.done)
                {
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                IEnumerator nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = top.Current;
                WaitForSeconds seconds = co.wait as WaitForSeconds;
                if (seconds != null)
                {
                    co.resumeAt = Time.time + seconds.seconds;
                }
                break;
            }
            if (co.done)
            {
                coroutines.Remove(co);
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame || endOfFrame)
            {
                return endOfFrame && co.wait is WaitForEndOfFrame;
            }
            if (co.stepFrame >= frameCount)
            {
                return false;
            }
            if (co.wait is WaitForSeconds)
            {
                return Time.time >= co.resumeAt;
            }
            Coroutine other = co.wait as Coroutine;
            if (other != null)
            {
                return other.done;
            }
            AsyncOperation operation = co.wait as AsyncOperation;
            // Any other yielded value, WaitForFixedUpdate among them, resumes on the next frame's
            // Update pass; Unity resumes a WaitForFixedUpdate right after the physics step.
            return operation == null || operation.isDone;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && Ready(co, endOfFrame))
                {
                    Advance(co);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner == (object)owner && (which == null || which == co || which == co.routine))
                {
                    co.done = true;
                    coroutines.Remove(co);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            Timer timer = new Timer();
            timer.owner = owner;
            timer.method = method;
            timer.at = Time.time + time;
            invokes.Add(timer);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(t => t.owner == (object)owner && (method == null || t.method == method));
        }

        private static void RunInvokes()
        {
            foreach (Timer timer in invokes.ToArray())
            {
                if (timer.owner.destroyed)
                {
                    invokes.Remove(timer);
                }
                else if (Time.time >= timer.at && invokes.Contains(timer))
                {
                    invokes.Remove(timer);
                    Call(timer.owner, timer.method, null);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float at)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));
        }

        internal static void DestroyNow(Object obj)
        {
            Component component = obj as Component;
            GameObject go = obj as GameObject;
            if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (component != null)
            {
                Destroyed(new List<Component> { component });
                component.go.components.Remove(component);
            }
            else if (go != null)
            {
                List<Component> list = new List<Component>();
                Collect(go.transform, list);
                Destroyed(list);
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                foreach (Component c in list)
                {
                    c.go.destroyed = true;
                }
                objects.RemoveAll(o => o.destroyed);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Destroyed(List<Component> list)
        {
            foreach (Component c in list)
            {
                if (c.enableSent && !c.destroyed)
                {
                    c.enableSent = false;
                    Send(c, "OnDisable");
                }
            }
            foreach (Component c in list)
            {
                if (c.awoken && !c.destroyed)
                {
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
                MonoBehaviour owner = c as MonoBehaviour;
                if (owner != null)
                {
                    StopCoroutines(owner, null);
                    CancelInvoke(owner, null);
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component component = original as Component;
            GameObject source = component != null ? component.go : original as GameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            building++;
            try
            {
                root = CopyTree(source.transform, parent, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                    }
                }
            }
            finally
            {
                building--;
            }
            root.name = source.name + "(Clone)";
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            else if (parent == null)
            {
                root.transform.position = source.transform.position;
                root.transform.rotation = source.transform.rotation;
            }
            Sync(root);
            return component != null ? (Object)map[component] : root;
        }

        private static GameObject CopyTree(Transform source, Transform parent, Dictionary<object, object> map)
        {
            GameObject from = source.go;
            GameObject go = new GameObject(from.name);
            go.layer = from.layer;
            go.tag = from.tag;
            go.active = from.active;
            go.hideFlags = from.hideFlags;
            if (source is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            Transform t = go.transform;
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            map[from] = go;
            map[source] = t;
            foreach (Component c in from.components)
            {
                if (!(c is Transform))
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.go = go;
                    go.components.Add(copy);
                    map[c] = copy;
                    Added(copy);
                }
            }
            foreach (Transform child in source.children)
            {
                CopyTree(child, t, map);
            }
            return go;
        }

        // Copies the fields Unity would serialize: values, strings, Objects (remapped into the copy),
        // arrays and lists of those, and [Serializable] classes; other fields keep the constructor's value.
        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value;
                    // Every non-readonly field without [NonSerialized] goes to CopyValue, private
                    // ones included; Unity copies a private field only when it has
                    // [SerializeField], so a clone here can carry state that a Unity clone starts
                    // without.
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && CopyValue(f.GetValue(from), map, depth, out value))
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        private static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // A null field stays null in the clone; Unity's serializer gives a field of a
            // [Serializable] class a new instance in place of null.
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return true;
            }
            if (v is Object)
            {
                object mapped;
                if (map.TryGetValue(v, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            if (v is Delegate)
            {
                if (depth == 0)
                {
                    return false;
                }
                Delegate all = null;
                foreach (Delegate d in ((Delegate)v).GetInvocationList())
                {
                    object target;
                    // Delegates inside a copied object, such as a UnityEvent's listeners, are
                    // copied with each target inside the clone rebound to its copy, so a listener
                    // on the original's component calls the clone's component; Unity's copy keeps
                    // only persistent listeners set in the Inspector, not those added with
                    // AddListener.
                    all = Delegate.Combine(all, d.Target != null && map.TryGetValue(d.Target, out target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
                }
                result = all;
                return true;
            }
            Type type = v.GetType();
            if (type.IsArray)
            {
                Array source = (Array)v;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    CopyValue(source.GetValue(i), map, depth + 1, out element);
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v)
                {
                    object element;
                    CopyValue(item, map, depth + 1, out element);
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (v is Events.UnityEventBase || type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System")))
            {
                // Serializable instances are cloned only at depths 0 to 2; deeper ones stay shared
                // with the original, since result still holds v. Unity's serializer inlines nested
                // serializable classes down to depth 10 and stores each by its declared field
                // type, not its runtime type.
                if (depth < 3)
                {
                    result = memberwiseClone.Invoke(v, null);
                    CopyFields(v, result, type, map, depth + 1);
                }
                return true;
            }
            return false;
        }
    }
}
