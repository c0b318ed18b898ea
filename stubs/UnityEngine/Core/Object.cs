// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Kept as set; nothing reads it here. The game sets only HideAndDontSave.
    public enum HideFlags { None, HideAndDontSave }

    public partial class Object
    {
        static int nextId;
        static readonly List<WeakReference<Object>> registry = new List<WeakReference<Object>>();
        static int registryCompactAt = 1024;
        internal int instanceId;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            instanceId = ++nextId;
            registry.Add(new WeakReference<Object>(this));
            if (registry.Count >= registryCompactAt) { registry.RemoveAll(w => !w.TryGetTarget(out var o) || o.destroyed); registryCompactAt = Math.Max(1024, registry.Count * 2); }
        }

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objectName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objectName = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => instanceId;

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!IsAlive(a) && !IsAlive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        internal static IEnumerable<Object> AllLoaded()
        {
            foreach (var w in registry.ToArray()) if (w.TryGetTarget(out var o) && !o.destroyed) yield return o;
        }
        internal static void DropAll()
        {
            foreach (var w in registry) if (w.TryGetTarget(out var o)) o.destroyed = true;
            registry.Clear();
        }

        public static void Destroy(Object obj) { if (IsAlive(obj)) EngineHost.ScheduleDestroy(obj); }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            EngineHost.DestroyNow(obj);
        }

        // Clone hook for non-GameObject objects (meshes, materials ...): areas override to deep-copy their data.
        internal virtual Object CloneForInstantiate() { var c = (Object)MemberwiseClone(); c.AfterClone(); return c; }
        internal void AfterClone() { instanceId = ++nextId; destroyed = false; registry.Add(new WeakReference<Object>(this)); }

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false);
        static Object InstantiateCore(Object original, Transform parent, bool worldStays)
        {
            if (!IsAlive(original)) throw new ArgumentException("Instantiate: nothing to copy (null or destroyed)");
            if (original is GameObject g) return GameObject.CloneTree(g, parent, worldStays);
            if (original is Component c) return GameObject.CloneTree(c.gameObject, parent, worldStays).GetComponentAt(c.gameObject.components.IndexOf(c));
            var copy = original.CloneForInstantiate();
            copy.objectName = original.name + "(Clone)";
            return copy;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var o in EngineHost.FindLive(typeof(T), false)) return (T)o;
            return null;
        }
    }
}
