// Stand-in for Unity's UnityEvent and UnityAction (engine not available here).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    // Listeners are one immutable delegate, so a copy made by Instantiate does not share later changes.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void RemoveListener(UnityAction call)
        {
            calls -= call;
        }

        public override void RemoveAllListeners()
        {
            calls = null;
        }

        public void Invoke()
        {
            if (calls != null) calls();
        }
    }
}
