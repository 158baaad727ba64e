// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, Transform, RectTransform and the placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName = "";
        public virtual string name { get { return objName; } set { objName = value; } }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (!Alive(a) && !Alive(b)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        internal object MemberwiseCloneObject() { return MemberwiseClone(); }

        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original); }
        public static void Destroy(Object obj) { EngineHost.DeferDestroy(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // This keeps the root of the object's hierarchy, whereas Unity's DontDestroyOnLoad
            // acts only on root objects and does not keep a child object.
            if (Alive(go)) go.transform.root.gameObject.keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.comps)
                        if (type.IsInstanceOfType(c) && Alive(c)) return c;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true, keep, asset;
        internal int depth = -1; // placeholder depth; -1 = a plain object the game made
        internal Action<GameObject> prefab; // the content of the prefab this placeholder is an asset or instance of
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform as its transform, whereas a GameObject made
            // in Unity gets a plain Transform.
            transform = new RectTransform();
            transform.go = this;
            comps.Add(transform);
            EngineHost.objects.Add(this);
        }
        internal static GameObject Placeholder(string name, int depth, Transform parent = null)
        {
            var go = new GameObject(name) { depth = depth };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null ? !asset : transform.parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) EngineHost.HierarchyChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type t, bool enable = true)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            comps.Add(c);
            if (!enable) ((Behaviour)c).enabledFlag = false;
            if (depth >= 0) Placeholders.Fill(c, this);
            // The art the editor assigned is missing: a placeholder's sprite is a blank one.
            if (depth >= 0 && c is SpriteRenderer renderer) renderer.sprite = new Sprite { name = name };
            var mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy) EngineHost.Wake(mb);
            return c;
        }

        internal Component Find(Type t) { return comps.FirstOrDefault(c => t.IsInstanceOfType(c) && Alive(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        internal Component GetComponent(Type t)
        {
            Component c = Find(t);
            // On a placeholder (depth 0 or more), a missing component is added and returned, where
            // Unity's GetComponent gives null.
            if (c == null && depth >= 0 && !t.IsInterface && typeof(Component).IsAssignableFrom(t))
            {
                // A prefab named after a subclass carries that subclass (Prefabs/Structure/BuildButton → BuildButtonSprite).
                Type ct = Placeholders.Concrete(t).FirstOrDefault(x => x.Name == name.Replace("(Clone)", "") + "Sprite") ?? (t.IsAbstract ? Placeholders.Concrete(t).FirstOrDefault() : t);
                if (ct != null) c = AddComponent(ct);
            }
            return c;
        }
        public T[] GetComponents<T>()
        {
            var found = comps.Where(c => c is T && Alive(c)).ToList();
            // On a placeholder, finding none adds every concrete subtype of T, where Unity returns
            // an empty array.
            if (found.Count == 0 && depth >= 0 && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                var types = Placeholders.Concrete(typeof(T)).ToList();
                // Several alternatives on one prefab: they come disabled, the caller enables the one it wants.
                foreach (Type t in types) found.Add(AddComponent(t, types.Count == 1 || !typeof(Behaviour).IsAssignableFrom(t)));
            }
            return found.Cast<T>().ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            foreach (GameObject g in transform.Subtree())
                if (g.activeInHierarchy || g == this)
                {
                    Component c = g.Find(typeof(T));
                    if (c != null) return (T)(object)c;
                }
            return GetComponent<T>();
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches, so a path with '/' finds nothing unless an object bears
            // that whole name, whereas Unity walks such a path through the hierarchy.
            return EngineHost.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag just finds nothing here, whereas Unity throws for a tag not defined
            // in its tag list.
            return EngineHost.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.Find(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return GetComponent<T>();
        }
        public T[] GetComponentsInChildren<T>()
        {
            return transform.Subtree().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).Where(c => c is T && Alive(c)).Cast<T>().ToArray();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                var mb = this as MonoBehaviour;
                if (mb != null) EngineHost.EnabledChanged(mb);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { return parentT == null ? this : parentT.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        internal IEnumerable<GameObject> Subtree(bool childrenFirst = false)
        {
            if (!childrenFirst) yield return go;
            foreach (Transform c in children.ToArray())
                foreach (GameObject g in c.Subtree(childrenFirst)) yield return g;
            if (childrenFirst) yield return go;
        }

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 l = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? l : parentT.TransformPoint(l);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = parentT == null ? p : parentT.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(localRotation) * (l - localPosition);
            return new Vector3(Div(r.x, localScale.x), Div(r.y, localScale.y), Div(r.z, localScale.z));
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != go.activeInHierarchy) EngineHost.HierarchyChanged(go, !was);
        }
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.name == part && Alive(c.go));
                // Under a placeholder, a missing child is made on the spot one level deeper, where
                // Unity's Find returns null.
                if (next == null && t.go.depth >= 0)
                    next = GameObject.Placeholder(part, t.go.depth + 1, t).transform;
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>
        /// This rect is built from sizeDelta alone and centred on the origin, which matches Unity
        /// only for a pivot at (0.5, 0.5) with all anchors at one point, because pivot and anchors
        /// are ignored.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }

    // Growth of the editor's missing assets.
    static class Placeholders
    {
        const int MaxDepth = 3;
        static Type[] types;
        static int asmCount;

        static Type[] AllTypes()
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            if (types == null || asms.Length != asmCount)
            {
                asmCount = asms.Length;
                types = asms.SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
                }).Where(x => typeof(Component).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters).ToArray();
            }
            return types;
        }

        // Concrete subtypes: T's own assembly first, in declaration order.
        internal static IEnumerable<Type> Concrete(Type t)
        {
            return AllTypes().Where(t.IsAssignableFrom).OrderBy(x => x.Assembly == t.Assembly ? 0 : 1).ThenBy(x => x.MetadataToken);
        }

        static bool Serialized(FieldInfo f) { return !f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(HideInInspector), true); }

        // A game class Unity would serialize in place: never null on an object the editor built.
        static bool DataClass(Type t)
        {
            return t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && t.Assembly != typeof(object).Assembly;
        }

        // What the editor's serializer leaves in a null field that holds no Object: "", an empty list or array, a blank game class.
        static object Blank(Type ft, int level)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (!DataClass(ft) || level >= MaxDepth) return null;
            object o;
            try { o = Activator.CreateInstance(ft, true); }
            catch (Exception) { return null; }
            foreach (FieldInfo f in ft.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (Serialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null)
                    f.SetValue(o, Blank(f.FieldType, level + 1));
            return o;
        }

        internal static void Fill(Component c, GameObject go)
        {
            for (Type t = c.GetType(); t != null && !(t.Namespace ?? "").StartsWith("UnityEngine"); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(c);
                    Type elem = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        // An unset or destroyed Object field gets a new placeholder while depth is
                        // below MaxDepth, where in Unity an unassigned reference stays null.
                        if (go.depth < MaxDepth && !Object.Alive((Object)v)) f.SetValue(c, Make(ft, f.Name, go));
                    }
                    else if (elem != null && typeof(Object).IsAssignableFrom(elem) && go.depth < MaxDepth && (v == null || ((IList)v).Count == 0))
                    {
                        IList list = ft.IsArray ? Array.CreateInstance(elem, 8) : (IList)v ?? (IList)Activator.CreateInstance(ft);
                        for (int i = 0; i < 8; i++)
                            if (ft.IsArray) list[i] = Make(elem, f.Name + i, go); else list.Add(Make(elem, f.Name + i, go));
                        f.SetValue(c, list);
                    }
                    else if (v == null) f.SetValue(c, Blank(ft, 0));
                }
        }

        static Object Make(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(GameObject)) return GameObject.Placeholder(name, owner.depth + 1, owner.transform);
            if (typeof(Component).IsAssignableFrom(ft))
                return GameObject.Placeholder(name, owner.depth + 1, owner.transform).GetComponent(ft);
            if (ft.IsAbstract || ft == typeof(Object)) return null;
            var o = (Object)Activator.CreateInstance(ft, true);
            o.name = name;
            return o;
        }
    }
}
