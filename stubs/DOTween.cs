// Stand-in for DOTween (DG.Tweening): tweens that run on the engine's frames (written for this project; not DOTween's code).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// This stub has only these eight eases. DOTween's Ease enum has many more, such as the cubic,
    /// expo and bounce families.
    /// </summary>
    public enum Ease { Linear, InSine, InOutSine, InQuad, OutQuad, InOutQuad, OutBack, OutElastic }
    public enum PathType { Linear, CatmullRom }
    /// <summary>
    /// This stub has only the top-down 2D mode. DOTween also has Ignore, Full3D and Sidescroller2D,
    /// and its DOPath defaults to Full3D rather than TopDown2D.
    /// </summary>
    public enum PathMode { TopDown2D }

    public class Tween {
        internal object target;
        internal float duration, delay, elapsed;
        internal float lookAhead = -1f;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal Action begin;          // captures start values once the delay is over
        internal Action<float> apply;   // takes the eased progress; 1 means the exact end value
        internal bool begun, killed;
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        // -1 loops forever, restarting each time.
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T SetLookAt<T>(this T t, float lookAhead) where T : Tween { t.lookAhead = lookAhead; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class DOTween {
        static readonly List<Tween> myTweens = new List<Tween>();

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Add(null, duration, null, v => setter(Lerp(startValue, endValue, v)));

        // Kills tweens whose target is the object.
        public static int Kill(object targetOrId, bool complete = false) {
            // The complete flag is ignored here, and only targets are matched, not ids. In
            // DOTween, Kill with complete set first sends each tween to its end value and runs its
            // completion callback; this stub only marks the tween killed, so neither happens.
            int count = 0;
            foreach (Tween t in myTweens.ToArray()) {
                if (t.killed || t.target == null || !ReferenceEquals(t.target, targetOrId)) continue;
                count++;
                t.killed = true;
            }
            return count;
        }

        public static void KillAll() {
            foreach (Tween t in myTweens) t.killed = true;
            myTweens.Clear();
        }

        internal static Tweener Add(object target, float duration, Action begin, Action<float> apply) {
            var t = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
            myTweens.Add(t);
            return t;
        }

        internal static void Update(float dt) {
            foreach (Tween t in myTweens.ToArray()) {
                if (t.killed) continue;
                try { Advance(t, dt); } catch (Exception e) { t.killed = true; Engine.Report(e); }
            }
            myTweens.RemoveAll(t => t.killed);
        }

        static void Advance(Tween t, float dt) {
            if (t.target is UnityEngine.Object o && o == null) {
                t.killed = true;
                return;
            }
            t.elapsed += dt;
            float pos = t.elapsed - t.delay;
            if (pos < 0) return;
            if (!t.begun) {
                t.begun = true;
                t.begin?.Invoke();
            }
            if (t.loops >= 0 && pos >= t.duration * Math.Max(t.loops, 1) - 1e-5f) {
                t.killed = true;
                Finish(t);
                return;
            }
            float f = t.duration > 0 ? pos % t.duration / t.duration : 1f;
            t.apply?.Invoke(Evaluate(t.ease, f));
        }

        static void Finish(Tween t) {
            if (!t.begun) {
                t.begun = true;
                t.begin?.Invoke();
            }
            t.apply?.Invoke(1f);
            t.onComplete?.Invoke();
        }

        internal static float Evaluate(Ease ease, float t) {
            const float back = 1.70158f;
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                case Ease.OutBack: return 1f + (back + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + back * (t - 1f) * (t - 1f);
                case Ease.OutElastic:
                    return t <= 0f ? 0f : t >= 1f ? 1f : (float)Math.Pow(2, -10 * t) * Mathf.Sin((10f * t - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
                default: return t;
            }
        }

        internal static float Lerp(float a, float b, float v) => v == 1f ? b : a + (b - a) * v;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float v) => v == 1f ? b : a + (b - a) * v;
    }

    public static class ShortcutExtensions {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
            Vector3 from = default;
            return DOTween.Add(t, duration, () => from = t.position, v => t.position = Snap(DOTween.Lerp(from, endValue, v), snapping));
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) {
            float from = 0;
            return DOTween.Add(t, duration, () => from = t.position.y, v => {
                Vector3 p = t.position;
                p.y = DOTween.Lerp(from, endValue, v);
                t.position = p;
            });
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) {
            Vector3 from = default;
            return DOTween.Add(t, duration, () => from = t.localPosition, v => t.localPosition = DOTween.Lerp(from, endValue, v));
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
            Vector3 from = default;
            return DOTween.Add(t, duration, () => from = t.localScale, v => t.localScale = DOTween.Lerp(from, endValue, v));
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

        // Each angle turns the short way round.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) {
            Vector3 from = default, delta = default;
            return DOTween.Add(t, duration, () => {
                from = t.eulerAngles;
                delta = new Vector3(Mathf.DeltaAngle(from.x, endValue.x), Mathf.DeltaAngle(from.y, endValue.y), Mathf.DeltaAngle(from.z, endValue.z));
            }, v => t.rotation = Quaternion.Euler(v == 1f ? endValue : from + delta * v));
        }

        // Runs through the current position and the given points at constant speed.
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
                                     PathMode pathMode = PathMode.TopDown2D, int resolution = 10, Color? gizmoColor = null) {
            PathCurve curve = null;
            Tweener tween = DOTween.Add(t, duration, () => curve = new PathCurve(t.position, path, pathType, resolution), null);
            tween.apply = v => {
                Vector3 p = curve.At(v);
                t.position = p;
                if (tween.lookAhead < 0) return;
                float ahead = Math.Max(tween.lookAhead, 1e-4f);
                Vector3 d = curve.At(v + ahead) - p;
                if (d.sqrMagnitude < 1e-12f) d = p - curve.At(v - ahead);
                if (d.sqrMagnitude >= 1e-12f) t.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            };
            return tween;
        }

        public static Tweener DOFade(this Material m, float endValue, float duration) {
            float from = 0;
            return DOTween.Add(m, duration, () => from = m.color.a, v => {
                Color c = m.color;
                c.a = DOTween.Lerp(from, endValue, v);
                m.color = c;
            });
        }

        static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
    }

    public static class DOVirtual {
        public static Tween DelayedCall(float delay, TweenCallback callback) =>
            DOTween.Add(null, delay, null, null).OnComplete(callback);
    }

    // A polyline through the waypoints (Catmull-Rom: sampled spline), walked by fraction of its length.
    internal sealed class PathCurve {
        readonly List<Vector3> myPoints = new List<Vector3>();
        readonly List<float> myLengths = new List<float>();

        public PathCurve(Vector3 start, Vector3[] path, PathType type, int resolution) {
            var wp = new List<Vector3> { start };
            wp.AddRange(path);
            if (type != PathType.CatmullRom || wp.Count < 3) {
                foreach (Vector3 p in wp) Add(p);
                return;
            }
            resolution = Math.Max(resolution, 1);
            Add(wp[0]);
            for (int i = 0; i < wp.Count - 1; i++) {
                Vector3 p0 = wp[Math.Max(i - 1, 0)], p1 = wp[i], p2 = wp[i + 1], p3 = wp[Math.Min(i + 2, wp.Count - 1)];
                for (int s = 1; s < resolution; s++) {
                    float u = s / (float)resolution;
                    Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u)));
                }
                Add(p2);
            }
        }

        void Add(Vector3 p) {
            myLengths.Add(myPoints.Count == 0 ? 0f : myLengths[myLengths.Count - 1] + Vector3.Distance(myPoints[myPoints.Count - 1], p));
            myPoints.Add(p);
        }

        public Vector3 At(float f) {
            if (f >= 1f) return myPoints[myPoints.Count - 1];
            float d = Mathf.Clamp01(f) * myLengths[myLengths.Count - 1];
            for (int i = 1; i < myPoints.Count; i++) {
                if (myLengths[i] < d) continue;
                float seg = myLengths[i] - myLengths[i - 1];
                return seg > 0 ? Vector3.LerpUnclamped(myPoints[i - 1], myPoints[i], (d - myLengths[i - 1]) / seg) : myPoints[i];
            }
            return myPoints[myPoints.Count - 1];
        }
    }
}
