// Stand-in for DOTween's DOTween class: runs the live tweens once per frame (library not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        // The project's DOTween setting: true runs tweens in unscaled time, so they move while paused.
        public static bool defaultTimeScaleIndependent;

        internal static T Add<T>(T t) where T : Tween
        {
            // Subscribed anew each time, so the runner is hooked exactly once whatever the host did.
            Engine.updateListeners -= Update;
            Engine.updateListeners += Update;
            Engine.resetListeners -= tweens.Clear;
            Engine.resetListeners += tweens.Clear;
            tweens.Add(t);
            return t;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.killed && Equals(t.target, targetOrId))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            tweens.RemoveAll(IsOver);
            return count;
        }

        public static bool IsTweening(object targetOrId)
        {
            return tweens.Exists(t => !IsOver(t) && Equals(t.target, targetOrId));
        }

        private static bool IsOver(Tween t)
        {
            return t.killed || t.done;
        }

        private static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.nested)
                {
                    continue;
                }
                t.elapsed += defaultTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    t.Run(t.elapsed - t.delay);
                }
                catch (Exception e)
                {
                    t.killed = true;
                    Engine.errors.Add(e);
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(IsOver);
        }
    }
}
