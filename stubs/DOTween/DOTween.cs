// Stand-in for DOTween (namespace DG.Tweening): tweens, sequences, eases and loops, advanced each frame over game time by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only two eases here; the real DOTween offers many more, with OutQuad as its default too.
    /// </summary>
    public enum Ease { Linear, OutQuad }
    /// <summary>
    /// Incremental is missing here, which the real DOTween also supports.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public static class DOTween
    {
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static bool useSafeMode = true;
        internal static readonly List<Tween> active = new List<Tween>();
        static DOTweenRunner runner;

        static DOTween() { FrameLoop.Resetting += () => { active.Clear(); runner = null; }; }

        /// <summary>
        /// recycleAllByDefault is ignored and tweens are never pooled, unlike the real DOTween,
        /// which can recycle them.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            // The log level is only stored; nothing here ever logs, unlike the real DOTween.
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            EnsureRunner();
        }

        public static Sequence Sequence() => Register(new Sequence());

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Register(new ValueTweener<Vector3>(null, getter, setter, endValue, duration, (a, b, t) => a * (1f - t) + b * t, (a, b) => a + b));

        internal static T Register<T>(T t) where T : Tween
        {
            EnsureRunner();
            active.Add(t);
            return t;
        }

        static void EnsureRunner()
        {
            if (runner != null) return;
            GameObject go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenRunner>();
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in active.ToArray())
            {
                if (!t.active || t.sequenceParent != null) { active.Remove(t); continue; }
                // Tweens of a destroyed target are dropped whatever useSafeMode says; the real
                // DOTween does that only in safe mode.
                if (t.TargetGone()) { t.active = false; active.Remove(t); continue; }
                if (t.Goto(t.elapsed + dt)) { active.Remove(t); t.active = false; }
            }
        }
    }

    /// <summary>Steps every running tween once a frame by Time.deltaTime.</summary>
    public class DOTweenRunner : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }

    public abstract class Tween
    {
        public object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal bool isRelative;
        internal bool active = true, started, completed;
        internal float elapsed;
        internal Sequence sequenceParent;
        public TweenCallback onComplete;

        public float Duration(bool includeLoops = true) => includeLoops ? (loops < 0 ? float.PositiveInfinity : duration * loops) : duration;

        internal bool TargetGone() => target is UnityEngine.Object o && o == null;

        protected abstract void Startup();
        /// <summary>Applies the eased position (0..1) of one loop.</summary>
        protected abstract void Apply(float position, float loopTime);

        /// <summary>Moves to a point of the whole tween (all loops); true when it has completed.</summary>
        internal bool Goto(float time)
        {
            if (!active) return true;
            if (!started) { started = true; Startup(); }
            elapsed = time;
            float full = Duration();
            float t = Math.Min(time, full);
            int loop;
            float local;
            if (duration <= 0f) { loop = loops < 0 ? 0 : loops - 1; local = duration; }
            else
            {
                loop = (int)Math.Floor(t / duration);
                local = t - loop * duration;
                if (loops >= 0 && t >= full) { loop = loops - 1; local = duration; }
            }
            float frac = duration <= 0f ? 1f : local / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) { frac = 1f - frac; local = duration - local; }
            Apply(Eases.Evaluate(easeType, frac), local);
            if (loops < 0 || time < full || completed) return false;
            completed = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>A tween of one value read by a getter and written by a setter.</summary>
    public class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        T startValue, endValue;

        public ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp; this.add = add;
        }

        protected override void Startup()
        {
            startValue = getter();
            if (isRelative) endValue = add(startValue, endValue);
        }

        protected override void Apply(float position, float loopTime) { setter(lerp(startValue, endValue, position)); }
    }

    /// <summary>A tween along waypoints from the current position (linear or Catmull-Rom), at constant speed.</summary>
    public class PathTweener : Tweener
    {
        readonly Transform transform;
        readonly Vector3[] waypoints;
        readonly PathType pathType;
        readonly List<Vector3> samples = new List<Vector3>();
        readonly List<float> lengths = new List<float>();
        readonly List<int> sampleWaypoint = new List<int>();
        internal TweenCallback<int> onWaypointChange;
        int lastWaypoint = -1;

        public PathTweener(Transform transform, Vector3[] waypoints, float duration, PathType pathType)
        {
            target = transform; this.transform = transform; this.waypoints = waypoints; this.duration = duration; this.pathType = pathType;
        }

        protected override void Startup()
        {
            List<Vector3> pts = new List<Vector3> { transform.position };
            foreach (Vector3 w in waypoints) pts.Add(isRelative ? pts[0] + w : w);
            int steps = pathType == PathType.CatmullRom ? 10 : 1;
            samples.Add(pts[0]); lengths.Add(0f); sampleWaypoint.Add(0);
            for (int i = 0; i < pts.Count - 1; i++)
            {
                Vector3 p0 = pts[Math.Max(0, i - 1)], p1 = pts[i], p2 = pts[i + 1], p3 = pts[Math.Min(pts.Count - 1, i + 2)];
                for (int s = 1; s <= steps; s++)
                {
                    float u = s / (float)steps;
                    Vector3 p = steps == 1 ? p2 : 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
                    if (s == steps) p = p2;
                    lengths.Add(lengths[lengths.Count - 1] + Vector3.Distance(samples[samples.Count - 1], p));
                    samples.Add(p);
                    sampleWaypoint.Add(s == steps ? i + 1 : i);
                }
            }
        }

        protected override void Apply(float position, float loopTime)
        {
            float total = lengths[lengths.Count - 1];
            float d = total * position;
            int i = 1;
            while (i < samples.Count - 1 && lengths[i] < d) i++;
            Vector3 p;
            int waypoint;
            if (samples.Count == 1 || position >= 1f) { p = samples[samples.Count - 1]; waypoint = sampleWaypoint[samples.Count - 1]; }
            else
            {
                float seg = lengths[i] - lengths[i - 1];
                float u = seg > 0f ? (d - lengths[i - 1]) / seg : 1f;
                p = samples[i - 1] * (1f - u) + samples[i] * u;
                waypoint = u >= 1f ? sampleWaypoint[i] : sampleWaypoint[i - 1];
            }
            transform.position = p;
            // Reported as an index into the waypoints given (the start position is none of them).
            if (waypoint > 0 && waypoint - 1 != lastWaypoint) { lastWaypoint = waypoint - 1; onWaypointChange?.Invoke(lastWaypoint); }
        }
    }

    /// <summary>Tweens placed on a timeline and run as one.</summary>
    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastAppendAt;

        internal Sequence() { easeType = Ease.Linear; }

        public Sequence Append(Tween t) { lastAppendAt = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) => Insert(lastAppendAt, t);
        public Sequence Insert(float atPosition, Tween t)
        {
            t.sequenceParent = this;
            DOTween.active.Remove(t);
            items.Add((atPosition, t));
            duration = Math.Max(duration, atPosition + t.Duration());
            return this;
        }

        protected override void Startup() { }

        protected override void Apply(float position, float loopTime)
        {
            float time = position * duration;
            foreach (var (at, t) in items)
            {
                if (time < at && !t.started) continue;
                if (!t.TargetGone()) t.Goto(Math.Max(0f, Math.Min(time - at, t.Duration())));
            }
        }
    }

    static class Eases
    {
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            return ease == Ease.Linear ? t : 1f - (1f - t) * (1f - t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        {
            if (t is PathTweener p) p.onWaypointChange = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;

        static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration, bool snapping) =>
            DOTween.Register(new ValueTweener<float>(target, getter, setter, end, duration, (a, b, t) => Snap(a * (1f - t) + b * t, snapping), (a, b) => a + b));
        static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration, bool snapping) =>
            DOTween.Register(new ValueTweener<Vector3>(target, getter, setter, end, duration, (a, b, t) => Snap(a * (1f - t) + b * t, snapping), (a, b) => a + b));

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration, snapping);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Float(target, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration, false);

        /// <summary>Rotates to the euler angles by the shortest way round on each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Register(new ValueTweener<Vector3>(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration,
                (a, b, t) => a + new Vector3(Delta(a.x, b.x), Delta(a.y, b.y), Delta(a.z, b.z)) * t, (a, b) => a + b));
        }
        static float Delta(float from, float to) { float d = (to - from) % 360f; if (d > 180f) d -= 360f; if (d < -180f) d += 360f; return d; }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear) =>
            DOTween.Register(new PathTweener(target, path, duration, pathType));

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.anchoredPosition.x, x => { Vector2 p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, snapping);
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);
    }
}
