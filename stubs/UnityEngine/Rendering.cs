// Stand-in for the Unity engine's rendering (UnityEngine.Camera, Renderer and its kinds, MeshFilter, Mesh,
// Material, Shader globals, MaterialPropertyBlock, Light, RenderSettings, Gizmos, Graphics,
// StaticBatchingUtility): nothing is drawn. These hold the values the game sets and reads; the camera
// does real perspective projection between world, viewport and screen points, and once a frame each
// enabled camera's scripts get its render calls (OnPreRender, OnPostRender).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public partial class Camera
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera, in an active object, tagged MainCamera.</summary>
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        /// <summary>The camera rendering right now: nothing renders here, so none.</summary>
        public static Camera current { get { return null; } }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        /// <summary>Renders each enabled camera once a frame, after LateUpdate: the camera's enabled scripts are told
        /// OnPreRender, then OnPostRender; nothing is drawn between.</summary>
        internal static void RenderAll()
        {
            foreach (Camera camera in allCameras)
                foreach (string message in new[] { "OnPreRender", "OnPostRender" })
                    foreach (MonoBehaviour b in camera.GetComponents<MonoBehaviour>())
                        if (camera && b && b.isActiveAndEnabled) b.CallMessage(message, null);
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        // Half the view's height and width at one unit in front of the camera.
        float HalfHeight { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }
        float HalfWidth { get { return HalfHeight * pixelWidth / pixelHeight; } }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (local.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3(0.5f + 0.5f * local.x / (local.z * HalfWidth), 0.5f + 0.5f * local.y / (local.z * HalfHeight), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        /// <summary>The world point at distance position.z in front of the camera under the screen point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            var local = new Vector3((v.x * 2f - 1f) * HalfWidth * v.z, (v.y * 2f - 1f) * HalfHeight * v.z, v.z);
            return transform.position + transform.rotation * local;
        }

        // The engine's default near clipping plane, where a ray from the screen starts.
        const float NearClip = 0.3f;

        /// <summary>The ray from the near plane through the screen point (Ray is the physics part's).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClip));
            return new Ray(origin, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
        }
    }

    public partial class Renderer
    {
        bool m_Enabled = true;
        Material m_SharedMaterial;
        [NonSerialized] bool m_OwnsMaterial;
        [NonSerialized] MaterialPropertyBlock m_Block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; m_OwnsMaterial = false; } }

        /// <summary>This renderer's own copy of its material, made the first time it is read.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && m_SharedMaterial != null)
                {
                    m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_SharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>The world box around the mesh drawn (from the MeshFilter, or a skinned renderer's own mesh).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = this is SkinnedMeshRenderer skinned ? skinned.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return transform.TransformBounds(mesh.bounds);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = properties == null ? null : new MaterialPropertyBlock();
            m_Block?.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_Block != null) dest.CopyFrom(m_Block);
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] bool m_OwnsMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_OwnsMesh = false; } }

        /// <summary>This filter's own copy of its mesh, made the first time it is read.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh && m_Mesh != null)
                {
                    Mesh shared = m_Mesh;
                    m_Mesh = Instantiate(shared);
                    m_Mesh.name = shared.name + " Instance";
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set { sharedMesh = value; }
        }
    }

    public partial class Mesh
    {
        public Bounds bounds;
    }

    /// <summary>Named shader values (colours, floats, vectors, textures) and keywords.</summary>
    public partial class Material
    {
        [NonSerialized] readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> m_Keywords = new HashSet<string>();
        Shader m_Shader;

        Material() { name = ""; }
        public Material(Shader shader) : this() { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            foreach (var pair in source.m_Values) m_Values[pair.Key] = pair.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        T Get<T>(string name) { return m_Values.TryGetValue(name, out object v) && v is T t ? t : default(T); }

        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        /// <summary>Kept as a float, as the engine does.</summary>
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public Texture GetTexture(string name) { return Get<Texture>(name); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
    }

    public partial class Shader
    {
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

        static T Get<T>(string name) { return s_globals.TryGetValue(name, out object v) && v is T t ? t : default(T); }

        public static void SetGlobalColor(string name, Color value) { s_globals[name] = value; }
        public static Color GetGlobalColor(string name) { return Get<Color>(name); }
        public static void SetGlobalFloat(string name, float value) { s_globals[name] = value; }
    }

    /// <summary>Shader values that one renderer draws with over those of its material.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public void Clear() { m_Values.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var pair in other.m_Values) m_Values[pair.Key] = pair.Value; }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float bounceIntensity = 1f;
        public LightShadows shadows = LightShadows.None;

        /// <summary>The enabled lights of a kind in active objects (every light here lights every layer).</summary>
        public static Light[] GetLights(LightType type, int layer)
        {
            return FindObjectsOfType<Light>().Where(l => l.type == type).ToArray();
        }
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    /// <summary>Editor drawing aids: the colour and matrix are kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public static class Graphics
    {
        /// <summary>Copies a texture through a material on the graphics card: nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Merges the meshes under root for drawing: nothing is drawn here.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static partial class SystemInfo
    {
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}
