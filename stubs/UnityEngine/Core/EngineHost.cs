// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The host runs what the engine's player loop would: lifecycle messages, coroutines, end-of-frame destroys.
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static bool inFrame, endOfFramePhase, shutDown;

        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }

        // Per-area hooks (one implementation each, in the owning area's folder).
        static partial void ResetUI();
        static partial void ResetRendering();
        static partial void ResetMedia();
        static partial void AfterLateUpdateUI();
        static partial void AfterLateUpdateRendering();
        static partial void AfterLateUpdateMedia();

        public static void Reset()
        {
            Object.DropAll();
            gameObjects.Clear(); behaviours.Clear(); routines.Clear(); pendingDestroy.Clear();
            inFrame = endOfFramePhase = shutDown = false;
            QuitRequested = false; ExitCode = 0;
            Time.Reset(); Input.Reset(); Application.Reset(); PlayerPrefs.DropCache(); Screen.Reset(); Resources.Reset();
            ResetUI(); ResetRendering(); ResetMedia();
        }

        public static void RunAfterSceneLoad(Assembly game)
        {
            if (game == null) throw new ArgumentNullException(nameof(game));
            Resources.gameDirectory = System.IO.Path.GetDirectoryName(game.Location);
            var found = new List<MethodInfo>();
            foreach (var t in SafeTypes(game))
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    // Only parameterless AfterSceneLoad methods run in this stub, where Unity also
                    // runs the other load types at their own points in startup.
                    if (a != null && a.loadType == RuntimeInitializeLoadType.AfterSceneLoad && m.GetParameters().Length == 0) found.Add(m);
                }
            foreach (var m in found)
                try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
        }
        static Type[] SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);

        public static void Frame()
        {
            inFrame = true; endOfFramePhase = false;
            Time.Advance(); Input.Latch();
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.onEnableSent && !mb.destroyed)
                {
                    mb.started = true;
                    if (Call(mb, mb.messages.Start) is IEnumerator e && mb.go.activeInHierarchy) mb.StartCoroutine(e);
                }
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnableSent && !mb.destroyed && mb.messages.Update != null) Call(mb, mb.messages.Update);
            foreach (var co in routines.ToArray())
                if (!co.done && co.Due()) Step(co);
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnableSent && !mb.destroyed && mb.messages.LateUpdate != null) Call(mb, mb.messages.LateUpdate);
            AfterLateUpdateUI(); AfterLateUpdateRendering(); AfterLateUpdateMedia();
            endOfFramePhase = true;
            foreach (var co in routines.ToArray())
                if (!co.done && co.kind == Coroutine.Wait.EndOfFrame && co.frame <= Time.frameCount) Step(co);
            RunDestroys();
            behaviours.RemoveAll(b => b.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
            routines.RemoveAll(c => c.done);
            inFrame = endOfFramePhase = false;
            if (QuitRequested && !shutDown) ShutDown();
        }

        internal static void RequestQuit(int code)
        {
            if (QuitRequested) return;
            QuitRequested = true; ExitCode = code;
        }

        // The engine's player sends OnApplicationQuit, saves the prefs and tears the scene down.
        static void ShutDown()
        {
            shutDown = true;
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && mb.messages.OnApplicationQuit != null) Call(mb, mb.messages.OnApplicationQuit);
            PlayerPrefs.Save();
            foreach (var g in gameObjects.ToArray()) if (!g.destroyed && g.tr.parentTr == null) DestroyNow(g);
            gameObjects.Clear(); behaviours.Clear(); routines.Clear();
        }

        // ---- lifecycle ----
        internal sealed class Messages
        {
            /// <summary>
            /// Only these messages are looked up, so FixedUpdate, OnGUI, collision and other engine
            /// messages never reach a behaviour in this stub, unlike in Unity.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }
        static Messages MessagesOf(Type type)
        {
            if (messageCache.TryGetValue(type, out var m)) return m;
            MethodInfo Find(string name)
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (mi != null) return mi;
                }
                return null;
            }
            m = new Messages { Awake = Find("Awake"), OnEnable = Find("OnEnable"), Start = Find("Start"), Update = Find("Update"), LateUpdate = Find("LateUpdate"), OnDisable = Find("OnDisable"), OnDestroy = Find("OnDestroy"), OnApplicationQuit = Find("OnApplicationQuit") };
            return messageCache[type] = m;
        }
        static object Call(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            mb.messages = MessagesOf(mb.GetType());
            behaviours.Add(mb);
            Sync(mb);
        }
        internal static void ComponentCloned(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            mb.awoken = mb.onEnableSent = mb.started = false;
            mb.coroutines = new List<Coroutine>();
            mb.messages = MessagesOf(mb.GetType());
            behaviours.Add(mb);
        }

        // Brings every behaviour under root to the state its active/enabled flags ask for.
        internal static void Sync(GameObject root)
        {
            if (root.destroyed) return;
            foreach (var c in root.components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
            foreach (var ch in root.tr.children.ToArray()) if (!ch.destroyed) Sync(ch.go);
        }
        internal static void Sync(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go == null || mb.go.destroyed || mb.messages == null) return;
            if (!mb.awoken && mb.go.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, mb.messages.Awake);
                if (mb.destroyed || mb.go.destroyed) return;
            }
            bool active = mb.go.activeInHierarchy;
            bool want = active && mb.enabled && mb.awoken;
            if (want && !mb.onEnableSent) { mb.onEnableSent = true; Call(mb, mb.messages.OnEnable); }
            else if (!want && mb.onEnableSent) { mb.onEnableSent = false; Call(mb, mb.messages.OnDisable); }
            if (!mb.go.activeInHierarchy) StopAll(mb);
        }

        // ---- destroy ----
        // A transform goes only with its object.
        const string TransformStays = "Destroy: a Transform cannot be destroyed on its own; destroy its GameObject";
        internal static void ScheduleDestroy(Object obj)
        {
            if (obj is Transform) { Debug.LogError(TransformStays); return; }
            pendingDestroy.Add(obj);
        }
        // Destroys requested during teardown (OnDestroy calling Destroy) are run in the same pass.
        static void RunDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var due = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in due) if (!o.destroyed) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g) { DestroyTree(g); return; }
            if (obj is Transform) { Debug.LogError(TransformStays); return; }
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Teardown(mb);
                c.destroyed = true;
                c.go?.components.Remove(c);
                return;
            }
            obj.destroyed = true;
        }
        static void DestroyTree(GameObject root)
        {
            var all = new List<GameObject>();
            void Collect(GameObject g) { all.Add(g); foreach (var ch in g.tr.children) if (!ch.destroyed) Collect(ch.go); }
            Collect(root);
            foreach (var g in all) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb && mb.onEnableSent && !mb.destroyed) { mb.onEnableSent = false; Call(mb, mb.messages.OnDisable); }
            foreach (var g in all) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) Teardown(mb);
            root.tr.parentTr?.children.Remove(root.tr);
            root.tr.parentTr = null;
            foreach (var g in all) { foreach (var c in g.components) c.destroyed = true; g.destroyed = true; }
        }
        static void Teardown(MonoBehaviour mb)
        {
            StopAll(mb);
            if (mb.onEnableSent) { mb.onEnableSent = false; Call(mb, mb.messages.OnDisable); }
            if (mb.awoken && !mb.destroyed) { mb.destroyed = true; Call(mb, mb.messages.OnDestroy); }
            mb.destroyed = true;
        }

        // ---- lookups ----
        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (var g in gameObjects.ToArray())
                    if (!g.destroyed && (includeInactive || g.activeInHierarchy))
                        foreach (var c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            else if (type == typeof(GameObject))
            {
                foreach (var g in gameObjects.ToArray()) if (!g.destroyed && (includeInactive || g.activeInHierarchy)) yield return g;
            }
            else foreach (var o in Object.AllLoaded()) if (type.IsInstanceOfType(o)) yield return o;
        }
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var g in gameObjects) if (!g.destroyed && g.tr.parentTr == null) { if (g.tr == t) return i; i++; }
            return -1;
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            owner.coroutines.Add(co);
            routines.Add(co);
            Step(co);
            return co;
        }
        static void StopAll(MonoBehaviour mb)
        {
            foreach (var co in mb.coroutines) co.done = true;
            mb.coroutines.Clear();
        }
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.frame = Time.frameCount + 1;
                switch (y)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other when other.done: continue;
                    case Coroutine other: co.kind = Coroutine.Wait.Routine; co.waitFor = other; return;
                    case WaitForSeconds w: co.kind = Coroutine.Wait.Seconds; co.until = Time.now + w.seconds; return;
                    case WaitForSecondsRealtime w: co.kind = Coroutine.Wait.Seconds; co.until = Time.now + w.waitTime; return;
                    case WaitForEndOfFrame _: co.kind = Coroutine.Wait.EndOfFrame; co.frame = inFrame && !endOfFramePhase ? Time.frameCount : Time.frameCount + 1; return;
                    default: co.kind = Coroutine.Wait.Frame; return;
                }
            }
        }
        static void Finish(Coroutine co)
        {
            co.done = true;
            co.owner.coroutines.Remove(co);
            foreach (var w in routines.ToArray())
                if (!w.done && w.kind == Coroutine.Wait.Routine && w.waitFor == co) Step(w);
        }
    }
}
