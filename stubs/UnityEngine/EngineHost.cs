// Stand-in for the Unity engine: EngineHost, the player loop (messages, coroutines, invokes, scenes) that the Unity player runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static string pendingLoad;
        static AsyncOperation pendingOp;
        static int busy, frame, fixedStep;
        static bool quitSent;
        static string resourcesPath;
        internal static int wwwInFlight;

        internal sealed class Invocation
        {
            internal MonoBehaviour mb;
            internal string method;
            internal double at;
            internal float interval;
        }

        public static bool QuitRequested { get; internal set; }

        public static string ResourcesPath
        {
            get
            {
                if (resourcesPath == null)
                {
                    Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == "Game") ?? Assembly.GetEntryAssembly();
                    resourcesPath = Path.Combine(Path.GetDirectoryName(a.Location), "Resources");
                }
                return resourcesPath;
            }
            set { resourcesPath = value; }
        }

        public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        // What a prefab holds that a placeholder can't know: build runs on each instance of Resources' placeholder for path, before its Awake.
        // A path ending in '/' stands for every prefab in that folder; a pooled item's name is its path.
        public static void RegisterPrefab(string path, Action<GameObject> build) { prefabs[path] = build; }

        internal static Action<GameObject> Prefab(string path)
        {
            Action<GameObject> build;
            return prefabs.TryGetValue(path, out build) || prefabs.TryGetValue(path.Substring(0, path.LastIndexOf('/') + 1), out build) ? build : null;
        }

        public static GameObject CreatePlaceholder(string name) { return GameObject.Placeholder(name, 0); }

        public static void LoadScene(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered"); return; }
            busy++;
            try
            {
                foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keep && !g.asset).ToArray()) DestroyNow(go);
                Application.loadedLevelName = name;
                Application.loadedLevel = index;
                scenes[index].Value();
                SendAll("OnLevelWasLoaded", index);
            }
            finally { busy--; }
        }

        internal static AsyncOperation RequestLoad(string name)
        {
            if (busy == 0) { LoadScene(name); return new AsyncOperation { isDone = true }; }
            pendingLoad = name;
            return pendingOp = new AsyncOperation();
        }

        public static void Pause(bool paused) { SendAll("OnApplicationPause", paused); }

        public static void Step()
        {
            busy++;
            try
            {
                frame++;
                // Each step lasts 1/targetFrameRate seconds, or 1/30 when no rate is set, however
                // long it really takes, while Unity measures deltaTime from the actual frame.
                float dt = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 30;
                Time.unscaled += dt;
                Time.frameDelta = dt * Time.timeScale;
                Time.deltaTime = Time.frameDelta;
                Time.now += Time.frameDelta;
                RunStarts();
                // Fixed steps catch up with scaled time without Unity's Time.maximumDeltaTime cap;
                // a targetFrameRate of 1, for example, gives 50 FixedUpdate calls in one step.
                while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
                {
                    Time.fixedNow += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    ForEach("FixedUpdate");
                    fixedStep++;
                    RunCoroutines(c => c.wait is WaitForFixedUpdate && fixedStep > c.fixedStep);
                }
                Time.deltaTime = Time.frameDelta;
                RunStarts();
                ForEach("Update");
                RunInvokes();
                RunCoroutines(c => !(c.wait is WaitForFixedUpdate || c.wait is WaitForEndOfFrame) && Ready(c));
                ForEach("LateUpdate");
                RunCoroutines(c => c.wait is WaitForEndOfFrame);
                Flush();
                if (pendingLoad != null)
                {
                    string name = pendingLoad;
                    AsyncOperation op = pendingOp;
                    pendingLoad = null;
                    pendingOp = null;
                    busy--;
                    try { LoadScene(name); } finally { busy++; }
                    if (op != null) op.isDone = true;
                }
                Input.EndFrame();
                if (QuitRequested && !quitSent)
                {
                    quitSent = true;
                    SendAll("OnApplicationQuit");
                    PlayerPrefs.Save();
                }
            }
            finally { busy--; }
        }

        public static void Run(float seconds) { RunUntil(() => false, seconds); }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double end = Time.unscaled + maxSeconds;
            while (!done())
            {
                if (QuitRequested || Time.unscaled >= end - 1e-6) return false;
                if (wwwInFlight > 0) Thread.Sleep(2);
                Step();
            }
            return true;
        }

        public static void Reset()
        {
            Application.logCallbacks = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            prefabs.Clear();
            pendingLoad = null;
            pendingOp = null;
            frame = fixedStep = 0;
            QuitRequested = quitSent = false;
            Time.Reset();
            Input.Reset();
            Application.targetFrameRate = -1;
            Application.loadedLevelName = "";
            Application.loadedLevel = -1;
            Resources.cache.Clear();
            PlayerPrefs.Load();
            Social.localUser = new LocalUser();
        }

        // ---- messages ----

        internal static MethodInfo Method(Type type, string name, int args)
        {
            var key = (type, name, args);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                methods[key] = m;
            }
            return m;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = Method(mb.GetType(), message, args.Length);
            if (m == null && args.Length > 0) { m = Method(mb.GetType(), message, 0); args = new object[0]; }
            if (m != null) Call(() => m.Invoke(mb, args));
        }

        internal static void Call(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                var frames = (e.StackTrace ?? "").Split('\n').TakeWhile(l => !l.Contains("System.Reflection.") && !l.Contains("UnityEngine.EngineHost"));
                Debug.Write(LogType.Exception, e.GetType().Name + ": " + e.Message, string.Join("\n", frames));
            }
        }

        static List<MonoBehaviour> Live()
        {
            var live = new List<MonoBehaviour>();
            foreach (GameObject g in objects.ToArray())
                foreach (Component c in g.comps)
                    if (c is MonoBehaviour mb) live.Add(mb);
            return live;
        }

        static void ForEach(string message)
        {
            foreach (MonoBehaviour mb in Live())
                if (mb.started && mb.enabledFlag && !mb.destroyed && Method(mb.GetType(), message, 0) != null && mb.go.activeInHierarchy)
                    Send(mb, message);
        }

        static void SendAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Live())
                if (!mb.destroyed && mb.awoken && mb.go.activeInHierarchy) Send(mb, message, args);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && mb.awoken && mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Send(mb, "Awake");
            if (!mb.destroyed && mb.enabledFlag && !mb.onEnabled && mb.go.activeInHierarchy)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabledFlag && mb.awoken && !mb.onEnabled && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
            else if (!mb.enabledFlag && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
        }

        // A scene's root comes alive as in a scene load: the objects under it, which its fields point at, wake before it.
        public static void ActivateSceneRoot(GameObject root)
        {
            if (root.active) return;
            root.active = true;
            HierarchyChanged(root, true, true);
        }

        internal static void HierarchyChanged(GameObject root, bool nowActive, bool childrenFirst = false)
        {
            foreach (GameObject g in root.transform.Subtree(childrenFirst).ToArray())
                foreach (MonoBehaviour mb in g.comps.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.destroyed) continue;
                    if (nowActive)
                    {
                        if (!g.activeInHierarchy) continue;
                        if (!mb.awoken) Wake(mb);
                        else if (mb.enabledFlag && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
                    }
                    else
                    {
                        StopCoroutines(c => ReferenceEquals(c.owner, mb));
                        if (mb.onEnabled && !g.activeInHierarchy) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                    }
                }
        }

        // ---- objects ----

        internal static Object Clone(Object original)
        {
            var go = original as GameObject;
            if (go != null) return CloneGameObject(go, null, "(Clone)");
            var c = original as Component;
            if (c != null) return CloneGameObject(c.go, null, "(Clone)").comps[c.go.comps.IndexOf(c)];
            var o = (Object)original.MemberwiseCloneObject();
            o.name = original.name + "(Clone)";
            return o;
        }

        // A placeholder clones as a fresh placeholder (its children regrow); a plain object clones its components' types and children.
        static GameObject CloneGameObject(GameObject src, Transform parent, string suffix)
        {
            var g = new GameObject(src.name + suffix) { depth = src.depth, tag = src.tag, active = false };
            Transform t = g.transform, st = src.transform;
            if (parent != null) t.SetParent(parent, false);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            ((RectTransform)t).sizeDelta = ((RectTransform)st).sizeDelta;
            foreach (Component c in src.comps.Skip(1))
                g.AddComponent(c.GetType(), !(c is Behaviour) || ((Behaviour)c).enabledFlag);
            g.prefab = src.prefab;
            g.prefab?.Invoke(g);
            if (src.depth < 0)
                foreach (Transform child in st.children.ToArray()) CloneGameObject(child.go, t, "");
            g.active = src.active;
            if (parent == null && g.activeInHierarchy) HierarchyChanged(g, true);
            return g;
        }

        internal static void DeferDestroy(Object obj)
        {
            if (Object.Alive(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void Flush()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            var go = obj as GameObject;
            var c = obj as Component;
            // Destroying a Transform matches no branch and does nothing, silently, whereas Unity
            // refuses it with a logged error.
            if (go != null)
            {
                foreach (GameObject g in go.transform.Subtree().ToArray())
                {
                    foreach (Component x in g.comps.ToArray()) DestroyComponent(x);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                Transform p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform);
            }
            else if (c != null && !(c is Transform))
            {
                DestroyComponent(c);
                c.go.comps.Remove(c);
            }
            else if (c == null) obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(x => ReferenceEquals(x.owner, mb));
                invokes.RemoveAll(i => ReferenceEquals(i.mb, mb));
                if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, routine = routine, method = method };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.Where(x => match(x))) c.done = true;
            coroutines.RemoveAll(x => x.done);
        }

        static void Advance(Coroutine co)
        {
            bool more = false;
            Call(() => more = co.routine.MoveNext());
            if (!more) { co.done = true; coroutines.Remove(co); return; }
            co.wait = co.routine.Current;
            co.frame = frame;
            co.fixedStep = fixedStep;
            var w = co.wait as WaitForSeconds;
            if (w != null) co.until = Time.now + w.seconds;
        }

        static bool Ready(Coroutine co)
        {
            object w = co.wait;
            if (w is WaitForSeconds) return Time.now >= co.until - 1e-6;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            return frame > co.frame;
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner) || !co.owner.go.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (ready(co)) Advance(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float interval)
        {
            invokes.Add(new Invocation { mb = mb, method = method, at = Time.now + time, interval = interval });
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.now < i.at - 1e-6) continue;
                if (i.interval > 0) i.at += i.interval; else invokes.Remove(i);
                if (!Object.Alive(i.mb)) { invokes.Remove(i); continue; }
                MethodInfo m = Method(i.mb.GetType(), i.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(() => m.Invoke(i.mb, null));
            }
        }
    }
}
