// Stand-in for the Unity engine (plain; renders nothing): time, input, application, debug log,
// player prefs and screen, as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Always 1/60 of a second here, so every frame is the same length, while Unity reports the
        /// measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        /// <summary>
        /// The setter ignores its value, so fixedDeltaTime stays 1/60; in Unity it sets the fixed
        /// physics step.
        /// </summary>
        public static float fixedDeltaTime { get { return 1f / 60f; } set { } }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        internal static void advance() { frameCount++; time = frameCount / 60f; }
        internal static void reset() { frameCount = 0; time = 0f; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, Menu = 319,
    }

    /// <summary>
    /// The touchscreen and keys of the phone, fed by the host: a touch on an object begins, may
    /// move, and ends; a key is pressed and released. Each change shows in the next frame.
    /// </summary>
    public static class Input
    {
        class TouchData { public int id, firstNewId; public GameObject target; public Vector2 pos, last; public TouchPhase phase; public bool began, moved, ended, covered; }

        static readonly List<TouchData> s_listTouch = new List<TouchData>();
        static Touch[] s_arrTouch = new Touch[0];
        static readonly HashSet<KeyCode> s_setUp = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_listKeyEvent = new List<KeyValuePair<KeyCode, bool>>();
        static int s_iNextId;

        public static int touchCount { get { return s_arrTouch.Length; } }
        public static Touch[] touches { get { return (Touch[])s_arrTouch.Clone(); } }
        public static bool GetKeyUp(KeyCode k) { return s_setUp.Contains(k); }

        // ---- host side ----
        public static int beginTouch(GameObject target, Vector2 pos)
        {
            TouchData t = new TouchData { id = s_iNextId++, firstNewId = Object.s_iNextId, target = target, pos = pos, last = pos, began = true };
            s_listTouch.Add(t);
            return t.id;
        }

        public static void moveTouch(int id, Vector2 pos) { TouchData t = s_listTouch.FirstOrDefault(x => x.id == id); if (t != null) { t.pos = pos; t.moved = true; } }
        public static void endTouch(int id) { TouchData t = s_listTouch.FirstOrDefault(x => x.id == id); if (t != null) t.ended = true; }
        public static void pressKey(KeyCode k) { s_listKeyEvent.Add(new KeyValuePair<KeyCode, bool>(k, true)); }
        public static void releaseKey(KeyCode k) { s_listKeyEvent.Add(new KeyValuePair<KeyCode, bool>(k, false)); }

        /// <summary>The object under the touch at this screen position (what a ray from it hits).</summary>
        internal static GameObject targetAt(Vector3 pos)
        {
            TouchData best = null;
            float bestD = float.MaxValue;
            foreach (TouchData t in s_listTouch)
            {
                float d = (new Vector2(pos.x, pos.y) - t.pos).sqrMagnitude;
                if (d < bestD) { bestD = d; best = t; }
            }
            return best == null || bestD > 0.01f || best.covered ? null : best.target;
        }

        /// <summary>A popup made since the press (an object that takes taps, in front) covers the touched object.</summary>
        static bool covered(TouchData t)
        {
            return Engine.liveObjects().Any(go => go.m_iId >= t.firstNewId && go.activeInHierarchy && go.GetComponent("SimpleBtn") != null
                && go.transform.position.z < t.target.transform.position.z);
        }

        internal static void newFrame()
        {
            s_listTouch.RemoveAll(t => t.phase == TouchPhase.Ended && !t.began);
            foreach (TouchData t in s_listTouch)
            {
                if (t.began) { t.phase = TouchPhase.Began; t.began = false; }
                else if (t.ended) t.phase = TouchPhase.Ended;
                else t.phase = t.moved ? TouchPhase.Moved : TouchPhase.Stationary;
                t.moved = false;
                t.covered = covered(t);
            }
            s_arrTouch = s_listTouch.Select(t =>
            {
                Touch tc = new Touch { fingerId = t.id, position = t.pos, deltaPosition = t.pos - t.last, phase = t.phase };
                t.last = t.pos;
                return tc;
            }).ToArray();
            s_setUp.Clear();
            KeyValuePair<KeyCode, bool>[] events = s_listKeyEvent.ToArray();
            s_listKeyEvent.Clear();
            foreach (var e in events)
                if (!e.Value) s_setUp.Add(e.Key);
        }

        internal static void reset() { s_listTouch.Clear(); s_arrTouch = new Touch[0]; s_setUp.Clear(); s_listKeyEvent.Clear(); }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The on-screen keyboard: the host types a line into the open one, which then reports done.</summary>
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_open;
        public string text;
        public bool active;
        public bool done { get; private set; }
        public TouchScreenKeyboardType type { get; private set; }

        /// <summary>
        /// Only text and type are kept; autocorrection, multiline, secure, alert and placeholder
        /// are ignored. The keyboard finishes only when the host calls typeInto.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string placeholder = "")
        {
            s_open = new TouchScreenKeyboard { text = text ?? "", active = true, type = type };
            return s_open;
        }

        public static bool visible { get { return s_open != null && s_open.active && !s_open.done; } }

        internal static bool typeInto(string text)
        {
            if (!visible) return false;
            s_open.text = text;
            s_open.done = true;
            s_open.active = false;
            return true;
        }

        internal static void reset() { s_open = null; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static int targetFrameRate = 60;
        /// <summary>
        /// A settable field under the working folder, while Unity's persistentDataPath is read-only
        /// and points to a platform-specific folder.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
        /// <summary>
        /// Always reports a local-network connection and the Android platform, whatever the
        /// machine, while Unity reports the real network state and platform.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>The last URL the game asked the phone to open (a store link, say).</summary>
        public static string openedURL { get; private set; }

        public static void Quit() { Engine.quitRequested = true; }
        /// <summary>
        /// Nothing is opened: the URL is only recorded in openedURL and logged, while Unity hands
        /// it to the system.
        /// </summary>
        public static void OpenURL(string url) { openedURL = url; Debug.Log("OpenURL " + url); }
        public static void LoadLevel(string name) { Engine.requestLoad(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.requestLoad(name); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 640 by 960 screen, while Unity gives the size of the current window or display
        /// in pixels.
        /// </summary>
        public static int width { get { return 640; } }
        public static int height { get { return 960; } }
    }

    /// <summary>
    /// A plain field that has no effect here.
    /// </summary>
    public static class QualitySettings { public static int vSyncCount; }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    /// <summary>Values kept in memory, written to PlayerPrefs.xml under persistentDataPath on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_dict;
        static string s_strLoadedFrom;

        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

        static Dictionary<string, object> prefs
        {
            get
            {
                if (s_dict == null || s_strLoadedFrom != file) load();
                return s_dict;
            }
        }

        static void load()
        {
            s_dict = new Dictionary<string, object>();
            s_strLoadedFrom = file;
            if (!File.Exists(file)) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string k = e.GetAttribute("key"), v = e.GetAttribute("value");
                s_dict[k] = e.Name == "int" ? (object)int.Parse(v) : v;
            }
        }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void SetInt(string key, int v) { prefs[key] = v; }
        public static void SetString(string key, string v) { prefs[key] = v; }
        public static int GetInt(string key, int def = 0) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : def; }
        public static string GetString(string key, string def = "") { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : def; }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("prefs");
            doc.AppendChild(root);
            foreach (var kv in prefs)
            {
                XmlElement e = doc.CreateElement(kv.Value is int ? "int" : "string");
                e.SetAttribute("key", kv.Key);
                e.SetAttribute("value", kv.Value.ToString());
                root.AppendChild(e);
            }
            doc.Save(file);
        }
    }
}
