// Stand-in for FairyGUI: the UI clock on EngineLoop.OnTick, GTween/GTweener (linear, whatever the ease) and TypingEffect.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Runs the FairyGUI per-frame handlers from EngineLoop.OnTick; EngineLoop.Reset clears them and the stage.</summary>
    internal static class UIClock
    {
        static readonly List<Action> handlers = new List<Action>();

        static UIClock()
        {
            EngineLoop.OnTick += Update;
            EngineLoop.OnReset += OnReset;
        }

        internal static void Init()
        {
        }

        internal static void Add(Action handler)
        {
            handlers.Add(handler);
        }

        internal static void Remove(Action handler)
        {
            handlers.Remove(handler);
        }

        static void Update()
        {
            foreach (Action h in handlers.ToArray())
            {
                if (handlers.Contains(h))
                {
                    h();
                }
            }
        }

        static void OnReset()
        {
            handlers.Clear();
            GTween.Clear();
            GRoot.Reset();
            Stage.inst.touchTarget = null;
            ScrollPane.isHengZidong = false;
            ScrollPane.draggingPane = null;
        }
    }

    public enum EaseType
    {
        SineOut, SineInOut,
        BackOut
    }

    public enum TweenPropType
    {
        None,
        X,
        Y,
        Z,
        XY,
        Position,
        Width,
        Height,
        Size,
        ScaleX,
        ScaleY,
        Scale,
        Rotation,
        Alpha,
        Progress
    }

    public delegate void GTweenCallback();
    public delegate void GTweenCallback1(GTweener tweener);

    public class TweenValue
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public double d;

        public Vector2 vec2
        {
            get { return new Vector2(x, y); }
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public Vector3 vec3
        {
            get { return new Vector3(x, y, z); }
            set
            {
                x = value.x;
                y = value.y;
                z = value.z;
            }
        }

    }

    public static class GTween
    {
        static readonly List<GTweener> active = new List<GTweener>();

        public static GTweener To(float startValue, float endValue, float duration)
        {
            return Start(new Vector4(startValue, 0, 0, 0), new Vector4(endValue, 0, 0, 0), duration);
        }

        public static GTweener To(Vector2 startValue, Vector2 endValue, float duration)
        {
            return Start(new Vector4(startValue.x, startValue.y, 0, 0), new Vector4(endValue.x, endValue.y, 0, 0), duration);
        }

        static GTweener Start(Vector4 start, Vector4 end, float duration)
        {
            GTweener t = new GTweener(start, end, duration);
            active.Add(t);
            UIClock.Add(t.Update);
            return t;
        }

        internal static void Finished(GTweener t)
        {
            active.Remove(t);
            UIClock.Remove(t.Update);
        }

        public static void Kill(object target)
        {
            Kill(target, false);
        }

        public static void Kill(object target, bool complete)
        {
            foreach (GTweener t in active.ToArray())
            {
                if (t.target == target)
                {
                    t.Kill(complete);
                }
            }
        }

        internal static void Clear()
        {
            active.Clear();
        }
    }

    /// <summary>A tween on the engine clock; values move linearly (the ease type is kept but not applied).</summary>
    public class GTweener
    {
        readonly Vector4 _start;
        readonly Vector4 _end;
        float _elapsed;
        GTweenCallback _onUpdate;
        GTweenCallback1 _onUpdate1;
        GTweenCallback _onComplete;
        GTweenCallback1 _onComplete1;

        public TweenValue value { get; private set; }
        public TweenValue deltaValue { get; private set; }
        public float duration { get; private set; }
        public float delay { get; private set; }
        public EaseType easeType { get; private set; }
        public object target { get; private set; }
        public TweenPropType propType { get; private set; }
        public bool completed { get; private set; }
        public bool killed { get; private set; }
        public float normalizedTime { get; private set; }
        /// <summary>
        /// Nothing here changes it, so it stays 1; FairyGUI's GTweener lets SetTimeScale change it.
        /// </summary>
        float _timeScale = 1;

        internal GTweener(Vector4 start, Vector4 end, float duration)
        {
            _start = start;
            _end = end;
            this.duration = duration;
            value = Make(start);
            deltaValue = new TweenValue();
        }

        static TweenValue Make(Vector4 v)
        {
            TweenValue t = new TweenValue();
            t.x = v.x;
            t.y = v.y;
            t.z = v.z;
            t.w = v.w;
            t.d = v.x;
            return t;
        }

        public GTweener SetDelay(float value)
        {
            delay = value;
            return this;
        }

        public GTweener SetEase(EaseType value)
        {
            easeType = value;
            return this;
        }

        public GTweener SetTarget(object value, TweenPropType propType)
        {
            target = value;
            this.propType = propType;
            return this;
        }

        public GTweener OnComplete(GTweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }

        public GTweener OnComplete(GTweenCallback1 callback)
        {
            _onComplete1 = callback;
            return this;
        }

        /// <summary>Stops the tween; with complete, jumps to the end value and calls OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (killed || completed)
            {
                return;
            }
            killed = true;
            GTween.Finished(this);
            if (complete)
            {
                Apply(1);
                Complete();
            }
        }

        internal void Update()
        {
            if (killed || completed)
            {
                return;
            }
            _elapsed += Time.deltaTime * _timeScale;
            if (_elapsed < delay)
            {
                return;
            }
            // Progress is linear whatever easeType holds, so in-between values differ from
            // FairyGUI. FairyGUI passes progress through the chosen ease curve. Only the start and
            // end values match.
            float t = duration > 0 ? Math.Min(1f, (_elapsed - delay) / duration) : 1f;
            Apply(t);
            if (_onUpdate != null)
            {
                _onUpdate();
            }
            if (_onUpdate1 != null)
            {
                _onUpdate1(this);
            }
            if (t >= 1f)
            {
                completed = true;
                GTween.Finished(this);
                Complete();
            }
        }

        void Complete()
        {
            if (_onComplete != null)
            {
                _onComplete();
            }
            if (_onComplete1 != null)
            {
                _onComplete1(this);
            }
        }

        void Apply(float t)
        {
            normalizedTime = t;
            TweenValue old = Make(new Vector4(value.x, value.y, value.z, value.w));
            value.x = _start.x + (_end.x - _start.x) * t;
            value.y = _start.y + (_end.y - _start.y) * t;
            value.z = _start.z + (_end.z - _start.z) * t;
            value.w = _start.w + (_end.w - _start.w) * t;
            value.d = value.x;
            deltaValue.x = value.x - old.x;
            deltaValue.y = value.y - old.y;
            deltaValue.z = value.z - old.z;
            deltaValue.w = value.w - old.w;
            GObject g = target as GObject;
            if (g == null || g.isDisposed)
            {
                return;
            }
            switch (propType)
            {
                case TweenPropType.X: g.x = value.x; break;
                case TweenPropType.Y: g.y = value.x; break;
                case TweenPropType.Z: g.z = value.x; break;
                case TweenPropType.XY: g.xy = value.vec2; break;
                case TweenPropType.Position: g.position = value.vec3; break;
                case TweenPropType.Width: g.width = value.x; break;
                case TweenPropType.Height: g.height = value.x; break;
                case TweenPropType.Size: g.size = value.vec2; break;
                case TweenPropType.ScaleX: g.scaleX = value.x; break;
                case TweenPropType.ScaleY: g.scaleY = value.x; break;
                case TweenPropType.Scale: g.scale = value.vec2; break;
                case TweenPropType.Rotation: g.rotation = value.x; break;
                case TweenPropType.Alpha: g.alpha = value.x; break;
                case TweenPropType.Progress:
                    GProgressBar bar = g as GProgressBar;
                    if (bar != null)
                    {
                        bar.value = value.x;
                    }
                    break;
            }
        }
    }

    /// <summary>Types a text field's text out: Start hides it, each Print shows one more character.</summary>
    public class TypingEffect
    {
        readonly GTextField _textField;
        string _fullText = string.Empty;
        int _printed;
        bool _started;

        public TypingEffect(GTextField textField)
        {
            _textField = textField;
        }

        public void Start()
        {
            _fullText = _textField.text ?? string.Empty;
            _printed = 0;
            _started = true;
            _textField.text = string.Empty;
        }

        /// <summary>Shows the next character; false when all is shown.</summary>
        public bool Print()
        {
            if (!_started)
            {
                return false;
            }
            if (_printed >= _fullText.Length)
            {
                _started = false;
                return false;
            }
            _printed++;
            // This stub rewrites the field's text with a growing prefix, so the text reads back
            // partial while typing. FairyGUI's TypingEffect keeps the full text and reveals glyphs
            // through their vertices.
            _textField.text = _fullText.Substring(0, _printed);
            return true;
        }
    }
}
