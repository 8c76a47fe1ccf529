// Stand-in for DOTween (namespaces DG.Tweening and DG.Tweening.Core), DOTween Pro's DOTweenPath
// and Cartoon FX's CFX_Demo_Translate: tweens that move, scale, rotate and fade their targets
// over the frame loop's time. The Unity stand-in advances them through TweenEngine.Update in its
// Update phase and drops them through TweenEngine.Clear. Only what this project's scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InSine,
        OutSine,
        InBack,
        OutBack,
        InOutBack,
        InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public delegate void TweenCallback();

    // One tween. Every value is carried as a Vector3: a single value (an axis, a uniform scale,
    // an alpha) sits in all three components and its setter reads x.
    public class Tween
    {
        internal readonly UnityEngine.Object target;
        internal bool active = true;
        internal Ease easeType = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal TweenCallback onComplete;
        internal bool endIsStart;       // shakes and punches end where they began
        internal bool shortestRotation; // RotateMode.Fast
        internal bool hasFrom;
        internal Vector3 startValue;

        private readonly float duration;
        private readonly Func<Vector3> getter;
        private readonly Action<Vector3> setter;
        private readonly Func<Vector3, Vector3, float, Vector3> shape; // (start, end, eased time) to value
        private Vector3 endValue;
        private bool started;
        private float elapsed;

        // Frame times summed in floats fall short of a round duration by a hair.
        private const float TimeTolerance = 1e-4f;

        internal Tween(UnityEngine.Object target, float duration, Func<Vector3> getter, Action<Vector3> setter,
            Vector3 endValue, Func<Vector3, Vector3, float, Vector3> shape = null)
        {
            this.target = target;
            this.duration = duration;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.shape = shape;
            TweenEngine.Add(this);
        }

        internal void SetValue(Vector3 value)
        {
            setter(value);
        }

        // Takes the start value, as DOTween does once the delay has passed.
        private void Begin()
        {
            started = true;
            if (!hasFrom)
            {
                startValue = getter();
            }
            if (endIsStart)
            {
                endValue = startValue;
            }
            if (shortestRotation)
            {
                Vector3 d = endValue - startValue;
                endValue = startValue + new Vector3(WrapAngle(d.x), WrapAngle(d.y), WrapAngle(d.z));
            }
        }

        private static float WrapAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }
            return angle;
        }

        // Sets the value at time t (0..1) of the given loop.
        private void Apply(int loop, float t)
        {
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            float eased = EaseManager.Evaluate(easeType, backwards ? 1f - t : t);
            Vector3 shift = loopType == LoopType.Incremental ? (endValue - startValue) * loop : Vector3.zero;
            Vector3 from = startValue + shift;
            Vector3 to = endValue + shift;
            setter(shape != null ? shape(from, to, eased) : Vector3.LerpUnclamped(from, to, eased));
        }

        internal void Advance(float deltaTime)
        {
            if (!active)
            {
                return;
            }
            if (target == null)
            {
                active = false;
                return;
            }
            if (!started)
            {
                delay -= deltaTime;
                if (delay > TimeTolerance)
                {
                    return;
                }
                deltaTime = Math.Max(-delay, 0f);
                Begin();
            }
            elapsed += deltaTime;
            if (loops >= 0 && (duration <= 0f || elapsed >= duration * loops - TimeTolerance))
            {
                Complete();
            }
            else if (duration <= 0f)
            {
                Apply(0, 1f);
            }
            else
            {
                int loop = (int)(elapsed / duration);
                Apply(loop, (elapsed - loop * duration) / duration);
            }
        }

        // Sets the final value and fires OnComplete once. Infinite loops can't complete:
        // they only stop, as in DOTween.
        internal void Complete()
        {
            if (!active)
            {
                return;
            }
            active = false;
            if (target == null || loops < 0)
            {
                return;
            }
            if (!started)
            {
                Begin();
            }
            Apply(loops - 1, 1f);
            if (onComplete != null)
            {
                try
                {
                    onComplete();
                }
                catch (Exception e)
                {
                    // Logged, and the other tweens go on.
                    Application.Raise(e.ToString(), LogType.Exception);
                }
            }
        }
    }

    // The chained settings. Extension methods, as in DOTween, so a null tween is ignored;
    // each returns the same tween.
    public static class TweenSettingsExtensions
    {
        public static Tween SetEase(this Tween t, Ease ease)
        {
            if (t != null)
            {
                t.easeType = ease;
            }
            return t;
        }

        // loops: -1 for infinite.
        public static Tween SetLoops(this Tween t, int loops, LoopType loopType = LoopType.Restart)
        {
            if (t != null)
            {
                t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
                t.loopType = loopType;
            }
            return t;
        }

        public static Tween SetDelay(this Tween t, float delay)
        {
            if (t != null)
            {
                t.delay = delay;
            }
            return t;
        }

        // Starts a single-value tween (an axis, a uniform scale, an alpha) from this value,
        // which is set on the target right away.
        public static Tween From(this Tween t, float fromValue)
        {
            if (t != null)
            {
                t.hasFrom = true;
                t.startValue = Vector3.one * fromValue;
                t.SetValue(t.startValue);
            }
            return t;
        }

        public static Tween OnComplete(this Tween t, TweenCallback action)
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween; with complete, first sets its end value and fires OnComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            t.active = false;
        }
    }

    // The DOxxx shortcuts. A tween's target is the object DOxxx was called on.
    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) =>
            new Tween(target, duration, () => target.position, v => target.position = v, endValue);

        public static Tween DOMoveX(this Transform target, float endValue, float duration) =>
            OneValue(target, duration, () => target.position.x, x =>
            {
                Vector3 p = target.position;
                p.x = x;
                target.position = p;
            }, endValue);

        public static Tween DOMoveY(this Transform target, float endValue, float duration) =>
            OneValue(target, duration, () => target.position.y, y =>
            {
                Vector3 p = target.position;
                p.y = y;
                target.position = p;
            }, endValue);

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new Tween(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration) =>
            OneValue(target, duration, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue);

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tween(target, duration, () => target.localScale, v => target.localScale = v, endValue);

        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        // Fast takes the shortest way to each angle; FastBeyond360 turns the whole difference.
        public static Tween DORotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast)
        {
            Tween t = new Tween(target, duration, () => target.eulerAngles,
                v => target.rotation = Quaternion.Euler(v), endValue);
            t.shortestRotation = mode == RotateMode.Fast;
            return t;
        }

        // Moves to endValue while hopping numJumps times, each jumpPower high.
        public static Tween DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps,
            float duration)
        {
            int jumps = Math.Max(numJumps, 1);
            return new Tween(target, duration, () => target.position, v => target.position = v, endValue,
                (from, to, e) =>
                {
                    Vector3 p = Vector3.LerpUnclamped(from, to, e);
                    float f = e * jumps - Mathf.Floor(e * jumps);
                    p.y += jumpPower * 4f * f * (1f - f);
                    return p;
                });
        }

        public static Tween DOShakePosition(this Transform target, float duration, float strength = 1f,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Action<Vector3> set = v => target.localPosition = v;
            if (snapping)
            {
                set = v => target.localPosition =
                    new Vector3(Mathf.Floor(v.x + 0.5f), Mathf.Floor(v.y + 0.5f), Mathf.Floor(v.z + 0.5f));
            }
            return Shake(target, duration, () => target.localPosition, set, strength, vibrato, randomness,
                fadeOut, true);
        }

        public static Tween DOShakeRotation(this Transform target, float duration, float strength = 90f,
            int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Shake(target, duration, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v),
                strength, vibrato, randomness, fadeOut, false);

        public static Tween DOShakeScale(this Transform target, float duration, float strength = 1f,
            int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Shake(target, duration, () => target.localScale, v => target.localScale = v,
                strength, vibrato, randomness, fadeOut, false);

        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f) =>
            Punch(target, duration, () => target.localScale, v => target.localScale = v, punch, vibrato, elasticity);

        public static Tween DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f) =>
            Punch(target, duration, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v),
                punch, vibrato, elasticity);

        public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) =>
            OneValue(target, duration, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue);

        // Kills the tweens whose target is this component; with complete, they first reach their end.
        // Returns how many were killed.
        public static int DOKill(this Component target, bool complete = false) =>
            TweenEngine.Kill(target, complete);

        private static Tween OneValue(UnityEngine.Object target, float duration, Func<float> get, Action<float> set,
            float endValue) =>
            new Tween(target, duration, () => Vector3.one * get(), v => set(v.x), Vector3.one * endValue);

        // Random offsets, one per vibration, each turned about 180 degrees (give or take randomness)
        // from the last, shrinking to nothing if fadeOut; the last offset is zero.
        private static Tween Shake(Transform target, float duration, Func<Vector3> get, Action<Vector3> set,
            float strength, int vibrato, float randomness, bool fadeOut, bool flat)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[count + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                if (i > 1)
                {
                    angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                }
                float radians = angle * Mathf.PI / 180f;
                float size = fadeOut ? strength * (1f - (float)(i - 1) / count) : strength;
                float z = flat ? 0f : UnityEngine.Random.Range(-1f, 1f);
                offsets[i] = new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), z) * size;
            }
            Tween t = new Tween(target, duration, get, set, Vector3.zero, (from, to, e) =>
            {
                float x = Mathf.Clamp01(e) * count;
                int i = Math.Min((int)Mathf.Floor(x), count - 1);
                return from + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], x - i);
            });
            t.endIsStart = true;
            return t;
        }

        // A damped swing: vibrato half-swings toward punch and back, the backward ones scaled
        // by elasticity (0..1), the whole shrinking to nothing at the end.
        private static Tween Punch(Transform target, float duration, Func<Vector3> get, Action<Vector3> set,
            Vector3 punch, int vibrato, float elasticity)
        {
            int swings = Math.Max(vibrato, 1);
            Tween t = new Tween(target, duration, get, set, Vector3.zero, (from, to, e) =>
            {
                float wave = Mathf.Sin(e * Mathf.PI * swings);
                if (wave < 0f)
                {
                    wave *= Mathf.Clamp01(elasticity);
                }
                return from + punch * (wave * (1f - e));
            });
            t.endIsStart = true;
            return t;
        }
    }

    // Every live tween; advanced by the Unity stand-in's frame loop after the behaviours' Update.
    internal static class TweenEngine
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        // Tweens made during this call (in OnComplete) first advance at the next one.
        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                tween.Advance(deltaTime);
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static void Clear()
        {
            tweens.Clear();
        }

        internal static int Kill(UnityEngine.Object target, bool complete)
        {
            List<Tween> found = tweens.FindAll(t => t.active && ReferenceEquals(t.target, target));
            foreach (Tween tween in found)
            {
                tween.Kill(complete);
            }
            return found.Count;
        }
    }

    // DOTween Pro's path component: moves its object from where it stands through wayPoints
    // (world positions), at an even speed along the lines between them, over duration.
    // The tween is made in Awake, so GetTween() works right after Instantiate.
    public class DOTweenPath : MonoBehaviour
    {
        public float duration = 1f;
        public List<Vector3> wayPoints = new List<Vector3>();
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;

        private Tween tween;

        private void Awake()
        {
            Transform t = transform;
            Vector3 last = wayPoints.Count > 0 ? wayPoints[wayPoints.Count - 1] : t.position;
            tween = new Tween(t, duration, () => t.position, v => t.position = v, last,
                    (from, to, e) => PointOnPath(from, to - last, e))
                .SetEase(easeType)
                .SetLoops(loops, loopType);
        }

        public Tween GetTween()
        {
            return tween;
        }

        // The point at fraction e of the path's length; shift moves the waypoints (Incremental loops).
        private Vector3 PointOnPath(Vector3 from, Vector3 shift, float e)
        {
            float total = 0f;
            Vector3 a = from;
            foreach (Vector3 point in wayPoints)
            {
                total += Distance(a, point + shift);
                a = point + shift;
            }
            float d = e * total;
            a = from;
            for (int i = 0; i < wayPoints.Count; i++)
            {
                Vector3 b = wayPoints[i] + shift;
                float length = Distance(a, b);
                if (d <= length || i == wayPoints.Count - 1)
                {
                    return length > 0f ? Vector3.LerpUnclamped(a, b, d / length) : b;
                }
                d -= length;
                a = b;
            }
            return from;
        }

        private static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return Mathf.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }
}

namespace DG.Tweening.Core
{
    // The easing curves, written from their formulas; t runs 0..1.
    internal static class EaseManager
    {
        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InSine:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine:
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InBack:
                    return InBack(t, Overshoot);
                case Ease.OutBack:
                    return 1f - InBack(1f - t, Overshoot);
                case Ease.InOutBack:
                    return t < 0.5f
                        ? InBack(2f * t, Overshoot * 1.525f) / 2f
                        : 1f - InBack(2f - 2f * t, Overshoot * 1.525f) / 2f;
                case Ease.InOutBounce:
                    return t < 0.5f
                        ? (1f - OutBounce(1f - 2f * t)) / 2f
                        : (1f + OutBounce(2f * t - 1f)) / 2f;
                default:
                    return t;
            }
        }

        // Pulls back by up to about a tenth (for overshoot 1.70158) before going forward.
        private static float InBack(float t, float overshoot)
        {
            return t * t * ((overshoot + 1f) * t - overshoot);
        }

        // A ball dropped from 1 bouncing on 0: a parabola falling over the first 1/2.75 of the time,
        // then three bounces each a quarter as high as the last.
        private static float OutBounce(float t)
        {
            const float k = 7.5625f;
            if (t < 1f / 2.75f)
            {
                return k * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return k * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return k * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }
    }
}

// Cartoon FX's demo mover: moves its object along direction at speed while enabled.
public class CFX_Demo_Translate : MonoBehaviour
{
    public float speed = 30f;
    public Vector3 direction = Vector3.forward;

    private void Update()
    {
        transform.position = transform.position + direction * speed * Time.deltaTime;
    }
}
