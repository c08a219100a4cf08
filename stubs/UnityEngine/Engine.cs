// Stand-in for Unity's player loop: frames, messages, coroutines, Time, yield instructions and Debug (written for this project; not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        public const float FrameTime = 1f / 60f;
        public static int Frame { get; private set; }

        // Exceptions thrown by scripts are printed to standard error and reported here, as Unity logs them.
        public static event Action<Exception> UnhandledException;

        internal static double now;
        internal static bool inFrame;
        internal static int? pendingScene;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Step() {
            if (inFrame) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            inFrame = true;
            try {
                Frame++;
                now = Frame * (double)FrameTime;
                foreach (var b in behaviours.ToArray()) {
                    if (b.destroyed || b.started || !b.isActiveAndEnabled) continue;
                    // Only Awake, Start, Update and LateUpdate are ever looked up and called.
                    // Unity also sends messages such as OnEnable, OnDisable, OnDestroy and
                    // FixedUpdate, and no script receives those from this stub.
                    if (!b.awoken) Awake(b);
                    b.started = true;
                    b.updateCall = Bind(b, "Update");
                    b.lateUpdateCall = Bind(b, "LateUpdate");
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
                foreach (var b in behaviours.ToArray()) {
                    if (b.updateCall != null && !b.destroyed && b.isActiveAndEnabled) Guard(b.updateCall);
                }
                ResumeRoutines(false);
                DOTween.Update(FrameTime);
                foreach (var b in behaviours.ToArray()) {
                    if (b.lateUpdateCall != null && !b.destroyed && b.isActiveAndEnabled) Guard(b.lateUpdateCall);
                }
                ResumeRoutines(true);
                for (int i = 0; i < doomed.Count; i++) {
                    if (doomed[i].due > now + 1e-7) continue;
                    Object o = doomed[i].obj;
                    doomed.RemoveAt(i--);
                    DestroyNow(o);
                }
                Compact();
            } finally {
                inFrame = false;
            }
            if (pendingScene is int index) {
                pendingScene = null;
                LoadNow(index);
            }
        }

        public static void Run(float seconds) {
            double end = now + seconds - 1e-6;
            while (now < end) Step();
        }

        public static void Report(Exception e) {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.Error.WriteLine(e);
            UnhandledException?.Invoke(e);
        }

        static void Guard(Action a) {
            try { a(); } catch (Exception e) { Report(e); }
        }

        static void Compact() {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(r => r.done);
        }

        // ---- messages ----

        static MethodInfo Find(Type type, string name) {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
                m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            }
            return messages[(type, name)] = m;
        }

        static object Call(MonoBehaviour b, string name) {
            MethodInfo m = Find(b.GetType(), name);
            try { return m?.Invoke(b, null); } catch (Exception e) { Report(e); return null; }
        }

        static Action Bind(MonoBehaviour b, string name) {
            MethodInfo m = Find(b.GetType(), name);
            return m != null && m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), b) : null;
        }

        internal static void Awake(MonoBehaviour b) {
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void AwakeTree(GameObject g) {
            if (g.activeInHierarchy) WakeDown(g);
        }

        static void WakeDown(GameObject g) {
            foreach (var c in g.components.ToArray()) {
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed && g.activeInHierarchy) Awake(b);
            }
            foreach (var child in g.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) WakeDown(child.gameObject);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine) {
            var r = new Coroutine { owner = owner };
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy) {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                r.done = true;
                return r;
            }
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r;
        }

        internal static void ReapRoutines() {
            foreach (var r in routines) {
                if (!r.done && (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)) r.done = true;
            }
        }

        static void ResumeRoutines(bool endOfFrame) {
            foreach (var r in routines.ToArray()) {
                if (r.done) continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) {
                    r.done = true;
                    continue;
                }
                bool ready;
                try { ready = Ready(r, endOfFrame); } catch (Exception e) { r.done = true; Report(e); continue; }
                if (ready) Advance(r);
            }
        }

        static bool Ready(Coroutine r, bool endOfFrame) {
            if (r.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (r.wait) {
                case WaitForSeconds _: return now >= r.wakeTime - 1e-7;
                case WaitWhile w: return !w.predicate();
                case Coroutine c: return c.done;
                default: return Frame >= r.wakeFrame;
            }
        }

        // Runs the routine up to its next yield; nested IEnumerators run on the same record.
        static void Advance(Coroutine r) {
            while (!r.done) {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { r.done = true; Report(e); return; }
                if (r.done) return;
                if (!more) {
                    r.stack.Pop();
                    if (r.stack.Count == 0) r.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) {
                    r.stack.Push(nested);
                    continue;
                }
                r.wait = y;
                r.wakeFrame = Frame + 1;
                if (y is WaitForSeconds s) r.wakeTime = now + s.seconds;
                return;
            }
        }

        // ---- destruction and scenes ----

        internal static void DestroyLater(Object obj, float delay) {
            if (!ReferenceEquals(obj, null)) doomed.Add((obj, now + delay));
        }

        internal static void DestroyNow(Object obj) {
            if (!Object.Alive(obj) || obj is Transform) return;
            if (obj is GameObject g) {
                g.transform.myParent?.children.Remove(g.transform);
                Kill(g);
                ReapRoutines();
            } else if (obj is Component c) {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                ReapRoutines();
            } else {
                obj.destroyed = true;
            }
        }

        static void Kill(GameObject g) {
            g.destroyed = true;
            foreach (var c in g.components) c.destroyed = true;
            foreach (var child in g.transform.children) Kill(child.gameObject);
        }

        internal static void LoadNow(int buildIndex) {
            DOTween.KillAll();
            foreach (var g in objects.ToArray()) {
                if (!g.destroyed && g.transform.myParent is null) DestroyNow(g);
            }
            doomed.Clear();
            Compact();
            SceneManager.activeIndex = buildIndex;
            SceneManager.Build(buildIndex);
        }

        // "The console is the screen": labels print when their text changes.
        // Sets a shown text and prints "<object name>: <text>" when it changes: the console is the screen.
        internal static void Show(string who, ref string current, string text) {
            text ??= "";
            if (text == current) return;
            current = text;
            Console.Out.WriteLine(who + ": " + text.Replace("\r\n", " / ").Replace("\n", " / "));
        }
    }

    /// <summary>
    /// Every frame lasts exactly FrameTime (1/60 s), so deltaTime never varies, and Time.time after
    /// frame 120 is about 2. Unity measures real frame times and applies timeScale, and this stub
    /// does neither.
    /// </summary>
    public static class Time {
        public static float time => (float)Engine.now;
        public static float deltaTime => Engine.FrameTime;
    }

    public static class Debug {
        public static void Log(object message) => Console.Out.WriteLine(message == null ? "Null" : message.ToString());
    }

    public class YieldInstruction { }

    // Also the engine's record of a running routine: what it waits for and when it wakes.
    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int wakeFrame;
        internal double wakeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitWhile : YieldInstruction {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }
}
