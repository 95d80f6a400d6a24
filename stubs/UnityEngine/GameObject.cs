// Stand-in for Unity's GameObject (engine not available here).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool isAsset;
        internal int sceneHandle;
        internal bool active = true;

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            tag = "Untagged";
            transformComponent = new Transform();
            transformComponent.go = this;
            this.components.Add(transformComponent);
            if (!asset)
            {
                sceneHandle = SceneManager.TargetHandle();
                Engine.objects.Add(this);
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here; Unity throws when setting a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform t = transformComponent;
                while (true)
                {
                    if (!t.go.active)
                    {
                        return false;
                    }
                    if (t.parent == null)
                    {
                        return !t.go.isAsset;
                    }
                    t = t.parent;
                }
            }
        }

        public Scene scene
        {
            get
            {
                GameObject root = transformComponent.root.go;
                return root.isAsset ? new Scene() : new Scene(root.sceneHandle);
            }
        }

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Engine.Sync(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transformComponent.GetType() == type)
                {
                    return transformComponent;
                }
                c = transformComponent.ReplaceWith((Transform)Activator.CreateInstance(type, true));
            }
            else
            {
                c = (Component)Activator.CreateInstance(type, true);
                c.go = this;
                components.Add(c);
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new Type[] { require.m_Type0, require.m_Type1 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transformComponent, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.go.activeSelf)
            {
                return;
            }
            found.AddRange(t.go.GetComponents<T>());
            foreach (Transform child in t.children.ToArray())
            {
                Collect(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                T c = t.go.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Calls each live component whether the object is active or not, and does nothing when no
        /// component has the method; Unity sends no messages to inactive objects and by default
        /// logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed)
                {
                    Engine.Call(c, methodName, value);
                }
            }
        }

        /// <summary>
        /// Matches the whole name only; Unity's Find also treats a name containing a slash as a
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag no object uses just gives an empty array here; Unity throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }
    }
}
