// Small working replacement of DOTween (DG.Tweening): not DOTween, only the members that src/ calls. Tweens advance
// in the Update of one object kept across scene loads; a tween that completes is killed and calls OnKill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InCubic }

    public class Tween
    {
        readonly float duration;
        readonly Action<float> apply;
        internal Action onComplete, onKill;
        internal bool unscaled, killed;
        float elapsed;
        /// <summary>
        /// Starts as Linear here, whereas DOTween's default ease is OutQuad, so a tween with no
        /// SetEase moves at a steady rate in this stub.
        /// </summary>
        Ease ease;

        internal Tween(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            TweenDriver.Add(this);
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // true: runs on unscaled time.
        public Tween SetUpdate(bool isIndependentUpdate)
        {
            unscaled = isIndependentUpdate;
            return this;
        }

        public Tween OnKill(Action action)
        {
            onKill = action;
            return this;
        }

        public void Kill(bool complete = false)
        {
            if (complete && !killed) Advance(duration);
            if (killed) return;
            killed = true;
            onKill?.Invoke();
        }

        internal void Advance(float dt)
        {
            elapsed += dt;
            float t = elapsed >= duration ? 1f : elapsed / duration;
            apply(ease == Ease.InCubic ? t * t * t : t);
            if (t < 1f) return;
            onComplete?.Invoke();
            Kill();
        }
    }

    class TweenDriver : MonoBehaviour
    {
        static TweenDriver driver;
        readonly List<Tween> tweens = new();

        internal static void Add(Tween tween)
        {
            if (driver == null)
            {
                var g = new GameObject("DOTween");
                DontDestroyOnLoad(g);
                driver = g.AddComponent<TweenDriver>();
            }
            driver.tweens.Add(tween);
        }

        void Update()
        {
            foreach (var tween in tweens.ToArray())
                if (!tween.killed) tween.Advance(tween.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            tweens.RemoveAll(tween => tween.killed);
        }
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, Action<float> onVirtualUpdate) =>
            new(duration, t => onVirtualUpdate(from + (to - from) * t));

        /// <summary>
        /// Runs on scaled time unless SetUpdate(true) is called, whereas DOTween's DelayedCall
        /// ignores the time scale by default.
        /// </summary>
        public static Tween DelayedCall(float delay, Action callback) => new(delay, t => { }) { onComplete = callback };
    }

    public static class ShortcutExtensions
    {
        public static Tween DOIntensity(this Light target, float endValue, float duration)
        {
            float from = target.intensity;
            return new Tween(duration, t => target.intensity = from + (endValue - from) * t);
        }

        public static Tween DOMove(this Rigidbody target, Vector3 endValue, float duration)
        {
            var from = target.position;
            return new Tween(duration, t => target.MovePosition(Vector3.Lerp(from, endValue, t)));
        }
    }
}
