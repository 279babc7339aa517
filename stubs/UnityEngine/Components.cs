// Stand-in for the Unity engine (plain; renders nothing): the engine's components and assets.
// Every visual part is blank: renderers keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a fresh shader here, unlike Unity, whose Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_dictColor = new Dictionary<string, Color>();
        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        public int renderQueue = 3000;
        public Material() { }
        public Material(Shader s) { shader = s; }
        public Material(Material m) { shader = m.shader; mainTexture = m.mainTexture; foreach (var kv in m.m_dictColor) m_dictColor[kv.Key] = kv.Value; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public bool HasProperty(string n) { return n == "_Color" || m_dictColor.ContainsKey(n); }
        public Color GetColor(string n) { Color c; return m_dictColor.TryGetValue(n, out c) ? c : Color.white; }
        public void SetColor(string n, Color c) { m_dictColor[n] = c; }
    }

    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object { }
    public class Mesh : Object { }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_arrMaterial = new Material[] { new Material() };
        /// <summary>
        /// Reading material returns the same instance as sharedMaterial, unlike Unity, which gives
        /// the renderer its own copy of the material the first time material is read.
        /// </summary>
        public Material material { get { return m_arrMaterial[0]; } set { m_arrMaterial[0] = value; } }
        public Material sharedMaterial { get { return m_arrMaterial[0]; } set { m_arrMaterial[0] = value; } }
        public Material[] sharedMaterials { get { return m_arrMaterial; } set { m_arrMaterial = value; } }
        /// <summary>What it draws: the size a sprite renderer names (blank art has no frame of its own), scaled as the object.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(this is SpriteRenderer ? ((SpriteRenderer)this).size : Vector2.zero, transform.lossyScale)); } }
        internal override void copyTo(Component clone)
        {
            Renderer r = (Renderer)clone;
            r.m_arrMaterial = Array.ConvertAll(m_arrMaterial, m => m == null ? null : new Material(m));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Vector2 size;
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh = new Mesh(); }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public int priority = 128;
        public bool loop, mute, playOnAwake;
    }

    /// <summary>
    /// A camera that maps screen to world one to one; its rays hit the object the host's touch
    /// is on (see Input).
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// The screen point comes back unchanged, unlike Unity, which projects it through the
        /// camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Ray ScreenPointToRay(Vector3 p)
        {
            Ray r = new Ray(new Vector3(p.x, p.y, -10000f), Vector3.forward);
            r.m_goTarget = Input.targetAt(p);
            return r;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { public Vector3 center; }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The ray hits the touched object's collider when its layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
        {
            hit = new RaycastHit();
            GameObject go = ray.m_goTarget;
            // Distance and geometry play no part: only the object under the host's touch can be
            // hit. The hit.point set below is that object's position, not a point on the
            // collider's surface as Unity gives.
            if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) return false;
            Collider c = go.GetComponent<Collider>();
            if (!c.enabled) return false;
            hit.collider = c;
            hit.point = go.transform.position;
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, Transparent = 3000, Overlay = 4000 }
}
