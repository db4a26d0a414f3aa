// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// The type given to RequireComponent is dropped, and AddComponent here never adds the required
    /// component, unlike Unity, which adds it automatically when the component is added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public class Object
    {
        string _name = "";
        internal bool _destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string n) { _name = n ?? ""; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) => !IsNull(o);
        internal static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Uses the short type name, so a GameObject prints as "Cube (GameObject)", whereas Unity
        /// prints the full name, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static Object Instantiate(Object original) => Runtime.Clone(original, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Runtime.Clone(original, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Runtime.Clone(original, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Runtime.Clone(original, null, null, parent);
        }

        public static void Destroy(Object o) => Runtime.Destroy(o, false);
        public static void DestroyObject(Object o) => Runtime.Destroy(o, false);
        public static void DestroyImmediate(Object o) => Runtime.Destroy(o, true);
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            // The root of a child's hierarchy is moved here, whereas Unity only accepts root
            // objects (or their components) and warns without keeping a child object.
            if (go != null) go.transform.root.gameObject._scene = Runtime.DontDestroyScene;
        }

    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal string _scene;
        Transform _transform;

        /// <summary>
        /// A plain field that accepts any string, unlike Unity, whose tag setter throws for a tag
        /// that is not defined.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = Runtime.SceneForNewObjects;
            Runtime.Register(this);
            _transform = new Transform();
            Attach(_transform);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;

        /// <summary>Prefab contents report their own active flags, as prefab assets do in Unity.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf) return false;
                Transform p = _transform.parent;
                return p == null || p.gameObject == Runtime.AssetRoot || p.gameObject.activeInHierarchy;
            }
        }

        internal bool IsAsset => _transform.root.gameObject == Runtime.AssetRoot;
        /// <summary>Active in a scene: receives messages, is found and simulated.</summary>
        internal bool IsLive => !_destroyed && activeInHierarchy && !IsAsset;
        internal string Scene => _transform.root.gameObject._scene;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Runtime.Refresh(this);
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return _transform;
            Component c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            Runtime.Refresh(this, c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components) if (c is T t && !c._destroyed) return t;
            return default;
        }
        public Component GetComponent(Type t)
        {
            foreach (Component c in _components) if (t.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in _transform.Walk())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                T t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (GameObject go in _transform.Walk())
                if (includeInactive || go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }


        public void SendMessage(string methodName) => SendMessage(methodName, null, true);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, true);
        internal void SendMessage(string methodName, object value, bool withValue)
        {
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour mb && !mb._destroyed) Runtime.Invoke(mb, methodName, value);
        }

        /// <summary>Finds an active scene object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Runtime.LiveObjects())
                if (name.Contains("/") ? ("/" + Runtime.PathOf(go)).EndsWith("/" + name.TrimStart('/')) : go.name == name)
                    return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken, _started, _enabledNotified;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();
        internal override void SetName(string n) { if (_gameObject != null) _gameObject.name = n; else base.SetName(n); }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => _gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (_gameObject != null) Runtime.Refresh(_gameObject, this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && _gameObject != null && _gameObject.IsLive;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Runtime.StopCoroutines(this);
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done, _stopped;
        internal float _resumeAt;
        internal int _frame;
        internal object _wait;
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Reports completion at once with full progress, unlike Unity, where these values follow
        /// the real operation.
        /// </summary>
        public bool isDone => true;
        public float progress => 1f;
    }
}
