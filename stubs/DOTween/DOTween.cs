// Stands in for DOTween (DG.Tweening), the tweening plug-in: tweens that change their target over the
// engine's frames (UnityEngine.Host.Frame), with delay, loops, eases, callbacks and sequences.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutQuart, OutCirc, OutExpo, InOutExpo, InBack, OutBack, OutBounce, Flash, InFlash, InOutFlash }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal float delay, duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        /// <summary>
        /// The ease starts at Linear, the first enum value; real DOTween starts every tween on
        /// Ease.OutQuad unless SetEase or its default setting says otherwise.
        /// </summary>
        internal Ease ease;
        internal bool unscaled, paused, started, complete, killed;
        internal Action onComplete;

        internal abstract void Begin();
        internal abstract void Apply(float f);
        internal abstract bool TargetGone();
        internal float Length => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        // Puts the target where it is `time` seconds after the tween began playing (delay included).
        internal void Goto(float time)
        {
            if (time < delay && !started) return;
            if (!started) { started = true; Begin(); }
            float p = Math.Max(0f, time - delay) / duration;
            int i = Math.Max(0, (int)Math.Ceiling(p) - 1);   // a loop's end belongs to that loop
            if (loops > 0 && i >= loops) i = loops - 1;
            float f = Math.Min(p - i, 1f);
            Apply(Eval(ease, loopType == LoopType.Yoyo && i % 2 == 1 ? 1f - f : f));
        }

        internal void Step(float scaled, float unscaledDelta)
        {
            if (killed || paused) return;
            if (TargetGone()) { killed = true; return; }
            elapsed += (unscaled ? unscaledDelta : scaled) * timeScale;
            Goto(Math.Min(elapsed, Length));
            if (elapsed >= Length) Finish();
        }

        void Finish() { complete = killed = true; onComplete?.Invoke(); }

        public void Play() { paused = false; }
        public void Pause() { paused = true; }
        public bool IsComplete() => complete;
        public void Kill(bool complete = false)
        {
            if (killed) return;
            killed = true;
            if (!complete) return;
            if (loops < 0) loops = 1;   // an endless tween completes at the end of a loop
            Goto(Length);
            Finish();
        }

        static float Eval(Ease e, float x)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f, n = 7.5625f, d = 2.75f;
            switch (e)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(x * Math.PI / 2);
                case Ease.OutQuart: return 1f - (float)Math.Pow(1 - x, 4);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.OutExpo: return x >= 1 ? 1f : 1f - (float)Math.Pow(2, -10 * x);
                case Ease.InOutExpo: return x <= 0 ? 0f : x >= 1 ? 1f : x < 0.5f ? (float)Math.Pow(2, 20 * x - 10) / 2 : (2 - (float)Math.Pow(2, 10 - 20 * x)) / 2;
                case Ease.InBack: return c3 * x * x * x - c1 * x * x;
                case Ease.OutBack: x -= 1; return 1 + c3 * x * x * x + c1 * x * x;
                case Ease.OutBounce:
                    if (x < 1 / d) return n * x * x;
                    if (x < 2 / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
                    if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
                    x -= 2.625f / d; return n * x * x + 0.984375f;
                case Ease.InFlash: return x * x;
                case Ease.InOutFlash: return x * x * (3 - 2 * x);
                // Flash falls through to linear here, and InFlash and InOutFlash are plain curves,
                // where DOTween's flash eases swing back and forth.
                default: return x;
            }
        }
    }

    public sealed class Tweener : Tween
    {
        internal UnityEngine.Object target;
        internal Func<Action<float>> begin;   // reads the start values, returns the setter for an eased 0..1
        Action<float> set;
        internal override void Begin() => set = begin();
        internal override void Apply(float f) => set(f);
        internal override bool TargetGone() => target == null;
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        readonly List<float> offsets = new List<float>();

        public Sequence Append(Tween t)
        {
            DOTween.active.Remove(t);
            items.Add(t);
            offsets.Add(duration);
            duration += t.Length;
            return this;
        }

        internal override void Begin() { }
        internal override void Apply(float f)
        {
            for (int i = 0; i < items.Count; i++) items[i].Goto(Math.Min(f * duration - offsets[i], items[i].Length));
        }
        internal override bool TargetGone() => items.Exists(t => t.TargetGone());
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            Host.Frame += (scaled, unscaled) =>
            {
                foreach (Tween t in active.ToArray()) t.Step(scaled, unscaled);
                active.RemoveAll(t => t.killed);
            };
            Host.Resetting += active.Clear;
        }

        public static void Init() { }
        public static Sequence Sequence() { var s = new Sequence(); active.Add(s); return s; }
        internal static Tweener To(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            var t = new Tweener { target = target, duration = duration, begin = begin };
            active.Add(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, Action action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static readonly System.Random random = new System.Random();
        static float L(float a, float b, float f) => a + (b - a) * f;

        /// <summary>
        /// The snapping argument is never read; in DOTween, true rounds the moved values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(t, duration, () => { Vector3 s = t.position; return f => t.position = s + (endValue - s) * f; });

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            DOTween.To(t, duration, () => { float s = t.position.y; return f => { Vector3 p = t.position; p.y = L(s, endValue, f); t.position = p; }; });

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            DOTween.To(t, duration, () => { Vector3 s = t.localScale; return f => t.localScale = new Vector3(L(s.x, endValue, f), L(s.y, endValue, f), L(s.z, endValue, f)); });

        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            DOTween.To(t, duration, () => { float s = t.localScale.x; return f => { Vector3 v = t.localScale; v.x = L(s, endValue, f); t.localScale = v; }; });

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            DOTween.To(t, duration, () => { float s = t.localScale.y; return f => { Vector3 v = t.localScale; v.y = L(s, endValue, f); t.localScale = v; }; });

        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato) =>
            t.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, 90f);

        // Random offsets within strength that fade out, back at the start at the end.
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato, float randomness) =>
            DOTween.To(t, duration, () =>
            {
                Vector3 s = t.localPosition;
                return f =>
                {
                    // The randomness argument is never read: each axis jumps to a fresh random
                    // offset every frame. DOTween instead uses randomness to bound the change of
                    // shake direction and spreads the vibrato count over the duration.
                    float k = f >= 1 ? 0f : 1 - f;
                    t.localPosition = s + new Vector3(strength.x * R(), strength.y * R(), strength.z * R()) * k;
                };
            });
        static float R() => (float)random.NextDouble() * 2 - 1;

        // Moves from the current position through the waypoints, straight or on a Catmull-Rom curve.
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution) =>
            DOTween.To(t, duration, () =>
            {
                // Resolution and pathMode are never read. The curve is worked out exactly between
                // points, the tween takes equal time per segment whatever its length, and the
                // object is not turned along the path.
                var p = new Vector3[path.Length + 1];
                p[0] = t.position;
                path.CopyTo(p, 1);
                return f =>
                {
                    int n = p.Length - 1;
                    float x = Math.Max(0f, Math.Min(f, 1f)) * n;
                    int i = Math.Min((int)x, n - 1);
                    float u = x - i;
                    Vector3 a = p[i], b = p[i + 1], a0 = p[Math.Max(i - 1, 0)], b1 = p[Math.Min(i + 2, n)];
                    t.position = pathType == PathType.Linear ? a + (b - a) * u
                        : (a * 2f + (b - a0) * u + (a0 * 2f - a * 5f + b * 4f - b1) * (u * u) + (a * 3f - a0 - b * 3f + b1) * (u * u * u)) * 0.5f;
                };
            });

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.To(g, duration, () => { float s = g.color.a; return f => { Color c = g.color; c.a = L(s, endValue, f); g.color = c; }; });

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            DOTween.To(g, duration, () => { Color s = g.color; return f => g.color = new Color(L(s.r, endValue.r, f), L(s.g, endValue.g, f), L(s.b, endValue.b, f), L(s.a, endValue.a, f)); });

        public static Tweener DOFillAmount(this Image i, float endValue, float duration) =>
            DOTween.To(i, duration, () => { float s = i.fillAmount; return f => i.fillAmount = L(s, endValue, f); });
    }
}
