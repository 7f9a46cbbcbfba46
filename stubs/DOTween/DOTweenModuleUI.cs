// Stand-in for DOTween's UI shortcut tweens (DOTweenModuleUI) on Image and Text, and its Camera
// shortcut: the tweens on types from the UI stand-ins, only those the game calls. The tween's target
// is the receiver.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
            => DOTween.To(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration, DOTween.L);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => DOTween.To(target, () => target.color, v => target.color = v, endValue, duration, DOTween.L);

        public static Tweener DOColor(this Text target, Color endValue, float duration)
            => DOTween.To(target, () => target.color, v => target.color = v, endValue, duration, DOTween.L);

        // Only the alpha moves; the colour channels are read live.
        public static Tweener DOFade(this Image target, float endValue, float duration)
            => DOTween.To(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, DOTween.L);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.To(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, DOTween.L);
    }
}
