// Stand-in for the Unity engine: Object (Unity's null rule, Destroy, Instantiate, DontDestroyOnLoad), ScriptableObject, PropertyAttribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private string objectName = "";
        private int instanceId = ++nextInstanceId;
        internal bool isDestroyed;

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName()
        {
            return objectName;
        }

        internal virtual void SetObjectName(string value)
        {
            objectName = value ?? "";
        }

        internal static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.isDestroyed;
        }

        /// <summary>Unity's rule: a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a);
            bool aliveB = IsAlive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return !IsAlive(this);
            }
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                EngineLoop.QueueDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (!ReferenceEquals(go, null))
            {
                // A component or child object marks its root here, so the whole tree survives
                // scene loads; Unity applies DontDestroyOnLoad only to root GameObjects and logs a
                // warning for any other.
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)InstantiateInternal(original, null);
        }

        /// <summary>
        /// The rotation argument is ignored in this stub, so the copy keeps the original's
        /// rotation; Unity sets the copy's rotation as well.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)InstantiateInternal(original, null);
            TransformOf(copy).position = position;
            return copy;
        }

        private static Transform TransformOf(Object obj)
        {
            return obj is GameObject ? ((GameObject)obj).transform : ((Component)obj).transform;
        }

        private static Object InstantiateInternal(Object original, Transform parent)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject)
            {
                return GameObject.CloneTree((GameObject)original);
            }
            if (original is Component)
            {
                Component c = (Component)original;
                GameObject source = c.gameObject;
                int index = source.components.IndexOf(c);
                GameObject copy = GameObject.CloneTree(source);
                return copy.components[index];
            }
            // Other objects, such as a ScriptableObject, get a shallow copy that shares lists,
            // arrays and plain class instances with the original; Unity builds the copy through
            // serialization, so those are copied.
            Object clone = (Object)original.MemberwiseClone();
            clone.instanceId = ++nextInstanceId;
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Engine bookkeeping fields that a copy must not take over.</summary>
        internal static bool IsEngineField(FieldInfo f)
        {
            Type d = f.DeclaringType;
            return d == typeof(Object) || d == typeof(Component) || d == typeof(Behaviour) || d == typeof(MonoBehaviour);
        }

        /// <summary>Copies the instance fields (any level, public or private) of a component, remapping references into the copied tree.</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without SerializeField are copied too, and plain class
                    // instances are shared rather than copied; Unity's Instantiate copies only
                    // serialized fields.
                    if (IsEngineField(f) || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is Array)
            {
                Array src = (Array)value;
                if (src.Rank != 1)
                {
                    return value;
                }
                Array dst = Array.CreateInstance(src.GetType().GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    dst.SetValue(CopyValue(src.GetValue(i), map), i);
                }
                return dst;
            }
            if (value is IList && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList dst = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    dst.Add(CopyValue(item, map));
                }
                return dst;
            }
            return value;
        }
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
