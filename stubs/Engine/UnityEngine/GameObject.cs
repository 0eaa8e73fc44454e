// Stand-in for the Unity engine: the GameObject / Component / Transform tree and Behaviour / MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform cachedTransform;
        private bool active = true;
        internal bool inScene;
        internal bool dontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>inScene false: a template (an asset bundle's prefab) that takes no part in the frame loop.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Component.pendingOwner = this;
            cachedTransform = new Transform();
            cachedTransform.go = this;
            components.Add(cachedTransform);
            if (inScene)
            {
                EngineLoop.RegisterTree(this);
            }
        }

        public Transform transform { get { return cachedTransform; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = cachedTransform.parentT;
                return active && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            EngineLoop.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + componentType + " to " + name);
                return null;
            }
            Component.pendingOwner = this;
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Component.pendingOwner = null;
            c.go = this;
            components.Add(c);
            if (inScene)
            {
                EngineLoop.RegisterComponent(c);
                EngineLoop.RefreshComponent(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectComponents(typeof(T), result, true, includeInactive);
            return result.Count > 0 ? result[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectComponents(typeof(T), result, true, includeInactive);
            return result.ToArray();
        }

        private void CollectComponents<T>(Type type, List<T> result, bool recurse, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add((T)(object)c);
                }
            }
            if (recurse)
            {
                foreach (Transform child in cachedTransform.children.ToArray())
                {
                    child.gameObject.CollectComponents(type, result, true, includeInactive);
                }
            }
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>Calls the method (public or not, any class level) on every script of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.isDestroyed)
                {
                    received |= Scripts.CallMessage((MonoBehaviour)c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver! (object " + name + ")");
            }
        }

        /// <summary>Finds an active scene object by name, or by path "a/b/c" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineLoop.SceneObjects())
                {
                    if (go.transform.parentT == null && go.name == rootName)
                    {
                        Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>Copies a tree with its components (fields copied, references inside the tree remapped) into the scene.</summary>
        internal static GameObject CloneTree(GameObject source)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> pairs = new List<Component>();
            GameObject root = CloneNode(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2)
            {
                CopyFields(pairs[i], pairs[i + 1], map);
                if (pairs[i] is Behaviour)
                {
                    ((Behaviour)pairs[i + 1]).enabledFlag = ((Behaviour)pairs[i]).enabledFlag;
                }
            }
            EngineLoop.RegisterTree(root);
            EngineLoop.RefreshActivation(root);
            return root;
        }

        private static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.active = source.active;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component.pendingOwner = copy;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                Component.pendingOwner = null;
                n.go = copy;
                copy.components.Add(n);
                map[c] = n;
                pairs.Add(c);
                pairs.Add(n);
            }
            if (parent != null)
            {
                copy.transform.parentT = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Transform child in source.transform.children)
            {
                CloneNode(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        [ThreadStatic]
        internal static GameObject pendingOwner;
        internal GameObject go;

        public Component()
        {
            go = pendingOwner;
            pendingOwner = null;
        }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.transform; } }

        internal override string GetObjectName()
        {
            return go == null ? base.GetObjectName() : go.name;
        }

        internal override void SetObjectName(string value)
        {
            if (go == null)
            {
                base.SetObjectName(value);
            }
            else
            {
                go.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public Vector3 lossyScale
        {
            get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
        }

        /// <summary>World position (rotation is not taken into account).</summary>
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            // Position is offset by the scaled point only, with no rotation applied, unlike
            // Unity's TransformPoint, which also rotates the point; InverseTransformPoint below
            // likewise leaves out rotation.
            return position + Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 d = p - position;
            return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        /// <summary>Setting the parent keeps the world position and scale, as Unity does.</summary>
        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null)
                {
                    t = t.parentT;
                }
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) == false && p.isDestroyed)
            {
                p = null;
            }
            if (p == parentT)
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("SetParent: " + p.name + " is a child of " + name);
                return;
            }
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            if (parentT != null)
            {
                parentT.children.Remove(this);
            }
            parentT = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                position = worldPosition;
            }
            if (p != null && p.gameObject.inScene && !gameObject.inScene)
            {
                EngineLoop.RegisterTree(gameObject);
            }
            EngineLoop.RefreshActivation(gameObject);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentT)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Finds a descendant by a relative path of names ("a/b"), inactive ones included.</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Unity exposes this state as the public enabled property; this stub keeps only this
        /// internal flag, which CloneTree copies from source to clone.
        /// </summary>
        internal bool enabledFlag = true;
    }

    /// <summary>Scripts: Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy are found by reflection and called by the frame loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enabledState;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (isDestroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, null);
        }
    }
}
