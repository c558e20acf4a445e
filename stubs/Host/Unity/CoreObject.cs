// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, HideFlags) and its player loop: objects live until destroyed and then
// compare equal to null, AddComponent runs Awake (and OnEnable), Start runs before the first Update,
// FindObjectsOfType finds live objects in active game objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public partial class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal bool destroyed;
        internal bool keepOnLoad;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) => Destroy(o, 0f);
        /// <summary>Destroys at once, or after t seconds of game time as the loop advances.</summary>
        public static void Destroy(Object o, float t)
        {
            if (IsNull(o)) return;
            if (t > 0f) { EngineLoop.DestroyLater(o, Time.time + t); return; }
            // A zero delay destroys at once, so the object already compares equal to null on the
            // caller's next line; Unity defers Destroy to the end of the current frame and only
            // DestroyImmediate acts at once, while here both take this path.
            o.DestroyNow();
        }
        public static void DestroyImmediate(Object o) => Destroy(o, 0f);
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets) => Destroy(o, 0f);
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T t in FindObjectsOfType<T>()) return t;
            return null;
        }
        /// <summary>Live components (or game objects) of the type whose game objects are active.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in EngineLoop.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                // Transforms are kept out of the component list, so asking for Transform (or
                // Component) misses every transform here, while Unity's FindObjectsOfType returns
                // the transforms of active objects.
                foreach (Component c in go.Components()) if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        /// <summary>
        /// Copies a game object (or a component's game object) with its children and components; references
        /// inside the copied hierarchy are pointed at the copies; the copies' Awake runs when active.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Any Object that is neither a game object nor a component, such as a
            // ScriptableObject, throws here as if it were null; Unity clones such objects.
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map) Remap(kv.Value, map);
            copy.transform.SetParent(parent, worldPositionStays);
            if (worldPositionStays || parent == null) { copy.transform.position = src.transform.position; copy.transform.rotation = src.transform.rotation; }
            EngineLoop.AwakeTree(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            go.SetActiveQuiet(src.activeSelf);
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (Component c in src.Components())
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, serialized or not, and the copy shares
                // arrays, lists and other reference fields with the original; Unity's Instantiate
                // copies only serialized fields and gives the copy its own arrays and lists.
                var cc = (Component)c.MemberwiseClone();
                cc._id = ++_nextId;
                if (cc is Behaviour b) b.awoken = b.started = false;
                cc.Rebind(go);
                map[c] = cc;
            }
            foreach (Transform child in st.Children())
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.SetParent(t, false);
            }
            return go;
        }

        private static void Remap(Object o, Dictionary<Object, Object> map)
        {
            if (o is GameObject || o is Transform) return;
            for (Type t = o.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) is Object v && map.TryGetValue(v, out Object nv))
                        f.SetValue(o, nv);
        }
    }

    public partial class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Rebind(this);
            EngineLoop.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<Component> Components() => _components.ToArray();
        internal void SetActiveQuiet(bool v) { _activeSelf = v; }

        public void SetActive(bool value)
        {
            if (value == _activeSelf || destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineLoop.AwakeTree(this);
            else EngineLoop.DisableTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Rebind(this);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }
        internal void Attach(Component c) { _components.Add(c); }
        internal void Detach(Component c) { _components.Remove(c); }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(Component)) return transform;
            foreach (Component c in _components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            if (transform is T tt) l.Add(tt);
            foreach (Component c in _components) if (c is T t && !c.destroyed) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l);
            return l.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            l.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children()) Collect(child.gameObject, includeInactive, l);
        }
        public T GetComponentInParent<T>()
        {
            // The walk goes through inactive game objects as well; Unity's GetComponentInParent
            // without includeInactive skips components on inactive ones.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !c.Equals(null)) return c;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.Children()) child.gameObject.DestroyNow();
            foreach (Component c in Components()) c.DestroyNow();
            base.DestroyNow();
            transform.SetParent(null, true);
            transform.destroyed = true;
            EngineLoop.Unregister(this);
        }
    }

    public partial class Component : Object
    {
        private GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
        public string tag { get => _go.tag; set => _go.tag = value; }
        public bool CompareTag(string t) => _go.CompareTag(t);
        internal void Rebind(GameObject go)
        {
            _go = go;
            if (!(this is Transform)) go.Attach(this);
        }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole game object; Unity refuses, logs an
            // error and leaves the object in place.
            if (this is Transform) { _go?.DestroyNow(); return; }
            if (this is Behaviour b && _go != null && _go.activeInHierarchy && b.enabled && b.awoken) EngineLoop.Send(this, "OnDisable");
            if (this is MonoBehaviour m && m.awoken) EngineLoop.Send(this, "OnDestroy");
            base.DestroyNow();
            _go?.Detach(this);
        }
    }

    public partial class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
                EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => !destroyed && _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
    }

    /// <summary>Position, rotation and scale in a parent chain.</summary>
    public partial class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
        internal Transform[] Children() => _children.ToArray();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            // Moving under an active or inactive parent wakes or disables the object as SetActive would.
            if (was != gameObject.activeInHierarchy)
            {
                if (was) EngineLoop.DisableTree(gameObject); else EngineLoop.AwakeTree(gameObject);
            }
            if (!worldPositionStays) return;
            position = wp; rotation = wr;
            Vector3 ps = p != null ? p.lossyScale : Vector3.one;
            localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }
        private static float Div(float a, float b) => b != 0f ? a / b : a;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent != null ? _parent.localToWorldMatrix * m : m;
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                // Inverse of T*R*S chain: S^-1 * R^-1 * T^-1, composed from the root down.
                Vector3 s = localScale;
                Matrix4x4 inv = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Div(1f, s.x), Div(1f, s.y), Div(1f, s.z)))
                              * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
                              * Matrix4x4.TRS(-localPosition, Quaternion.identity, Vector3.one);
                return _parent != null ? inv * _parent.worldToLocalMatrix : inv;
            }
        }

        public Vector3 position
        {
            get => _parent != null ? _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition;
            set => localPosition = _parent != null ? _parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
        }
        public Quaternion rotation
        {
            get => _parent != null ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value;
        }
        public Vector3 lossyScale => _parent != null ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    /// <summary>
    /// The engine's player loop as the host drives it: Frame advances Time, runs due delayed destroys,
    /// Start (once), Update and LateUpdate on every active and enabled behaviour; Gui runs OnGUI.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> _live = new List<GameObject>();
        private static readonly List<KeyValuePair<float, Object>> _later = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<(Type, string), MethodInfo> _msgs = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => _live.Add(go);
        internal static void Unregister(GameObject go) => _live.Remove(go);
        internal static GameObject[] Live() => _live.ToArray();
        internal static void DestroyLater(Object o, float at) => _later.Add(new KeyValuePair<float, Object>(at, o));

        /// <summary>Calls a message method (any visibility, no arguments) if the component's type has one.</summary>
        internal static void Send(Component c, string message)
        {
            MethodInfo m = Find(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
        private static MethodInfo Find(Type type, string message)
        {
            if (_msgs.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            _msgs[(type, message)] = m;
            return m;
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Send(c, "Awake"); }
            if (b.enabled && !b.destroyed) Send(c, "OnEnable");
        }
        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.Components()) if (!c.destroyed) Wake(c);
            foreach (Transform child in go.transform.Children()) AwakeTree(child.gameObject);
        }
        internal static void DisableTree(GameObject go)
        {
            foreach (Component c in go.Components()) if (c is Behaviour b && b.awoken && b.enabled) Send(c, "OnDisable");
            foreach (Transform child in go.transform.Children()) if (child.gameObject.activeSelf) DisableTree(child.gameObject);
        }

        private static IEnumerable<Behaviour> Running()
        {
            foreach (GameObject go in Live())
                if (go.activeInHierarchy)
                    foreach (Component c in go.Components())
                        if (c is MonoBehaviour b && b.isActiveAndEnabled) yield return b;
        }

        /// <summary>One frame of dt seconds.</summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            for (int i = _later.Count - 1; i >= 0; i--)
                if (_later[i].Key <= Time.time) { Object o = _later[i].Value; _later.RemoveAt(i); Object.Destroy(o); }
            foreach (Behaviour b in Running())
            {
                if (!b.isActiveAndEnabled) continue;
                if (!b.started) { b.started = true; Send(b, "Start"); }
                if (b.isActiveAndEnabled) Send(b, "Update");
            }
            foreach (Behaviour b in Running()) if (b.started) Send(b, "LateUpdate");
        }

        /// <summary>One OnGUI pass over every active and enabled behaviour (the caller sets the GUI event).</summary>
        public static void Gui()
        {
            foreach (Behaviour b in Running()) Send(b, "OnGUI");
        }

        /// <summary>A scene change: every game object not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in Live()) if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
        }
    }
}
