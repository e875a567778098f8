// Stand-in for Unity's object model: Object, Component, Behaviour, GameObject and Transform/RectTransform,
// with the engine's lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy), Instantiate and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        [NonSerialized] internal bool isDestroyed;
        [NonSerialized] internal bool destroyQueued;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name;

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = Alive(a), bAlive = Alive(b);
            if (!aAlive || !bAlive) return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => instanceId;

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (Alive(obj)) EngineLoop.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // This walks up to the root and moves the whole hierarchy. Unity accepts only root
            // objects or components on them, and for a child it logs a warning and keeps nothing.
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.MoveToScene(SceneManager.dontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Cloner.Clone(source, parent, position);
            // The rotation is set only after Cloner.Clone has already run Awake and OnEnable on
            // the copy, so those calls see the rotation copied from the original. In Unity they
            // already see the rotation passed in.
            copy.transform.rotation = rotation;
            return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            bool include = findObjectsInactive == FindObjectsInactive.Include;
            var found = new List<T>();
            foreach (GameObject go in GameObject.SceneObjects())
            {
                if (!include && !go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (Component c in go.components) if (c is T t && !c.isDestroyed) found.Add(t);
            }
            if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return found.ToArray();
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectsByType<T>(findObjectsInactive, FindObjectsSortMode.None).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindFirstObjectByType<T>(findObjectsInactive);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        /// <summary>Called by the stand-in once the component is on its object, before Awake.</summary>
        internal virtual void OnComponentAdded() { }
        /// <summary>Called by the stand-in when the component is destroyed.</summary>
        internal virtual void OnComponentDestroyed() { }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && gameObject.IsLive) Lifecycle.SetEnabled(mb, value);
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Scene sceneData;
        internal bool isPrefab;
        private bool isActive = true;
        private string objectTag = "Untagged";

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get => objectTag; set => objectTag = value; }
        public bool activeSelf => isActive;
        public bool activeInHierarchy => isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => Root.sceneData;
        public GameObject gameObject => this;

        private GameObject Root { get { Transform t = transform; while (t.parent != null) t = t.parent; return t.gameObject; } }
        /// <summary>True for objects in a loaded scene, false for prefabs (kept out of every scene).</summary>
        internal bool IsLive => !isDestroyed && !Root.isPrefab;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            sceneData = EngineLoop.SceneForNewObjects;
            isPrefab = EngineLoop.BuildingPrefab;
            all.Add(this);
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => g.IsLive).ToList();
        internal static void Forget(GameObject go) => all.Remove(go);

        internal void MoveToScene(Scene target) { sceneData = target; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            component.OnComponentAdded();
            if (component is MonoBehaviour mb && IsLive && activeInHierarchy && !EngineLoop.IsDeferringWake) Lifecycle.Wake(mb);
            return component;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.isDestroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.isDestroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }
        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children) child.gameObject.CollectInChildren(found, includeInactive);
        }

        public bool CompareTag(string tag) => objectTag == tag;

        public void SetActive(bool value)
        {
            if (isActive == value) return;
            bool wasActive = activeInHierarchy;
            isActive = value;
            if (!IsLive || EngineLoop.IsDeferringWake || wasActive == activeInHierarchy) return;
            if (value) Lifecycle.Activate(this); else Lifecycle.Deactivate(this);
        }

        /// <summary>Calls the named method on every script of this object that has one, as the engine's SendMessage does.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A method name that no script has is silently ignored here. Unity's SendMessage with
            // its default options logs an error when nothing receives the message.
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList())
                if (!mb.isDestroyed) Lifecycle.Call(mb, methodName, value);
        }

        public static GameObject FindGameObjectWithTag(string tag) => SceneObjects().FirstOrDefault(g => g.objectTag == tag && g.activeInHierarchy);
        /// <summary>
        /// This matches the name exactly against every live active object. Unity also accepts a
        /// path with '/' separators and looks it up through the hierarchy, so a path finds nothing
        /// here.
        /// </summary>
        public static GameObject Find(string name) => SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 local;

        public Vector3 localPosition { get => local; set => local = value; }
        public Vector3 position
        {
            // World position is the parent's world position plus the local offset, so the parent's
            // rotation and scale are ignored. Unity applies both, which means rotated or scaled
            // parents give different positions here.
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position;
            Scene oldScene = gameObject.scene;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (newParent == null) gameObject.sceneData = oldScene;
            if (worldPositionStays) position = world;
            if (!gameObject.IsLive || EngineLoop.IsDeferringWake || wasActive == gameObject.activeInHierarchy) return;
            if (gameObject.activeInHierarchy) Lifecycle.Activate(gameObject); else Lifecycle.Deactivate(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }
}
