// Stand-in for DOTween (DG.Tweening): the transform tweens the game uses, moving on the engine clock (EngineLoop.OnTick).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only seven of DOTween's many eases exist here. OutQuad, which is also every tween's default,
    /// is handled by the default branch of Evaluate.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad
    }

    public abstract class Tween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        static Tween()
        {
            EngineLoop.OnReset += () =>
            {
                foreach (Tween tween in running.ToArray())
                {
                    tween.Stop();
                }
            };
        }

        public object target;
        public TweenCallback onComplete;
        internal Ease ease = Ease.OutQuad;
        internal float duration;
        internal float elapsed;
        private Action tick;

        public bool active { get; private set; }

        internal void Start()
        {
            active = true;
            running.Add(this);
            tick = () => Advance(Time.deltaTime);
            EngineLoop.OnTick += tick;
        }

        private void Advance(float deltaTime)
        {
            if (!active)
            {
                return;
            }
            if (target is UnityEngine.Object && (UnityEngine.Object)target == null)
            {
                Kill();
                return;
            }
            elapsed += deltaTime;
            float t = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            Apply(Evaluate(ease, t));
            if (t >= 1f)
            {
                Stop();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        /// <summary>Stops the tween; with complete it jumps to the end and calls OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            Stop();
            if (complete)
            {
                Apply(1f);
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        private void Stop()
        {
            active = false;
            running.Remove(this);
            EngineLoop.OnTick -= tick;
        }

        protected abstract void Apply(float t);

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>A tween of one float between two values, written through a setter.</summary>
    public class Tweener : Tween
    {
        private readonly float from;
        private readonly float to;
        private readonly Action<float> setter;

        internal Tweener(object target, float from, float to, float duration, Action<float> setter)
        {
            this.target = target;
            this.from = from;
            this.to = to;
            this.duration = duration;
            this.setter = setter;
        }

        protected override void Apply(float t)
        {
            setter(from + (to - from) * t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            Tweener tweener = new Tweener(target, target.localPosition.x, endValue, duration, x =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(snapping ? (float)Math.Round(x) : x, p.y, p.z);
            });
            tweener.Start();
            return tweener;
        }

        /// <summary>Kills every running tween of the target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            List<Tween> found = Tween.running.FindAll(t => ReferenceEquals(t.target, target));
            foreach (Tween tween in found)
            {
                tween.Kill(complete);
            }
            return found.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }
}
