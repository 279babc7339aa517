// Stand-in for the Unity engine (plain; renders nothing): the player loop. The host (Player/, tests)
// registers scenes, loads one and steps frames of a fixed 1/60 s; each frame runs input, the
// fixed step, Start/Update, coroutines, LateUpdate, OnGUI, destruction and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        internal static bool s_bBuildingAsset;
        static readonly List<GameObject> s_listObject = new List<GameObject>();
        static readonly List<MonoBehaviour> s_listBehaviour = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_listCoroutine = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_listDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_dictScene = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> s_dictMethod = new Dictionary<string, MethodInfo>();
        static string s_strPendingScene;
        static int s_iSuspend;

        public static string loadedScene { get; private set; }
        public static bool quitRequested { get; internal set; }

        // ---------------- host API ----------------

        /// <summary>Registers a scene by name; the builder creates its objects.</summary>
        public static void registerScene(string name, Action build) { s_dictScene[name] = build; }

        /// <summary>Loads a scene now (the host's first load); scripts use Application.LoadLevel.</summary>
        public static void loadScene(string name)
        {
            s_strPendingScene = name;
            doPendingLoad();
        }

        /// <summary>Forgets every object, scene and time, so a test starts clean.</summary>
        public static void reset()
        {
            foreach (GameObject go in s_listObject.ToArray()) if (go.transform.parent == null) destroyNow(go);
            s_listObject.Clear(); s_listBehaviour.Clear(); s_listCoroutine.Clear();
            s_listDestroy.Clear(); s_dictScene.Clear();
            s_strPendingScene = null; loadedScene = null; quitRequested = false;
            // Every reset fixes the random seed at 1, so runs repeat, whereas Unity seeds its
            // generator differently at each start.
            Time.reset(); Input.reset(); TouchScreenKeyboard.reset(); Random.InitState(1);
            UnityEngine.EventSystems.EventSystem.current = new UnityEngine.EventSystems.EventSystem();
        }

        /// <summary>Runs one frame.</summary>
        public static void step()
        {
            Input.newFrame();
            Physics2D.simulate();
            // FixedUpdate runs exactly once per frame here, whereas Unity runs as many fixed steps
            // as its fixed timestep fits into the elapsed time, which can be none or several.
            forEachBehaviour("FixedUpdate");
            foreach (MonoBehaviour mb in activeBehaviours())
            {
                if (!mb.m_bStarted && isRunning(mb))
                {
                    mb.m_bStarted = true;
                    invokeMessage(mb, "Start", null);
                }
            }
            forEachBehaviour("Update");
            runCoroutines();
            forEachBehaviour("LateUpdate");
            forEachBehaviour("OnGUI");
            runDestroys();
            doPendingLoad();
            Time.advance();
        }

        public static void run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) step(); }
        public static void runSeconds(float seconds) { run(Mathf.CeilToInt(seconds * 60f)); }

        /// <summary>A touch Began on the object, then Ended the next frame, then one frame more.</summary>
        public static void tap(GameObject go)
        {
            int id = Input.beginTouch(go, touchPoint(go));
            step();
            Input.endTouch(id);
            // uGUI parts take the click through the event system: a field gets focus, a toggle flips.
            foreach (Component c in go.m_listComponent.ToArray())
                if (c is UnityEngine.EventSystems.IPointerClickHandler)
                    ((UnityEngine.EventSystems.IPointerClickHandler)c).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            step();
            // One more frame, so that what the tap opened has started.
            step();
        }

        /// <summary>
        /// A finger put on the object, moved by delta (screen units, y up) in the next frame, held
        /// there for the given seconds, then lifted: a long press with no delta, a drag or a
        /// joystick push with one.
        /// </summary>
        public static void press(GameObject go, Vector2 delta, float seconds)
        {
            Vector2 pos = touchPoint(go);
            int id = Input.beginTouch(go, pos);
            step();
            Input.moveTouch(id, pos + delta);
            run(Mathf.Max(1, Mathf.CeilToInt(seconds * 60f)));
            Input.endTouch(id);
            step();
            step();
        }

        /// <summary>Where a finger on the object lands: the centre of its box collider, which a prefab may set off the pivot.</summary>
        static Vector2 touchPoint(GameObject go)
        {
            BoxCollider c = go.GetComponent<BoxCollider>();
            return go.transform.TransformPoint(c == null ? Vector3.zero : c.center);
        }

        /// <summary>A key pressed for one frame and released the next.</summary>
        public static void key(KeyCode k)
        {
            Input.pressKey(k);
            step();
            Input.releaseKey(k);
            step();
        }

        /// <summary>Types into the on-screen keyboard when one is open, else into the focused InputField.</summary>
        public static bool type(string text)
        {
            if (TouchScreenKeyboard.typeInto(text)) return true;
            GameObject go = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            UnityEngine.UI.InputField field = go == null ? null : go.GetComponent<UnityEngine.UI.InputField>();
            if (field == null) return false;
            field.text = text;
            return true;
        }

        /// <summary>
        /// An active object by name, or by names down its path ("UIMain/m_goCharBtn": an object
        /// m_goCharBtn below one named UIMain; a name may itself hold "/"); a name may leave out
        /// "(Clone)". The most recently made one wins; with "#k" at the end, the k-th in the order
        /// describe lists them (describe shows "#k" on names that several objects share).
        /// </summary>
        public static GameObject find(string path) { return find(path, true); }

        internal static GameObject find(string path, bool loose)
        {
            int k = 0, hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out k)) path = path.Substring(0, hash);
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            IEnumerable<GameObject> found = (k > 0 ? treeOrder() : Enumerable.Reverse(s_listObject.ToArray())).Where(go => go.activeInHierarchy && pathMatches(go, parts, rooted, loose));
            return k > 0 ? found.ElementAtOrDefault(k - 1) : found.FirstOrDefault();
        }

        static bool pathMatches(GameObject go, string[] parts, bool rooted, bool loose)
        {
            int p = parts.Length - 1 - stepsMatched(go.name, parts, parts.Length - 1, loose);
            if (p == parts.Length - 1) return false;
            // The other names are ancestors in that order, not necessarily the direct ones
            // (only with a leading "/" the path is whole, from the root).
            Transform t = go.transform.parent;
            for (; p >= 0 && t != null; t = t.parent)
            {
                int n = stepsMatched(t.gameObject.name, parts, p, loose);
                if (n > 0) p -= n;
                else if (rooted) break;
            }
            return p < 0 && (!rooted || t == null);
        }

        /// <summary>How many steps of the path, ending at step p, the name matches (longest first; 0: none).</summary>
        static int stepsMatched(string name, string[] parts, int p, bool loose)
        {
            if (name.IndexOf('/') < 0) return nameMatches(name, parts[p], loose) ? 1 : 0;
            for (int j = 0; j <= p; j++)
                if (nameMatches(name, string.Join("/", parts, j, p - j + 1), loose)) return p - j + 1;
            return 0;
        }

        /// <summary>Every object, root by root and depth first, as describe walks them.</summary>
        static IEnumerable<GameObject> treeOrder()
        {
            return s_listObject.Where(go => go.transform.parent == null).ToArray().SelectMany(subtree);
        }

        static IEnumerable<GameObject> subtree(GameObject go)
        {
            return new[] { go }.Concat(go.transform.m_listChild.ToArray().SelectMany(c => subtree(c.gameObject)));
        }

        static bool nameMatches(string name, string want, bool loose)
        {
            return name == want || (loose && name == want + "(Clone)");
        }

        /// <summary>The active objects that show text or take taps, as an indented tree.</summary>
        public static string describe()
        {
            StringBuilder sb = new StringBuilder();
            ILookup<string, GameObject> byName = treeOrder().Where(go => go.activeInHierarchy).ToLookup(go => go.name);
            foreach (GameObject go in s_listObject.ToArray())
                if (go.transform.parent == null && go.activeInHierarchy) describe(go, 0, sb, byName);
            return sb.ToString();
        }

        static bool describe(GameObject go, int depth, StringBuilder sb, ILookup<string, GameObject> byName)
        {
            StringBuilder mine = new StringBuilder();
            string text = null;
            foreach (Component c in go.m_listComponent)
            {
                if (c.m_bDestroyed) continue;
                if (c is TextMesh) text = ((TextMesh)c).text;
                else if (c is UnityEngine.UI.Text) text = ((UnityEngine.UI.Text)c).text;
                else if (c is UnityEngine.UI.InputField) text = ((UnityEngine.UI.InputField)c).text;
            }
            bool btn = go.m_listComponent.Any(c => !c.m_bDestroyed && c.GetType().Name == "SimpleBtn");
            StringBuilder children = new StringBuilder();
            bool any = false;
            foreach (Transform child in go.transform.m_listChild.ToArray())
                if (child.gameObject.m_bActiveSelf) any |= describe(child.gameObject, depth + 1, children, byName);
            if (!any && !btn && string.IsNullOrEmpty(text)) return false;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (byName[go.name].Count() > 1) sb.Append('#').Append(byName[go.name].ToList().IndexOf(go) + 1);
            if (btn) sb.Append(" [tap]");
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.Append('\n').Append(children);
            return true;
        }

        // ---------------- objects ----------------

        internal static void register(GameObject go) { s_listObject.Add(go); }
        internal static IEnumerable<GameObject> liveObjects() { return s_listObject.ToArray(); }

        internal static bool isEngineType(Type t)
        {
            return t.Assembly == typeof(GameObject).Assembly && typeof(Component).IsAssignableFrom(t);
        }

        internal static Type concreteType(Type t)
        {
            if (t == typeof(Collider)) return typeof(BoxCollider);
            if (t == typeof(Collider2D)) return typeof(BoxCollider2D);
            return t;
        }

        static bool isRunning(MonoBehaviour mb)
        {
            return !mb.m_bDestroyed && mb.m_bEnabled && mb.m_gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> activeBehaviours()
        {
            s_listBehaviour.RemoveAll(mb => mb.m_bDestroyed);
            return s_listBehaviour.Where(isRunning).ToList();
        }

        static void forEachBehaviour(string method)
        {
            foreach (MonoBehaviour mb in activeBehaviours())
                if (isRunning(mb) && mb.m_bStarted) invokeMessage(mb, method, null);
        }

        internal static MethodInfo findMethod(Type t, string method)
        {
            string key = t.FullName + ":" + method;
            MethodInfo mi;
            if (!s_dictMethod.TryGetValue(key, out mi))
            {
                for (Type tt = t; tt != null && mi == null; tt = tt.BaseType)
                    mi = tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method);
                s_dictMethod[key] = mi;
            }
            return mi;
        }

        internal static object invokeMessage(Component c, string method, object[] args)
        {
            MethodInfo mi = findMethod(c.GetType(), method);
            if (mi == null) return null;
            object[] a = mi.GetParameters().Length == 0 ? null : (args ?? new object[mi.GetParameters().Length]);
            try
            {
                object r = mi.Invoke(c, a);
                if (r is IEnumerator && method != "StartCoroutine" && (method == "Start" || method.StartsWith("On")))
                    startCoroutine((MonoBehaviour)c, (IEnumerator)r);
                return r;
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a script is logged and the frame goes on.
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void componentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            serializedDefaults(mb);
            if (c.m_gameObject.m_bAsset) return;
            s_listBehaviour.Add(mb);
            if (s_iSuspend > 0) return;
            if (c.m_gameObject.activeInHierarchy)
            {
                mb.m_bAwoken = true;
                invokeMessage(mb, "Awake", null);
                if (mb.m_bEnabled && !mb.m_bDestroyed) invokeMessage(mb, "OnEnable", null);
            }
        }

        internal static void enabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.m_gameObject.activeInHierarchy || !mb.m_bAwoken) return;
            invokeMessage(mb, mb.m_bEnabled ? "OnEnable" : "OnDisable", null);
        }

        /// <summary>Runs Awake/OnEnable/OnDisable for the objects whose active-in-hierarchy changed.</summary>
        internal static void propagateActive(GameObject go)
        {
            if (go.m_bAsset || s_iSuspend > 0) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_bWasActive)
            {
                go.m_bWasActive = now;
                foreach (Component c in go.m_listComponent.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_bDestroyed) continue;
                    if (now)
                    {
                        if (!mb.m_bAwoken) { mb.m_bAwoken = true; invokeMessage(mb, "Awake", null); }
                        if (mb.m_bEnabled && !mb.m_bDestroyed) invokeMessage(mb, "OnEnable", null);
                    }
                    else if (mb.m_bEnabled && mb.m_bAwoken)
                    {
                        invokeMessage(mb, "OnDisable", null);
                    }
                }
                if (!now) s_listCoroutine.RemoveAll(co => co.m_owner.m_gameObject == go);
            }
            foreach (Transform child in go.transform.m_listChild.ToArray())
                propagateActive(child.gameObject);
        }

        internal static void scheduleDestroy(Object obj, float t)
        {
            s_listDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void runDestroys()
        {
            foreach (var kv in s_listDestroy.ToArray())
            {
                if (kv.Value > Time.time + 1e-4f) continue;
                s_listDestroy.Remove(kv);
                if (kv.Key) destroyNow(kv.Key);
            }
        }

        internal static void destroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_listChild.ToArray()) destroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (Component c in go.m_listComponent.ToArray())
                    if (!(c is Transform)) destroyComponent(c, wasActive);
                if (go.transform.m_parent != null) go.transform.m_parent.m_listChild.Remove(go.transform);
                go.transform.m_parent = null;
                go.transform.m_bDestroyed = true;
                go.m_bDestroyed = true;
                s_listObject.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp != null && !(comp is Transform)) destroyComponent(comp, comp.m_gameObject.activeInHierarchy);
            else if (comp == null) obj.m_bDestroyed = true;
        }

        static void destroyComponent(Component c, bool wasActive)
        {
            if (c.m_bDestroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.m_bAwoken)
            {
                if (wasActive && mb.m_bEnabled) invokeMessage(mb, "OnDisable", null);
                invokeMessage(mb, "OnDestroy", null);
            }
            c.m_bDestroyed = true;
            c.m_gameObject.m_listComponent.Remove(c);
            s_listCoroutine.RemoveAll(co => co.m_owner == c);
        }

        // ---------------- Instantiate ----------------

        internal static Object instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Only a GameObject or a component is cloned. Any other Object, such as a Material,
            // comes back as the same instance, whereas Unity's Instantiate copies it.
            if (src == null) return original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            s_iSuspend++;
            GameObject clone;
            try
            {
                clone = cloneTree(src, map);
                foreach (var kv in map)
                    if (kv.Key is Component && !(kv.Key is Transform)) copyFields((Component)kv.Key, (Component)kv.Value, map);
                clone.name = src.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { s_iSuspend--; }
            awakeTree(clone);
            if (original is Component) return map[original];
            return clone;
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, false);
            go.m_bActiveSelf = src.m_bActiveSelf;
            go.m_bWasActive = false;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.m_listComponent)
            {
                if (c is Transform || c.m_bDestroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = go;
                go.m_listComponent.Add(cc);
                if (cc is Behaviour) ((Behaviour)cc).m_bEnabled = ((Behaviour)c).m_bEnabled;
                map[c] = cc;
                componentAdded(cc);
            }
            foreach (Transform child in src.transform.m_listChild)
            {
                GameObject cg = cloneTree(child.gameObject, map);
                cg.transform.m_parent = go.transform;
                go.transform.m_listChild.Add(cg.transform);
            }
            return go;
        }

        /// <summary>Copies what Unity serialises (public and [SerializeField] fields), pointing references into the copy.</summary>
        static void copyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engine = t.Assembly == typeof(GameObject).Assembly;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !serializable(f.FieldType)) continue;
                    f.SetValue(dst, remap(f.GetValue(src), map));
                }
            }
            src.copyTo(dst);
        }

        /// <summary>
        /// As Unity's serialisation does for a script, a serialised string, list or array field left
        /// null starts empty.
        /// </summary>
        static void serializedDefaults(MonoBehaviour mb)
        {
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(mb) != null || !serializable(f.FieldType)) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(mb, "");
                    else if (ft.IsArray) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType) f.SetValue(mb, Activator.CreateInstance(ft));
                }
            }
        }

        /// <summary>
        /// Plain classes and structs of the game's own code count as not serialisable here, even
        /// when marked [Serializable], though Unity does serialise them. Such fields are neither
        /// copied by Instantiate nor given an empty default.
        /// </summary>
        static bool serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Assembly == typeof(GameObject).Assembly) return true;
            if (t.IsArray) return serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            return false;
        }

        static object remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            Object mapped;
            if (!ReferenceEquals(o, null)) return map.TryGetValue(o, out mapped) ? mapped : v;
            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(remap(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = v as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(remap(e, map));
                return copy;
            }
            return v;
        }

        static void awakeTree(GameObject go)
        {
            propagateActive(go);
        }

        // ---------------- coroutines ----------------

        internal static Coroutine startCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            if (routine == null) { co.m_bDone = true; return co; }
            co.m_owner = mb;
            co.m_stack.Push(routine);
            s_listCoroutine.Add(co);
            advance(co);
            return co;
        }

        static void advance(Coroutine co)
        {
            co.m_waitFor = null;
            co.m_fWakeTime = -1f;
            co.m_iFrame = Time.frameCount;
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.m_stack.Clear(); break; }
                if (!more) { co.m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) co.m_fWakeTime = Time.time + ((WaitForSeconds)y).m_fSeconds;
                else if (y is Coroutine || y is WWW || y is AsyncOperation) co.m_waitFor = y;
                // Any other yielded value, null included, resumes at the next frame's coroutine
                // pass, between Update and LateUpdate. Unlike Unity, there is no end-of-frame or
                // fixed-step resume point.
                return;
            }
            co.m_bDone = true;
            s_listCoroutine.Remove(co);
        }

        static void runCoroutines()
        {
            foreach (Coroutine co in s_listCoroutine.ToArray())
            {
                if (co.m_bDone || co.m_iFrame == Time.frameCount) continue;
                if (co.m_owner.m_bDestroyed || !co.m_owner.m_gameObject.activeInHierarchy) { s_listCoroutine.Remove(co); continue; }
                if (co.m_fWakeTime >= 0 && Time.time + 1e-4f < co.m_fWakeTime) continue;
                if (co.m_waitFor is Coroutine && !((Coroutine)co.m_waitFor).m_bDone) continue;
                if (co.m_waitFor is WWW && !((WWW)co.m_waitFor).isDone) continue;
                if (co.m_waitFor is AsyncOperation && !((AsyncOperation)co.m_waitFor).isDone) continue;
                advance(co);
            }
        }

        // ---------------- scenes ----------------

        internal static AsyncOperation requestLoad(string name)
        {
            if (!s_dictScene.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' is not registered"); return new AsyncOperation { isDone = true }; }
            s_strPendingScene = name;
            s_pendingOp = new AsyncOperation();
            return s_pendingOp;
        }

        static AsyncOperation s_pendingOp;

        static void doPendingLoad()
        {
            if (s_strPendingScene == null) return;
            string name = s_strPendingScene;
            s_strPendingScene = null;
            foreach (GameObject go in s_listObject.ToArray())
                if (go && go.transform.parent == null && !go.m_bKeep) destroyNow(go);
            loadedScene = name;
            s_dictScene[name]();
            // An async load completes at the end of the frame it was requested in, with progress
            // going straight to 1, while in Unity it can take several frames.
            if (s_pendingOp != null) { s_pendingOp.isDone = true; s_pendingOp.progress = 1f; s_pendingOp = null; }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}
