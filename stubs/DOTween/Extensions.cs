// Stand-in for DOTween's settings and shortcut extension methods (library not available here).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // The duration given to the shortcut becomes a speed in units per second.
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            // Only DOAnchorPos and DOAnchorPosY set a distance here, so any other shortcut made
            // speed-based gets a duration of zero and jumps to its end value on its first frame;
            // DOTween moves those at the given speed too.
            t.speedBased = isSpeedBased;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, false);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(t, true);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.Pad(interval);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        internal static Tweener To(object target, float duration, Func<Tweener, Action<float>> setup)
        {
            return DOTween.Add(new Tweener(target, duration, setup));
        }

        internal static float Lerp(float a, float b, float x)
        {
            return a + (b - a) * x;
        }

        internal static Color Lerp(Color a, Color b, float x)
        {
            return new Color(Lerp(a.r, b.r, x), Lerp(a.g, b.g, x), Lerp(a.b, b.b, x), Lerp(a.a, b.a, x));
        }

        private static float Turn(float from, float to)
        {
            float d = (to - from) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, delegate
            {
                Vector3 a = target.localScale;
                return delegate(float x) { target.localScale = a + (endValue - a) * x; };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return To(target, duration, delegate
            {
                Vector3 a = target.eulerAngles;
                // Fast: each angle takes the shorter way round.
                Vector3 d = new Vector3(Turn(a.x, endValue.x), Turn(a.y, endValue.y), Turn(a.z, endValue.z));
                return delegate(float x) { target.eulerAngles = a + d * x; };
            });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return To(target, duration, delegate
            {
                float a = target.color.a;
                return delegate(float x)
                {
                    Color c = target.color;
                    c.a = Lerp(a, endValue, x);
                    target.color = c;
                };
            });
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.To(target, duration, delegate
            {
                float a = target.alpha;
                return delegate(float x) { target.alpha = ShortcutExtensions.Lerp(a, endValue, x); };
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.To(target, duration, delegate
            {
                float a = target.color.a;
                return delegate(float x)
                {
                    Color c = target.color;
                    c.a = ShortcutExtensions.Lerp(a, endValue, x);
                    target.color = c;
                };
            });
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.To(target, duration, delegate
            {
                Color a = target.color;
                return delegate(float x) { target.color = ShortcutExtensions.Lerp(a, endValue, x); };
            });
        }

        // Reveals the new text one character at a time.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            return ShortcutExtensions.To(target, duration, delegate
            {
                // richTextEnabled is ignored here, so rich-text tags are revealed one character at
                // a time like any other text, unlike DOTween, which with it true keeps tags whole.
                return delegate(float x) { target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * Mathf.Clamp01(x))); };
            });
        }

        /// <summary>
        /// snapping is ignored here and in DOAnchorPosY, so positions keep their fractions, whereas
        /// DOTween rounds them to whole values when it is true.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.To(target, duration, delegate(Tweener t)
            {
                Vector2 a = target.anchoredPosition;
                t.distance = (endValue - a).magnitude;
                return delegate(float x) { target.anchoredPosition = a + (endValue - a) * x; };
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.To(target, duration, delegate(Tweener t)
            {
                Vector2 a = target.anchoredPosition;
                t.distance = Math.Abs(endValue - a.y);
                return delegate(float x) { target.anchoredPosition = new Vector2(target.anchoredPosition.x, ShortcutExtensions.Lerp(a.y, endValue, x)); };
            });
        }

        // Jolts the position randomly, weaker as the shake goes on, and ends where it started.
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength, int vibrato, float randomness, bool snapping)
        {
            // vibrato, randomness and snapping are ignored here: a new random direction is drawn
            // each frame and the strength falls off linearly, which DOTween shapes with those
            // arguments.
            Tweener tw = ShortcutExtensions.To(target, duration, delegate
            {
                Vector2 a = target.anchoredPosition;
                return delegate(float x)
                {
                    float r = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
                    target.anchoredPosition = x >= 1f ? a : a + new Vector2(Mathf.Cos(r), Mathf.Sin(r)) * strength * (1f - x);
                };
            });
            tw.ease = Ease.Linear;
            return tw;
        }
    }
}
