// Stand-in for the engine's script lifecycle: MonoBehaviour with coroutines, the message calls (Awake, OnEnable,
// Start, OnDisable, OnDestroy, ...) found by reflection, and Instantiate's copy of an object hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledCalled;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
        public void StopCoroutine(Coroutine routine) { if (routine == null) return; routine.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToList()) c.Stop(); }
    }

    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null) break;
            }
            return methods[(type, name)] = found;
        }

        /// <summary>Calls a message method if the script has one; exceptions are logged as the engine does.</summary>
        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo method = Find(mb.GetType(), name);
            if (method == null) return;
            try { method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.isDestroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                EngineLoop.Register(mb);
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledCalled && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void SetEnabled(MonoBehaviour mb, bool value)
        {
            if (value) Wake(mb);
            else Disable(mb, false);
        }

        /// <summary>Wakes every script below the object that is now active, ordered by the execution order.</summary>
        internal static void Activate(GameObject go) => WakeAll(Scripts(go, true));

        internal static void WakeAll(IEnumerable<MonoBehaviour> scripts)
        {
            foreach (MonoBehaviour mb in scripts.OrderBy(m => EngineLoop.ExecutionOrder(m.GetType())).ToList())
                if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in Scripts(go, false)) Disable(mb, true);
        }

        /// <summary>OnDisable for a script that had OnEnable; an inactive or destroyed object also stops its coroutines.</summary>
        private static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) mb.StopAllCoroutines();
            if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
        }

        internal static List<MonoBehaviour> Scripts(GameObject go, bool activeOnly)
        {
            var found = new List<MonoBehaviour>();
            if (activeOnly && !go.activeInHierarchy) return found;
            found.AddRange(go.components.OfType<MonoBehaviour>().Where(m => !m.isDestroyed));
            foreach (Transform child in go.transform.children.ToList()) found.AddRange(Scripts(child.gameObject, activeOnly));
            return found;
        }

        /// <summary>Destroys now: every script of the object and its children gets OnDisable and OnDestroy while all
        /// of them are still there, then all are marked destroyed.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            var gameObjects = new List<GameObject>();
            if (obj is GameObject go) Collect(go, gameObjects);
            List<Component> components = obj is Component single
                ? (single is Transform ? new List<Component>() : new List<Component> { single })
                : gameObjects.SelectMany(g => g.components).ToList();
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>()) Disable(mb, true);
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>()) if (mb.awoken) Call(mb, "OnDestroy");
            foreach (Component c in components) { c.OnComponentDestroyed(); c.isDestroyed = true; }
            if (obj is Component component) { component.gameObject.components.Remove(component); return; }
            Transform parent = ((GameObject)obj).transform.parent;
            if (parent != null && !parent.isDestroyed) parent.children.Remove(((GameObject)obj).transform);
            foreach (GameObject g in gameObjects) { g.isDestroyed = true; GameObject.Forget(g); }
        }

        private static void Collect(GameObject go, List<GameObject> found)
        {
            found.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found);
        }
    }

    /// <summary>Copies an object hierarchy as Instantiate does: serialized fields copied, references inside the copy
    /// pointing at the copies.</summary>
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent, Vector3? position)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy;
            using (EngineLoop.CreateObjectsIn(parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.GetActiveScene()))
            {
                copy = CopyTree(source, map, pairs);
                copy.name = source.name + "(Clone)";
                foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
                foreach ((Component from, Component to) in pairs) to.OnComponentAdded();
                if (parent != null) copy.transform.SetParent(parent, false);
                if (position.HasValue) copy.transform.position = position.Value;
            }
            if (copy.IsLive && copy.activeInHierarchy) Lifecycle.Activate(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            bool rect = source.transform is RectTransform;
            var go = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            if (rect) ((RectTransform)go.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.Name.Contains("<gameObject>") || !Copied(f.FieldType)) continue;
                    // Engine components keep all their state; scripts keep their public and [SerializeField] fields.
                    if (t.Assembly == engineAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>The kinds of field the engine serializes; any other field keeps the value its initializer gave.</summary>
        private static bool Copied(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Copied(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Copied(type.GetGenericArguments()[0]);
            if (type.Namespace != null && type.Namespace.StartsWith("System")) return false;
            // Any value type and any interface-typed field passes here, so a struct without
            // [Serializable] is still copied. An interface field of the clone gets either the
            // original's object or a copy of it. Unity's serializer skips both kinds of field, so
            // there the clone keeps the value its initializer gave.
            return type.IsValueType || (type.Attributes & TypeAttributes.Serializable) != 0 || type.IsInterface;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case UnityEventBase e: return e.CloneRemapped(target => target != null && map.TryGetValue(target, out object m) ? m : target);
                case Array array:
                    {
                        Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                        for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType:
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(CopyValue(item, map));
                        return copy;
                    }
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || (type.Attributes & TypeAttributes.Serializable) == 0 || typeof(Delegate).IsAssignableFrom(type)) return value;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
