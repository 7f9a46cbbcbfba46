// Stand-in for DOTween (namespaces DG.Tweening, DG.Tweening.Core): a small working tween engine with
// only what the game calls. A tween plays on creation and is advanced once a frame by a hidden
// DontDestroyOnLoad GameObject whose Update steps it by Time.deltaTime (Time.unscaledDeltaTime after
// SetUpdate(true)). The start value is read when the tween starts (after its delay); at the end the
// end value is set, OnComplete fires and the tween is killed. A tween whose target is a destroyed
// UnityEngine.Object is killed. A tween of duration 0 completes on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The frame driver (the engine calls Update on it every frame).
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Tick(Time.deltaTime, Time.unscaledDeltaTime);
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    // Only the eases the game names, plus OutQuad, DOTween's default ease.
    public enum Ease { Linear, OutQuad, InCubic, InOutSine, OutExpo, OutElastic, InBack, OutBack, InOutBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, position;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, active = true, complete, nested;
        internal TweenCallback onComplete;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            DOTween.Add(this);
        }

        // Moves the tween to time t (delay included); completes it once t reaches the end.
        internal void Goto(float t)
        {
            if (!active || complete) return;
            if (target is UnityEngine.Object o && o == null) { DOTween.Remove(this); return; }
            position = t;
            if (t < delay) return;
            bool done = t - delay >= duration;
            Render(done ? duration : t - delay, done);
            if (!done) return;
            complete = true;
            onComplete?.Invoke();
            if (!nested) DOTween.Remove(this);
        }

        internal abstract void Render(float time, bool done);
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup; // reads the start value, returns the setter of eased progress
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup) : base(target, duration)
        {
            this.startup = startup;
        }

        internal override void Render(float time, bool done)
        {
            apply ??= startup();
            apply(done ? 1f : Eval(ease, time / duration));
        }

        // Robert Penner's easing curves (back overshoot 1.70158, elastic period 0.3).
        static float Eval(Ease ease, float t)
        {
            const float s = 1.70158f, s2 = s * 1.525f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutElastic: return t <= 0f ? 0f : MathF.Pow(2f, -10f * t) * MathF.Sin((t - 0.075f) * 2f * MathF.PI / 0.3f) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * ((s2 + 1f) * t - s2);
                    t -= 2f; return 0.5f * (t * t * ((s2 + 1f) * t + s2) + 2f);
                default: return -t * (t - 2f);
            }
        }
    }

    // Children run in order on the sequence's own clock; callbacks fire when the clock reaches them.
    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();

        internal Sequence() : base(null, 0f) { }

        internal override void Render(float time, bool done)
        {
            for (int i = 0; i < items.Count && active; i++)
            {
                var (at, tween, callback) = items[i];
                if (at > time) break;
                if (callback != null) { items[i] = (at, null, null); callback(); }
                else tween?.Goto(done ? float.MaxValue : time - at);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        internal static DOTweenComponent Driver
        {
            get
            {
                if (driver == null)
                {
                    Clear(); // a destroyed driver (the player was reset) leaves its tweens behind
                    var go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    driver = go.AddComponent<DOTweenComponent>();
                }
                return driver;
            }
        }

        internal static void Add(Tween t) { _ = Driver; tweens.Add(t); }
        internal static void Remove(Tween t) { t.active = false; tweens.Remove(t); }

        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (t.active) t.Goto(t.position + (t.unscaled ? unscaledDeltaTime : deltaTime));
        }

        internal static void Nest(Tween t) { tweens.Remove(t); t.nested = true; }

        internal static float L(float a, float b, float e) => e == 1f ? b : a + (b - a) * e;
        internal static Vector3 L(Vector3 a, Vector3 b, float e) => new Vector3(L(a.x, b.x, e), L(a.y, b.y, e), L(a.z, b.z, e));
        internal static Color L(Color a, Color b, float e) => new Color(L(a.r, b.r, e), L(a.g, b.g, e), L(a.b, b.b, e), L(a.a, b.a, e));

        // A tween of target from the getter's value (read at start) to end.
        internal static Tweener To<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
            => new Tweener(target, duration, () => { T start = getter(); return e => setter(lerp(start, end, e)); });

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => To(null, getter, setter, endValue, duration, L);

        public static Sequence Sequence() => new Sequence();

        // Kills the tweens whose target is targetOrId (completing them first if asked).
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && t.target == targetOrId)
                {
                    if (complete) t.Goto(float.MaxValue);
                    Remove(t);
                    n++;
                }
            return n;
        }

        // Kills every tween, without completing any.
        public static void Clear()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => new Tweener(null, duration, () => e => onVirtualUpdate(DOTween.L(from, to, e)));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Nest(t);
            s.items.Add((s.duration, t, null));
            s.duration += t.delay + t.duration;
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.items.Add((s.duration, null, callback)); return s; }
    }

    public static class TweenExtensions
    {
        // Tweens play on creation and the game never pauses one, so Play has nothing left to start.
        public static T Play<T>(this T t) where T : Tween => t;

        // A coroutine on the driver that ends when the tween completes or is killed.
        public static YieldInstruction WaitForCompletion(this Tween t) => DOTween.Driver.StartCoroutine(Wait(t));

        static IEnumerator Wait(Tween t)
        {
            while (t.active && !t.complete) yield return null;
        }
    }
}
