// Stand-in for the Unity engine (plain; renders nothing): objects, game objects, components,
// transforms and scripts with their lifecycle, as the game's scripts call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static int s_iNextId = 1;
        internal int m_iId = s_iNextId++;
        internal bool m_bDestroyed;
        string m_strName = "";

        public virtual string name { get { return m_strName; } set { m_strName = value; } }

        public int GetInstanceID() { return m_iId; }

        static bool isNull(Object o) { return ReferenceEquals(o, null) || o.m_bDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = isNull(a), bNull = isNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !isNull(o); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && m_bDestroyed); }
        public override int GetHashCode() { return m_iId; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>As in Unity, the object goes at the end of the frame.</summary>
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!isNull(obj)) Engine.scheduleDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_bKeep = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.instantiate(original, position, rotation, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.instantiate(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.instantiate(original, position, rotation, null); }
    }

    /// <summary>
    /// The RequireComponent constructor drops its type, so the attribute carries nothing, whereas
    /// Unity's attribute stores the required type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string s) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class GameObject : Object
    {
        internal readonly List<Component> m_listComponent = new List<Component>();
        internal bool m_bActiveSelf = true;
        internal bool m_bAsset;       // a loaded prefab: not in the scene, no lifecycle
        internal bool m_bKeep;        // DontDestroyOnLoad
        internal bool m_bWasActive;   // active in hierarchy as last propagated
        Transform m_transform;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool bAsset)
        {
            this.name = name;
            m_bAsset = bAsset || Engine.s_bBuildingAsset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_listComponent.Add(m_transform);
            m_bWasActive = !m_bAsset;
            if (!m_bAsset) Engine.register(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_bActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_bDestroyed || m_bAsset) return false;
                for (Transform t = m_transform; t != null; t = t.parent)
                    if (!t.gameObject.m_bActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_bActiveSelf == value) return;
            m_bActiveSelf = value;
            Engine.propagateActive(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_listComponent.Add(c);
            Engine.componentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_listComponent)
                if (!c.m_bDestroyed && type.IsInstanceOfType(c)) return c;
            if (m_bDestroyed || !Engine.isEngineType(type)) return null;
            // As in Unity, an object that draws a sprite has no text mesh (a TextMesh needs the
            // object's one renderer); scripts test for one to skip text (GeneralManager.setColor).
            if (type == typeof(TextMesh) && m_listComponent.Any(c => !c.m_bDestroyed && c is SpriteRenderer)) return null;
            // The visual and physical parts of every prefab are blank, so an engine component is
            // made the first time a script asks for it.
            return AddComponent(Engine.concreteType(type));
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_listComponent) if (!c.m_bDestroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type)
        {
            return m_listComponent.Where(c => !c.m_bDestroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            collect(this, typeof(T), includeInactive, list);
            return list.ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            collect(this, type, includeInactive, list);
            return list.ToArray();
        }

        static void collect<T>(GameObject go, Type type, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.m_listComponent)
                if (!c.m_bDestroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (Transform child in go.m_transform.m_listChild.ToArray())
                if (includeInactive || child.gameObject.m_bActiveSelf) collect(child.gameObject, type, includeInactive, list);
        }

        public void SendMessage(string method) { SendMessage(method, null); }
        public void SendMessage(string method, object value)
        {
            foreach (Component c in m_listComponent.ToArray())
                if (c is MonoBehaviour) Engine.invokeMessage(c, method, value == null ? null : new object[] { value });
        }

        /// <summary>By name or path ("A/B"), active objects of the loaded scene only.</summary>
        public static GameObject Find(string name) { return Engine.find(name, false); }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        /// <summary>Copies the serialised state into a clone; engine parts override it.</summary>
        internal virtual void copyTo(Component clone) { }
    }

    public class Behaviour : Component
    {
        internal bool m_bEnabled = true;

        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled == value) return;
                m_bEnabled = value;
                Engine.enabledChanged(this);
            }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_fSeconds;
        public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_owner;
        internal float m_fWakeTime;
        internal object m_waitFor;
        internal bool m_bDone;
        internal int m_iFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken, m_bStarted;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.startCoroutine(this, routine); }
    }
}
