// Small working replacement for DOTween (DG.Tweening): the tweens that src/ starts, linear on the
// engine stand-in's clock.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Yoyo }

    public class Tween
    {
        internal Action<float> apply;
        internal float duration, start = Time.time;
        internal int loops = 1;
        internal TweenCallback onComplete;
        bool playing = true;

        public bool IsPlaying() => playing;

        public void Kill(bool complete)
        {
            if (complete) Complete();
            playing = false;
        }

        // Goes to where the last loop ends, then calls OnComplete.
        public void Complete()
        {
            if (!playing) return;
            playing = false;
            apply(loops % 2);
            if (onComplete != null) onComplete();
        }

        internal void Update()
        {
            float loop = duration > 0f ? (Time.time - start) / duration : loops;
            if (loop >= loops) Complete();
            else apply((int)loop % 2 == 0 ? loop % 1f : 1f - loop % 1f);
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static List<Tween> running = new List<Tween>();

        static DOTween()
        {
            Engine.OnFrame += () =>
            {
                foreach (Tween tween in running.ToArray()) if (tween.IsPlaying()) tween.Update();
                running.RemoveAll(tween => !tween.IsPlaying());
            };
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float from = getter();
            return Run(t => setter(from * (1f - t) + endValue * t), duration);
        }

        internal static Tweener Run(Action<float> apply, float duration)
        {
            Tweener tween = new Tweener { apply = apply, duration = duration };
            running.Add(tween);
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        // Every loop in src/ is a yoyo.
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            // The loop type is ignored. A loops of -1, endless in DOTween, completes on the first
            // frame here and applies -1, past the start value.
            tween.loops = loops;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return DOTween.Run(t => target.localScale = Vector3.Lerp(from, endValue, t), duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localPosition;
            return DOTween.Run(t => target.localPosition = Vector3.Lerp(from, endValue, t), duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            Vector3 from = target.position;
            return DOTween.Run(t => target.position = Vector3.Lerp(from, new Vector3(from.x, endValue, from.z), t), duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) => ColorTo(target.color, endValue, c => target.color = c, duration);
        public static Tweener DOColor(this Image target, Color endValue, float duration) => ColorTo(target.color, endValue, c => target.color = c, duration);
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) => ColorTo(target.color, new Color(target.color.r, target.color.g, target.color.b, endValue), c => target.color = c, duration);

        static Tweener ColorTo(Color from, Color to, Action<Color> set, float duration) => DOTween.Run(t => set(Color.Lerp(from, to, t)), duration);
    }
}
