// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform (written for this project; not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string myName = "";
        internal bool destroyed;

        public virtual string name { get => myName; set => myName = value ?? ""; }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // Unity's "fake null": a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) {
            bool an = !Alive(a), bn = !Alive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// The copy keeps the original's name unchanged, whereas Unity's Instantiate appends
        /// "(Clone)" to it.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, true, position, rotation);

        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null) {
                var copy = (Object)original.MemberwiseClone();
                copy.destroyed = false;
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(source, map);
            foreach (var pair in map) {
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            }
            if (place) {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            Engine.AwakeTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name, false) { layer = source.layer };
            copy.SetActiveRaw(source.activeSelf);
            map[source] = copy;
            foreach (var c in source.components) {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in source.transform.children) {
                Transform ct = CopyTree(child.gameObject, map).transform;
                ct.myParent = copy.transform;
                copy.transform.children.Add(ct);
            }
            return copy;
        }

        // Public fields and [SerializeField] fields, declared anywhere below Component.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(flags)) {
                    // Every public instance field is copied, including [NonSerialized] ones and
                    // fields of types Unity cannot serialize, such as dictionaries. Unity's
                    // Instantiate does not copy those.
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map) {
            switch (value) {
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array a when a.Rank == 1:
                    var na = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType) {
                        for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                    }
                    return na;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in list) nl.Add(Remap(e, map));
                    return nl;
                // Any other reference, such as an instance of a plain class, ends up shared by the
                // original and the copy. Unity's serializer would give the copy its own instance
                // of a [Serializable] class.
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        bool myActive = true;

        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool withTransform) {
            this.name = name;
            Engine.objects.Add(this);
            if (withTransform) Attach(new Transform());
        }

        public bool activeSelf => myActive;
        public bool activeInHierarchy => myActive && (transform.myParent is null || transform.myParent.gameObject.activeInHierarchy);

        internal void SetActiveRaw(bool value) => myActive = value;

        public void SetActive(bool value) {
            if (myActive == value) return;
            myActive = value;
            if (value) Engine.AwakeTree(this);
            else Engine.ReapRoutines();
        }

        internal void Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t && transform is null) transform = t;
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform nt) {
                if (!(nt is RectTransform) || transform is RectTransform) return transform;
                ReplaceTransform(nt);
                return nt;
            }
            Attach(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Awake(mb);
            return c;
        }

        void ReplaceTransform(Transform nt) {
            Transform old = transform;
            nt.gameObject = this;
            nt.localPosition = old.localPosition;
            nt.localRotation = old.localRotation;
            nt.localScale = old.localScale;
            nt.myParent = old.myParent;
            if (old.myParent is not null) old.myParent.children[old.myParent.children.IndexOf(old)] = nt;
            foreach (var child in old.children) {
                child.myParent = nt;
                nt.children.Add(child);
            }
            old.children.Clear();
            components[components.IndexOf(old)] = nt;
            old.destroyed = true;
            transform = nt;
        }

        public T GetComponent<T>() {
            foreach (var c in components) {
                if (c is T t) return t;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            if (!includeInactive && !activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in transform.children) {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) {
                if (c is T t) found.Add(t);
            }
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) {
            for (Transform t = transform; t is not null; t = t.myParent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get => gameObject is null ? base.name : gameObject.name;
            set { if (gameObject is null) base.name = value; else gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component {
        /// <summary>
        /// There is no enabled flag, so a behaviour counts as active and enabled whenever its
        /// object is active in the hierarchy, and Update runs for every such behaviour. Unity also
        /// lets a single Behaviour be switched off through enabled.
        /// </summary>
        public bool isActiveAndEnabled => gameObject is not null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;
        internal Action updateCall, lateUpdateCall;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    }

    // World position = parent's world position + localPosition (offset only);
    // rotation = parent's rotation * localRotation; scale is local only.
    public class Transform : Component {
        [SerializeField] Vector3 myLocalPosition;
        [SerializeField] Quaternion myLocalRotation = Quaternion.identity;
        [SerializeField] Vector3 myLocalScale = Vector3.one;
        internal Transform myParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => myLocalPosition; set => myLocalPosition = value; }
        public Quaternion localRotation { get => myLocalRotation; set => myLocalRotation = value; }
        public Vector3 localScale { get => myLocalScale; set => myLocalScale = value; }

        public Vector3 position {
            get => myParent is null ? myLocalPosition : myParent.position + myLocalPosition;
            set => myLocalPosition = myParent is null ? value : value - myParent.position;
        }
        public Quaternion rotation {
            get => myParent is null ? myLocalRotation : myParent.rotation * myLocalRotation;
            set => myLocalRotation = myParent is null ? value : Quaternion.Inverse(myParent.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetParent(Transform p, bool worldPositionStays = true) {
            if (!Alive(p)) p = null;
            Vector3 wp = position;
            Quaternion wr = rotation;
            myParent?.children.Remove(this);
            myParent = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = wp;
                rotation = wr;
            }
            if (gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
            else Engine.ReapRoutines();
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string path) {
            Transform t = this;
            foreach (string part in path.Split('/')) {
                t = t.children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public Matrix4x4 worldToLocalMatrix => Matrix4x4.Translate(-position);
    }

    public class RectTransform : Transform { }
}
