// Stand-in for the Unity engine: objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            // Climbs to the topmost ancestor and marks it, whereas Unity acts only on root objects
            // and logs a warning when given a child.
            Transform t = target is GameObject g ? g.transform : ((Component)target).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.dontDestroy = true;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Engine.components.ToArray())
                if (c is T t && c && c.gameObject.activeInHierarchy) return t;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroy;
        /// <summary>
        /// A plain field with no range check, whereas Unity reports an error for a layer outside 0
        /// to 31.
        /// </summary>
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.roots.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            activeSelfValue = value;
            Engine.RefreshTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T), true); }

        internal Component AddComponent(Type type, bool refresh)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.components.Add(c);
            if (refresh && c is Behaviour b) Engine.Refresh(b);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, live, started;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; Engine.Refresh(this); } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Writes to the console, whereas Unity's print sends the message to Debug.Log and the
        /// engine log.
        /// </summary>
        public static void print(object message) { Console.WriteLine(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            return Engine.StartCoroutine(this, (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null), methodName);
        }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine() { }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp = Vector3.zero, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        internal Transform() { }

        // Setting parent keeps the world pose, as the engine does.
        public Transform parent
        {
            get { return parentValue; }
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                Attach(value);
                position = pos;
                rotation = rot;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                ls = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
                Engine.RefreshTree(gameObject);
            }
        }

        internal void Attach(Transform p)
        {
            if (parentValue != null) parentValue.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parentValue = p;
            if (p != null) p.children.Add(this);
            else Engine.roots.Add(gameObject);
        }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return parentValue == null ? lp : parentValue.TransformPoint(lp); }
            set { lp = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? lr : parentValue.rotation * lr; }
            set { lr = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentValue == null ? ls : Vector3.Scale(parentValue.lossyScale, ls); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        internal Vector3 InverseTransformPoint(Vector3 p) { return InverseTransformVector(p - position); }
        internal Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 s = lossyScale, r = Quaternion.Inverse(rotation) * v;
            return new Vector3(r.x / s.x, r.y / s.y, r.z / s.z);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public void SetSiblingIndex(int index)
        {
            // Root objects keep their place here, whereas Unity reorders root objects within the
            // scene.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Math.Min(index, parentValue.children.Count), this);
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}
