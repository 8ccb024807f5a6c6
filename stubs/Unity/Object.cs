// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject). Not Unity: a plain replacement that runs the game's scripts
// outside the engine, with Unity's rules for destroyed objects, lifecycle messages and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        // Instance ids are valid within one run only, as in Unity: the base differs per process.
        static int nextInstanceId = new System.Random().Next(1, 20000) * 1000;
        internal static readonly Dictionary<int, Object> liveObjects = new Dictionary<int, Object>();

        readonly int instanceId;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            instanceId = ++nextInstanceId;
            liveObjects[instanceId] = this;
        }

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        internal static Object FindByInstanceID(int id) => liveObjects.TryGetValue(id, out var o) && !o.destroyed ? o : null;

        static bool IsNullOrDestroyed(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNullOrDestroyed(a), bn = IsNullOrDestroyed(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNullOrDestroyed(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDestroyed(obj)) return;
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneRef = Scene.DontDestroyOnLoadScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in Engine.AllSceneGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) { result.Add(g); continue; }
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) result.Add(t);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, Vector3.zero);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, Vector3.zero);
        /// <summary>
        /// The rotation argument is not passed on to Cloner, so the clone is not given it, unlike
        /// Unity, which applies both position and rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position);
        /// <summary>
        /// Rotation is dropped here too; only position and parent reach Cloner.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isAsset;
        internal Scene sceneRef;
        string tagValue = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            var t = rect ? new RectTransform() : new Transform();
            t.owner = this;
            this.components.Add(t);
            isAsset = Engine.creatingAssets > 0;
            sceneRef = SceneManager.GetActiveScene();
            if (!isAsset) Engine.RegisterRoot(this);
            foreach (var type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any tag name is accepted here and null becomes Untagged, whereas Unity throws when the
        /// tag is not defined in the project.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value ?? "Untagged"; }
        /// <summary>
        /// A tag that is not defined simply compares false here, with no error, unlike Unity, which
        /// reports one.
        /// </summary>
        public bool CompareTag(string t) => tagValue == t;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => !destroyed && !IsAsset && activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.isAsset;
        // A prefab asset is searched by its own active flags, a scene object by activeInHierarchy.
        internal bool ActiveForQueries => IsAsset ? activeFlag && (transform.parent == null || transform.parent.gameObject.ActiveForQueries) : activeInHierarchy;
        public Scene scene => transform.root.gameObject.sceneRef;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Engine.CreateComponent(this, type);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public bool TryGetComponent<T>(out T component) => transform.TryGetComponent(out component);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.OnHierarchyActiveChanged(this, now);
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => SendMessage(methodName, null, options, false);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => SendMessage(methodName, value, options, true);
        void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
                received |= Messages.Call(mb, methodName, hasValue ? new[] { value } : Array.Empty<object>(), true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.AllSceneGameObjects())
                if (go.activeInHierarchy && (go.name == name || (name.Contains('/') && go.transform.GetPath().EndsWith(name.TrimStart('/')))))
                    return go;
            return null;
        }
        /// <summary>
        /// A tag that is not defined just yields null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.AllSceneGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        /// <summary>Host: creates a prefab asset, which lives outside every scene and never runs.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            Engine.creatingAssets++;
            try { return new GameObject(name, components); }
            finally { Engine.creatingAssets--; }
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name ?? ""; set { if (owner != null) owner.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.tag == t;

        public T GetComponent<T>()
        {
            foreach (var c in owner.components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.ActiveForQueries) return;
                foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) list.Add(x);
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.ActiveForQueries) continue;
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool awoken, started, enabledCalled;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.OnEnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.Coroutines.Stop(routine);
        public void StopAllCoroutines() => Engine.Coroutines.StopAll(this);
        public void Invoke(string methodName, float time) => Engine.ScheduleInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only field defaults and the name are set here, and no Awake or OnEnable runs, unlike
        /// Unity, whose CreateInstance calls both.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so);
            so.name = type.Name;
            return so;
        }

        /// <summary>Host: the editor runs OnValidate when it loads an asset; call once its fields are set.</summary>
        public void Loaded() => Messages.Call(this, "OnValidate", Array.Empty<object>(), false);
    }

    /// <summary>Finds and calls Unity messages (Awake, Update, OnTriggerEnter2D ...) by name, private ones too.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (cache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length == args ? 0 : 1)
                    .FirstOrDefault(x => x.GetParameters().Length == args || (args == 1 && x.GetParameters().Length == 0));
                if (m != null) break;
            }
            cache[key] = m;
            return m;
        }

        /// <summary>Calls the message if the object has it; exceptions are logged as Unity does, not thrown.</summary>
        internal static bool Call(object target, string name, object[] args, bool loose)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return false;
            var ps = m.GetParameters();
            if (ps.Length == 1 && args.Length == 1 && args[0] != null && !ps[0].ParameterType.IsInstanceOfType(args[0]))
            {
                if (!loose) return false;
                Debug.LogError($"Failed to call function {name} of class {target.GetType().Name}: wrong argument type");
                return true;
            }
            try
            {
                object result = m.Invoke(target, ps.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }
    }
}
