// Stand-in for the Unity engine (plain; renders nothing): Resources loads from the repository's
// Resources/ folder: prefabs from <path>.prefab (a plain XML tree, see DESIGN.md), text assets from
// <path>.xml or .txt; art and sound are blank placeholders named by the path. Also WWW (real HTTP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
    public static class Resources
    {
        static string s_strRoot;
        static readonly Dictionary<string, Object> s_dictCache = new Dictionary<string, Object>();
        static readonly string[] s_arrTextExt = { ".xml", ".txt", ".json", ".bytes" };

        /// <summary>The Resources folder: set by the host, else found above the working or program folder.</summary>
        public static string root
        {
            get
            {
                if (s_strRoot == null)
                {
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                        for (DirectoryInfo d = new DirectoryInfo(start); d != null && s_strRoot == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Resources", "Values"))) s_strRoot = Path.Combine(d.FullName, "Resources");
                }
                return s_strRoot;
            }
            set { s_strRoot = value; s_dictCache.Clear(); }
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, null); }

        public static Object Load(string path, Type type)
        {
            string key = path + "|" + (type == null ? "" : type.Name);
            Object cached;
            if (s_dictCache.TryGetValue(key, out cached)) return cached;
            Object o = null;
            string file = Path.Combine(root ?? ".", path);
            if ((type == null || type == typeof(GameObject) || type == typeof(Object)) && File.Exists(file + ".prefab"))
                o = PrefabLoader.load(file + ".prefab", Path.GetFileName(path));
            else if (type == null || type == typeof(TextAsset) || type == typeof(Object))
            {
                string ext = s_arrTextExt.FirstOrDefault(e => File.Exists(file + e));
                if (ext != null) o = new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
            }
            else if (type != typeof(GameObject) && type != typeof(TextAsset) && typeof(Object).IsAssignableFrom(type))
            {
                // Art, sound and materials are not in the repository: a blank one stands in.
                o = placeholder(type, Path.GetFileName(path));
            }
            if (o != null) s_dictCache[key] = o;
            return o;
        }

        static Object placeholder(Type type, string name)
        {
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        /// <summary>
        /// Unity's LoadAll returns only the assets found under the path, possibly none. This one
        /// ignores what exists and always returns 256 fresh blank objects of type T, named path_0
        /// to path_255.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // A blank sprite sheet, long enough for any frame id.
            T[] arr = new T[256];
            for (int i = 0; i < arr.Length; i++) arr[i] = (T)placeholder(typeof(T), Path.GetFileName(path) + "_" + i);
            return arr;
        }

        /// <summary>
        /// Nothing is unloaded here: the operation comes back already done with progress 1, while
        /// Unity frees assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    /// <summary>Builds a prefab's object tree from its XML file (the format is in DESIGN.md).</summary>
    static class PrefabLoader
    {
        static readonly Dictionary<string, Type> s_dictType = new Dictionary<string, Type>();

        internal static GameObject load(string file, string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Engine.s_bBuildingAsset = true;
            try
            {
                GameObject go = new GameObject(name, true);
                List<KeyValuePair<GameObject, XmlElement>> refs = new List<KeyValuePair<GameObject, XmlElement>>();
                build(doc.DocumentElement, go, refs);
                // <value field="X" object="path"/> binds X to another object of the tree: ".." is
                // the parent, a name path goes down.
                foreach (var kv in refs)
                {
                    Transform t = kv.Key.transform;
                    foreach (string part in kv.Value.GetAttribute("object").Split('/'))
                        t = part == ".." ? t.parent : part == "." ? t : t.Find(part);
                    bindField(kv.Key, kv.Value.GetAttribute("field"), t.gameObject, false);
                }
                return go;
            }
            finally { Engine.s_bBuildingAsset = false; }
        }

        internal static Type findType(string name)
        {
            Type t;
            if (s_dictType.TryGetValue(name, out t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name);
                if (t == null && a == typeof(GameObject).Assembly) t = a.GetType("UnityEngine." + name) ?? a.GetType("UnityEngine.UI." + name);
                if (t != null) break;
            }
            if (t == null) throw new Exception("Prefab component type not found: " + name);
            s_dictType[name] = t;
            return t;
        }

        static void build(XmlElement e, GameObject go, List<KeyValuePair<GameObject, XmlElement>> refs)
        {
            if (e.HasAttribute("layer")) go.layer = int.Parse(e.GetAttribute("layer"));
            if (e.HasAttribute("tag")) go.tag = e.GetAttribute("tag");
            if (e.HasAttribute("active")) go.m_bActiveSelf = bool.Parse(e.GetAttribute("active"));
            foreach (string c in e.GetAttribute("components").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                go.AddComponent(findType(c));
            foreach (XmlElement ce in e.ChildNodes.OfType<XmlElement>())
            {
                if (ce.Name == "value")
                {
                    if (ce.HasAttribute("object")) refs.Add(new KeyValuePair<GameObject, XmlElement>(go, ce));
                    else setValue(go, ce.GetAttribute("field"), ce.GetAttribute("value"));
                    continue;
                }
                string field = ce.GetAttribute("field");
                GameObject child = new GameObject(ce.HasAttribute("name") ? ce.GetAttribute("name") : field, true);
                child.transform.m_parent = go.transform;
                go.transform.m_listChild.Add(child.transform);
                if (ce.HasAttribute("x") || ce.HasAttribute("y"))
                    child.transform.localPosition = new Vector3(float.Parse(ce.GetAttribute("x") is string x && x != "" ? x : "0"), float.Parse(ce.GetAttribute("y") is string y && y != "" ? y : "0"), 0);
                build(ce, child, refs);
                if (field != "") bindField(go, field, child, true);
            }
        }

        /// <summary>Binds the child to the field of that name on the nearest script of the parent or an ancestor.</summary>
        static void bindField(GameObject parent, string field, GameObject child, bool bUp)
        {
            for (Transform t = parent.transform; t != null; t = bUp ? t.parent : null)
            {
                foreach (Component c in t.gameObject.m_listComponent)
                {
                    FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f == null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(GameObject)) f.SetValue(c, child);
                    else if (ft == typeof(GameObject[]))
                    {
                        GameObject[] old = (GameObject[])f.GetValue(c) ?? new GameObject[0];
                        f.SetValue(c, old.Concat(new[] { child }).ToArray());
                    }
                    else if (ft == typeof(List<GameObject>))
                    {
                        List<GameObject> list = (List<GameObject>)f.GetValue(c);
                        if (list == null) f.SetValue(c, list = new List<GameObject>());
                        list.Add(child);
                    }
                    else if (typeof(Component).IsAssignableFrom(ft)) f.SetValue(c, child.GetComponent(ft));
                    else continue;
                    return;
                }
            }
            throw new Exception("Prefab field not found: " + field + " above " + parent.name);
        }

        static void setValue(GameObject go, string field, string value)
        {
            foreach (Component c in go.m_listComponent)
            {
                FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) continue;
                Type ft = f.FieldType;
                Func<float[]> nums = () => value.Split(',').Select(x => float.Parse(x.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                object v = ft == typeof(string) ? value
                    : ft == typeof(Rect) ? new Rect(nums()[0], nums()[1], nums()[2], nums()[3])
                    : ft == typeof(Vector3) ? new Vector3(nums()[0], nums()[1], nums()[2])
                    : ft == typeof(Vector2) ? new Vector2(nums()[0], nums()[1])
                    : ft.IsEnum ? Enum.Parse(ft, value)
                    : Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
                f.SetValue(c, v);
                return;
            }
            throw new Exception("Prefab value field not found: " + field + " on " + go.name);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_listField = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { m_listField.Add(new KeyValuePair<string, string>(name, value)); }
    }

    /// <summary>A real HTTP request (GET, or POST of a form); isDone turns true when the reply is in.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly System.Threading.Tasks.Task<byte[]> m_task;
        string m_strError;

        public string url { get; private set; }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            m_task = send(url, form);
        }

        async System.Threading.Tasks.Task<byte[]> send(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage res = form == null
                    ? await s_client.GetAsync(url).ConfigureAwait(false)
                    : await s_client.PostAsync(url, new FormUrlEncodedContent(form.m_listField)).ConfigureAwait(false);
                byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!res.IsSuccessStatusCode) m_strError = (int)res.StatusCode + " " + res.ReasonPhrase;
                return body;
            }
            catch (Exception e)
            {
                m_strError = e.Message;
                return new byte[0];
            }
        }

        public bool isDone { get { return m_task.IsCompleted; } }
        public string error { get { return isDone ? m_strError : null; } }
        public byte[] bytes { get { return isDone ? m_task.Result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public void Dispose() { }
    }
}
