// Stand-in for DOTween's Tween, Tweener, Sequence, Ease and TweenCallback (library not available here).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear, InQuad, OutQuad, InCubic, OutCubic, OutQuint, InExpo, OutExpo, OutCirc, InBack, OutBack, InOutBack, Flash
    }

    public enum RotateMode
    {
        Fast
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool speedBased, begun, done, killed, nested;
        internal TweenCallback onComplete;

        internal virtual void Begin()
        {
        }

        internal abstract void Goto(float position);

        internal bool TargetGone
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }
        }

        // Plays the tween at p seconds after its delay; completes it once p reaches the duration.
        internal void Run(float p)
        {
            if (done || killed || p < 0f)
            {
                return;
            }
            if (TargetGone)
            {
                killed = true;
                return;
            }
            if (!begun)
            {
                begun = true;
                Begin();
            }
            Goto(Math.Min(p, duration));
            if (p >= duration)
            {
                done = true;
                if (onComplete != null) onComplete();
            }
        }

        public void Kill(bool complete = false)
        {
            if (complete)
            {
                Run(float.MaxValue);
            }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        // Reads the start value when the tween starts and returns the setter for an eased 0..1.
        private Func<Tweener, Action<float>> setup;
        private Action<float> apply;
        internal float distance;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
        }

        internal override void Begin()
        {
            apply = setup(this);
            if (speedBased)
            {
                duration = duration > 0f ? distance / duration : 0f;
            }
        }

        internal override void Goto(float p)
        {
            apply(duration > 0f ? Evaluate(ease, p / duration) : 1f);
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            float u = t - 1f;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return u * u * u + 1f;
                case Ease.OutQuint: return u * u * u * u * u + 1f;
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * u);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - u * u);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: return u * u * ((s + 1f) * u + s) + 1f;
                case Ease.InOutBack:
                    const float s2 = s * 1.525f;
                    float d = t * 2f;
                    if (d < 1f) return 0.5f * d * d * ((s2 + 1f) * d - s2);
                    d -= 2f;
                    return 0.5f * (d * d * ((s2 + 1f) * d + s2) + 2f);
                case Ease.Flash: return t > 0f ? 1f : 0f;
                default: return t;
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();
        private readonly List<float> starts = new List<float>();
        private float lastStart;

        internal void Insert(float at, Tween t)
        {
            if (t == null)
            {
                return;
            }
            t.nested = true;
            DOTween.tweens.Remove(t);
            items.Add(t);
            starts.Add(at);
            duration = Math.Max(duration, at + t.delay + t.duration);
        }

        internal void Add(Tween t, bool join)
        {
            float at = join ? lastStart : duration;
            lastStart = at;
            Insert(at, t);
        }

        internal void Pad(float interval)
        {
            duration += interval;
        }

        /// <summary>
        /// A Sequence's own ease is never applied here, so SetEase on a Sequence has no effect,
        /// unlike DOTween, where a sequence's ease reshapes its whole timeline.
        /// </summary>
        internal override void Goto(float p)
        {
            // At the end every item completes, whatever rounding left of its span.
            if (p >= duration) p = float.MaxValue;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Run(p - starts[i] - items[i].delay);
            }
        }
    }
}
