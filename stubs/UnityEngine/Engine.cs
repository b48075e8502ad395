// Stand-in for the Unity engine: the player loop. Engine is the hosts' entry (the example and the tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
        internal static int activeScene = -1;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> toDestroy = new List<Object>();

        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public int frame;
            public float wake;
            public bool endOfFrame;
        }

        /// <summary>Registers the build's scenes in build order, each with the builder that lays it out.</summary>
        public static void SetScenes(params (string name, Action build)[] list)
        {
            scenes.Clear();
            scenes.AddRange(list);
        }

        public static void SetPaths(string persistentDataPath, string dataPath = null)
        {
            Application.persistent = persistentDataPath;
            if (dataPath != null) Application.data = dataPath;
        }

        /// <summary>Runs one frame: Start, Update, coroutines and invokes, end of frame, destroys, scene loads.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (Behaviour b in Behaviours())
                if (b.live && !b.started && b)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (Behaviour b in Behaviours())
                if (b.live && b.started && b) Call(b, "Update");
            // Async loads step up by a fixed 0.3 a frame to the 0.9 cap, so the earliest one
            // activates at the end of its third frame, and only one load activates per frame.
            // Unity's progress follows real loading.
            foreach (AsyncOperation op in sceneLoads.ToArray())
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
            foreach (Routine r in routines.ToArray())
                if (!r.endOfFrame && r.frame < Time.frameCount && Time.time >= r.wake && routines.Contains(r)) Step(r);
            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToArray())
                if (invokes.Remove(inv)) Method(inv.owner.GetType(), inv.method).Invoke(inv.owner, null);
            foreach (Routine r in routines.Where(r => r.endOfFrame).ToArray())
                if (routines.Contains(r)) Step(r);
            for (int i = 0; i < toDestroy.Count; i++) DestroyNow(toDestroy[i]); // OnDestroy may destroy more
            toDestroy.Clear();
            AsyncOperation load = sceneLoads.FirstOrDefault(op => op.progress >= 0.9f && op.allowSceneActivation);
            if (load != null)
            {
                sceneLoads.Remove(load);
                LoadNow(load.scene);
                load.progress = 1;
                load.isDone = true;
            }
        }

        /// <summary>Destroys every object and forgets all state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject g in roots.ToArray()) DestroyNow(g);
            routines.Clear(); invokes.Clear(); toDestroy.Clear(); sceneLoads.Clear(); scenes.Clear();
            activeScene = -1;
            Time.time = Time.deltaTime = 0;
            RenderTexture.active = null;
            AssetBundle.loaded.Clear();
            Application.ClearQuitting();
            PlayerPrefs.path = null;
        }

        static IEnumerable<Behaviour> Behaviours() { return components.OfType<Behaviour>().ToArray(); }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        /// <summary>
        /// An exception thrown by a message leaves Frame with its original stack trace. Unity logs
        /// it and goes on with the other scripts.
        /// </summary>
        static void Call(Behaviour b, string message)
        {
            MethodInfo m = Method(b.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Awake the first time the object is active, then OnEnable or OnDisable when that state changes.
        internal static void Refresh(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            bool live = b.awoken && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed;
            if (live == b.live) return;
            b.live = live;
            Call(b, live ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Behaviour b in Tree(g).SelectMany(o => o.components).OfType<Behaviour>().ToArray()) Refresh(b);
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToArray())
                foreach (GameObject d in Tree(c.gameObject)) yield return d;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e, string name)
        {
            var r = new Routine { owner = owner, name = name };
            r.stack.Push(e);
            routines.Add(r);
            Step(r);
            return new Coroutine();
        }

        // Runs the routine to its next wait; a nested IEnumerator runs to its end first.
        static void Step(Routine r)
        {
            r.endOfFrame = false;
            r.wake = 0;
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                // An exception ends the routine and propagates to Frame's caller, while Unity logs
                // it and stops only that coroutine.
                try { more = top.MoveNext(); }
                catch { routines.Remove(r); throw; }
                if (!routines.Contains(r)) return;
                if (!more)
                {
                    r.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                // Any other yielded value just waits one frame, including a Coroutine or an
                // AsyncOperation. Unity waits for that coroutine to finish or for that operation
                // to be done.
                r.frame = Time.frameCount;
                if (y is WaitForSeconds w) r.wake = Time.time + w.seconds;
                r.endOfFrame = y is WaitForEndOfFrame;
                return;
            }
            routines.Remove(r);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            routines.RemoveAll(r => r.owner == (object)owner && (name == null || r.name == name));
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) { invokes.Add((owner, method, Time.time + time)); }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static void Destroy(Object o)
        {
            if (o && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            // A Transform is only flagged as destroyed and its object stays, whereas Unity refuses
            // to destroy a Transform.
            if (o is Transform || !(o is GameObject || o is Component))
            {
                o.destroyed = true;
                if (o is AssetBundle ab) AssetBundle.loaded.Remove(ab);
                return;
            }
            GameObject[] tree = o is GameObject g ? Tree(g).ToArray() : new GameObject[0];
            Component[] list = o is Component c ? new[] { c } : tree.SelectMany(t => t.components).ToArray();
            foreach (Behaviour b in list.OfType<Behaviour>())
                if (b.live)
                {
                    b.live = false;
                    Call(b, "OnDisable");
                }
            foreach (Behaviour b in list.OfType<Behaviour>())
                if (b.awoken) Call(b, "OnDestroy");
            foreach (Component comp in list)
            {
                comp.destroyed = true;
                components.Remove(comp);
                comp.gameObject.components.Remove(comp);
                if (comp is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                    CancelInvoke(mb, null);
                }
            }
            foreach (GameObject t in tree) t.destroyed = true;
            if (tree.Length > 0)
            {
                GameObject root = tree[0];
                if (root.transform.parent != null) root.transform.parent.children.Remove(root.transform);
                else roots.Remove(root);
            }
        }

        internal static void LoadNow(int index)
        {
            foreach (GameObject g in roots.ToArray())
                if (!g.dontDestroy) DestroyNow(g);
            activeScene = index;
            scenes[index].build?.Invoke();
        }

        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }

        // A deep copy of the object's hierarchy; references into the copied hierarchy point at the copies.
        internal static Object Clone(Object original)
        {
            // Anything that is neither a GameObject nor a component comes back as the same
            // instance, while Unity's Instantiate copies it.
            if (!(original is GameObject || original is Component)) return original;
            GameObject src = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, map);
            copy.transform.lp = src.transform.position;
            copy.transform.lr = src.transform.rotation;
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            RefreshTree(copy);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name) { layer = src.layer, activeSelfValue = src.activeSelfValue };
            map[src] = copy;
            map[src.transform] = copy.transform;
            copy.transform.lp = src.transform.lp;
            copy.transform.lr = src.transform.lr;
            copy.transform.ls = src.transform.ls;
            foreach (Component c in src.components)
                if (!(c is Transform)) map[c] = copy.AddComponent(c.GetType(), false);
            foreach (Transform child in src.transform.children)
                ((GameObject)CloneTree(child.gameObject, map)).transform.Attach(copy.transform);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            // For script types, private fields marked SerializeField are not copied, unlike
            // Unity's Instantiate, which copies them.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The engine's own components keep all their state; scripts keep their public fields.
                    if (t.Assembly != typeof(Engine).Assembly && (!f.IsPublic || f.IsDefined(typeof(NonSerializedAttribute)))) continue;
                    f.SetValue(to, MapValue(f.GetValue(from), map));
                }
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            // Events come back with no listeners, unlike Unity, which keeps their persistent ones.
            // Other plain values, including lists of non-Object items, are shared with the
            // original rather than copied.
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Object) return map.TryGetValue(v, out object m) ? m : v;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(MapValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(MapValue(item, map));
                return copy;
            }
            return v;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal int scene;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    // A load destroys the scene's roots but DontDestroyOnLoad ones and calls the scene's builder.
    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            int i = Engine.activeScene;
            return new Scene { buildIndex = i, name = i < 0 ? "" : Engine.scenes[i].name };
        }

        /// <summary>
        /// When called from a script, the load runs at the end of the current Frame, whereas Unity
        /// loads the scene in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex).progress = 0.9f; }
        public static void LoadScene(string sceneName) { LoadScene(Engine.SceneIndex(sceneName)); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            // A scene that is not in the build throws here, where Unity logs an error and loads
            // nothing. A name that is not in the list gives index -1 and throws too.
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count) throw new ArgumentException("Scene not in the build: " + sceneBuildIndex);
            var op = new AsyncOperation { scene = sceneBuildIndex };
            Engine.sceneLoads.Add(op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(Engine.SceneIndex(sceneName)); }
    }
}
