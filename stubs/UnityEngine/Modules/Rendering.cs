// Stand-in for UnityEngine (rendering): renderers, materials (a property table of floats, colours and textures), textures, sprites and meshes keep their state; meshes combine for real; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine {
    public partial class Shader : Object {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name) {
            // Any name gives a shader, which is created and cached on first request. Unity returns
            // null for a name it cannot find.
            if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
        /// <summary>
        /// The value is dropped. In Unity it is stored globally and can be read back with
        /// Shader.GetGlobalFloat.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
    }

    public partial class Material : Object {
        Dictionary<string, float> m_floats = new Dictionary<string, float>();
        Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => m_floats[name] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out var v) ? v : default;
        public void SetTexture(string name, Texture value) => m_textures[name] = value;
        public Texture GetTexture(string name) => m_textures.TryGetValue(name, out var v) ? v : null;
        /// <summary>
        /// Scale and offset are ignored here and not stored. Unity keeps them per texture property
        /// for GetTextureScale and GetTextureOffset.
        /// </summary>
        public void SetTextureScale(string name, Vector2 value) { }
        public void SetTextureOffset(string name, Vector2 value) { }

        public void CopyPropertiesFromMaterial(Material mat) {
            shader = mat.shader; renderQueue = mat.renderQueue;
            m_floats = new Dictionary<string, float>(mat.m_floats);
            m_colors = new Dictionary<string, Color>(mat.m_colors);
            m_textures = new Dictionary<string, Texture>(mat.m_textures);
        }
    }

    public partial class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public partial class RenderTexture : Texture {
        public RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
    }

    public partial class Sprite : Object {
        public Texture2D texture { get; set; }
    }

    public static class Graphics {
        /// <summary>
        /// Does nothing, so dest keeps its contents. Unity renders source into dest through the
        /// material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public partial class Renderer : Component {
        Material[] m_materials = new Material[0];
        // Instances this renderer made through material/materials; a shared material is copied on first access, as in Unity.
        [NonSerialized] List<Material> m_instances = new List<Material>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
        public Material material { get => m_materials.Length > 0 ? Instance(0) : null; set => sharedMaterial = value; }
        public Material[] materials {
            get { for (int i = 0; i < m_materials.Length; i++) Instance(i); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        Material Instance(int i) {
            Material m = m_materials[i];
            if (m == null || m_instances.Contains(m)) return m;
            m = new Material(m) { name = m.name + " (Instance)" };
            m_instances.Add(m);
            return m_materials[i] = m;
        }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class TrailRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh { get; set; }
    }

    public partial class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class LineRenderer : Renderer {
        Vector3[] m_positions = new Vector3[2];
        public float startWidth { get; set; } = 1f;
        public int positionCount {
            get => m_positions.Length;
            set => Array.Resize(ref m_positions, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= m_positions.Length) { Debug.LogError("LineRenderer.SetPosition: no position " + index); return; }
            m_positions[index] = position;
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
    }

    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public partial class Mesh : Object {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv4 = new Vector2[0];
        List<int[]> m_subMeshes = new List<int[]> { new int[0] };
        Dictionary<int, List<Vector3>> m_uvs = new Dictionary<int, List<Vector3>>();

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])value.Clone(); }
        public Vector2[] uv4 { get => (Vector2[])m_uv4.Clone(); set => m_uv4 = (Vector2[])value.Clone(); }
        public int vertexCount => m_vertices.Length;
        public int subMeshCount {
            get => m_subMeshes.Count;
            set { while (m_subMeshes.Count > value) m_subMeshes.RemoveAt(m_subMeshes.Count - 1); while (m_subMeshes.Count < value) m_subMeshes.Add(new int[0]); }
        }
        public void SetUVs(int channel, List<Vector3> uvs) => m_uvs[channel] = new List<Vector3>(uvs);

        public Bounds bounds {
            get {
                if (m_vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = m_vertices[0], max = m_vertices[0];
                foreach (var v in m_vertices) {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Each instance brings its mesh's vertices through its matrix and the triangles of its sub-mesh; merged into one sub-mesh or one sub-mesh each.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var subs = new List<int[]>(); var merged = new List<int>();
            foreach (var ci in combine) {
                if (ci.mesh == null) continue;
                int offset = verts.Count;
                foreach (var v in ci.mesh.m_vertices) verts.Add(ci.transform.MultiplyPoint3x4(v));
                bool hasNormals = ci.mesh.m_normals.Length == ci.mesh.m_vertices.Length;
                for (int i = 0; i < ci.mesh.m_vertices.Length; i++) norms.Add(hasNormals ? ci.transform.MultiplyVector(ci.mesh.m_normals[i]).normalized : Vector3.zero);
                int[] tris = ci.subMeshIndex < ci.mesh.m_subMeshes.Count ? ci.mesh.m_subMeshes[ci.subMeshIndex] : new int[0];
                var shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++) shifted[i] = tris[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted); else subs.Add(shifted);
            }
            // UVs are dropped: uv4 and every SetUVs channel end up empty, whereas Unity carries
            // the instances' UVs over into the combined mesh.
            m_vertices = verts.ToArray(); m_normals = norms.ToArray(); m_uv4 = new Vector2[0]; m_uvs.Clear();
            m_subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            if (m_subMeshes.Count == 0) m_subMeshes.Add(new int[0]);
        }

        internal Mesh Copy() {
            var m = new Mesh { name = name + " Instance", m_vertices = m_vertices, m_normals = m_normals, m_uv4 = m_uv4 };
            m.m_subMeshes = new List<int[]>(m_subMeshes);
            m.m_uvs = new Dictionary<int, List<Vector3>>(m_uvs);
            return m;
        }
    }

    public partial class MeshFilter : Component {
        [NonSerialized] Mesh m_instance;
        public Mesh sharedMesh { get; set; }
        // Like Unity: reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh {
            get {
                if (sharedMesh == null) return null;
                if (sharedMesh != m_instance) sharedMesh = m_instance = sharedMesh.Copy();
                return m_instance;
            }
            set { sharedMesh = m_instance = value; }
        }
    }
}
