// Stand-in for DOTween's shortcut tweens on Transform, and DOKill on Component (only those
// the game calls). The tween's target is the receiver, so DOKill / DOTween.Kill(receiver) stop it.
// The snapping flags the game passes are always false and are not modelled.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        static readonly System.Random random = new System.Random();

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.position, v => target.position = v, endValue, duration, DOTween.L);

        // The axis tweens change only their own axis, so three of them can run on one transform.
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.position.x, v => { var p = target.position; p.x = v; target.position = p; }, endValue, duration, DOTween.L);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration, DOTween.L);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.position.z, v => { var p = target.position; p.z = v; target.position = p; }, endValue, duration, DOTween.L);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(target, () => target.localScale, v => target.localScale = v, endValue, duration, DOTween.L);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => DOTween.To(target, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, DOTween.L);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => DOTween.To(target, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration, DOTween.L);

        // RotateMode.Fast (the default, the only one used): each Euler angle turns the short way.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
            => new Tweener(target, duration, () =>
            {
                Vector3 a = target.eulerAngles;
                Vector3 b = new Vector3(a.x + Turn(endValue.x - a.x), a.y + Turn(endValue.y - a.y), a.z + Turn(endValue.z - a.z));
                return e => target.eulerAngles = e == 1f ? endValue : DOTween.L(a, b, e);
            });

        static float Turn(float d) { d %= 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

        // The scale swings by punch and back, vibrato times, damped to the start scale; elasticity
        // scales the swings past the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return e =>
                {
                    float k = MathF.Sin(MathF.PI * e * (vibrato + 1));
                    k = e >= 1f ? 0f : (k < 0f ? k * elasticity : k) * (1f - e);
                    target.localScale = new Vector3(start.x + punch.x * k, start.y + punch.y * k, start.z + punch.z * k);
                };
            });

        // The local position jumps between random offsets of up to strength (vibrato per second,
        // shrinking to nothing with fadeOut) and ends back at the start. randomness is not modelled.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                int n = Math.Max(2, (int)(vibrato * duration));
                var points = new Vector3[n + 1];
                for (int i = 1; i < n; i++)
                {
                    float f = fadeOut ? 1f - (float)i / n : 1f;
                    points[i] = new Vector3(strength.x * R() * f, strength.y * R() * f, strength.z * R() * f);
                }
                return e =>
                {
                    float x = Math.Clamp(e, 0f, 1f) * n;
                    int i = Math.Min((int)x, n - 1);
                    Vector3 o = DOTween.L(points[i], points[i + 1], x - i);
                    target.localPosition = new Vector3(start.x + o.x, start.y + o.y, start.z + o.z);
                };
            });

        static float R() => (float)random.NextDouble() * 2f - 1f;
    }
}
