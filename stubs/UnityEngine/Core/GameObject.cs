// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        bool selfActive = true;
        /// <summary>
        /// Any int is stored here, unlike Unity, which logs an error and does not change the layer
        /// when the value is outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type trType = typeof(Transform);
            if (components != null) foreach (var t in components) if (t != null && typeof(Transform).IsAssignableFrom(t)) trType = t;
            tr = (Transform)Activator.CreateInstance(trType, true);
            tr.go = this;
            this.components.Add(tr);
            EngineHost.gameObjects.Add(this);
            if (components != null) foreach (var t in components) if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tr;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy { get { for (var t = tr; t != null; t = t.parentTr) if (!t.go.selfActive) return false; return !destroyed; } }
        public void SetActive(bool value)
        {
            if (selfActive == value || destroyed) return;
            bool was = activeInHierarchy;
            selfActive = value;
            if (activeInHierarchy != was) EngineHost.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on '" + name + "', which is already destroyed");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: " + (type == null ? "no type given" : type.Name + " is not a component that can be added")); return null; }
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            if (type.IsInstanceOfType(tr)) return tr;
            var old = tr;
            var n = (Transform)Activator.CreateInstance(type, true);
            n.go = this;
            n.TakeOver(old);
            tr = n;
            components[0] = n;
            old.destroyed = true;
            if (n.parentTr != null) n.ParentChanged();
            return n;
        }

        internal Component GetComponentAt(int i) => i >= 0 && i < components.Count ? components[i] : null;

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        internal Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        internal T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found = default;
            Walk(tr, includeInactive, c => { if (c is T t) { found = t; return true; } return false; });
            return found;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Walk(tr, includeInactive, c => { if (c is T t) list.Add(t); return false; });
            return list.ToArray();
        }
        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parentTr)
                if (includeInactive || t.go.activeInHierarchy)
                    foreach (var c in t.go.components) if (!c.destroyed && c is T r) return r;
            return default;
        }

        static bool Walk(Transform t, bool includeInactive, Func<Component, bool> visit)
        {
            // The starting object is always searched; below it, inactive objects are skipped (the game
            // reads the Texts of a page right after hiding it, GameApp.CareerLeagueAndTraining.cs:194).
            foreach (var c in t.go.components.ToArray()) if (!c.destroyed && visit(c)) return true;
            foreach (var ch in t.children.ToArray()) if (!ch.destroyed && (includeInactive || ch.go.activeSelf) && Walk(ch, includeInactive, visit)) return true;
            return false;
        }

        internal static GameObject CloneTree(GameObject original, Transform parent, bool worldStays)
        {
            var map = new Dictionary<Object, Object>();
            var root = CloneShallow(original, map);
            root.selfActive = false;
            if (parent != null) root.tr.SetParent(parent, worldStays);
            // Fix object references that point inside the copied tree, then wake the copies as the engine does.
            foreach (var kv in map)
                if (kv.Value is Component c && !(c is Transform)) RemapFields(c, map);
            root.selfActive = original.selfActive;
            EngineHost.Sync(root);
            return root;
        }

        static GameObject CloneShallow(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name == null ? null : src.name + (map.Count == 0 ? "(Clone)" : ""));
            map[src] = g;
            g.selfActive = false;
            g.layer = src.layer;
            g.hideFlags = src.hideFlags;
            if (!(src.tr.GetType() == typeof(Transform))) g.ReplaceTransform(src.tr.GetType());
            g.tr.CopyLocalFrom(src.tr);
            map[src.tr] = g.tr;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)c.CloneForInstantiate();
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
                EngineHost.ComponentCloned(copy);
            }
            foreach (var ch in src.tr.children)
            {
                if (ch.destroyed) continue;
                CloneShallow(ch.go, map).tr.SetParentRaw(g.tr);
            }
            g.selfActive = src.selfActive;
            return g;
        }

        /// <summary>
        /// Only fields holding a single engine object or an array of them are pointed at the
        /// copies; a List of engine objects keeps its entries pointing at the originals, unlike
        /// Unity's Instantiate, which remaps references inside serialized lists too.
        /// </summary>
        static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (var t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    var v = f.GetValue(target);
                    if (v is Object o && map.TryGetValue(o, out var r)) f.SetValue(target, r);
                    else if (v is Object[] arr && arr.Length > 0)
                    {
                        var copy = (Object[])arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy[i] is Object e && map.TryGetValue(e, out var m)) copy[i] = m;
                        f.SetValue(target, copy);
                    }
                }
        }
    }
}
