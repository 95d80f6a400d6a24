// Stand-in for Unity's Component and Behaviour (engine not available here).

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        public override string name
        {
            get { return go != null ? go.name : base.name; }
            set { go.name = value; }
        }

        internal virtual bool isEnabled
        {
            get { return true; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool behaviourEnabled = true;

        public bool enabled
        {
            get { return behaviourEnabled; }
            set
            {
                if (behaviourEnabled != value)
                {
                    behaviourEnabled = value;
                    if (go != null)
                    {
                        Engine.SyncComponent(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return behaviourEnabled && go != null && go.activeInHierarchy; }
        }

        internal override bool isEnabled
        {
            get { return behaviourEnabled; }
        }
    }
}
