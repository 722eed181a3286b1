// Stand-in for the game engine's rendering objects: renderers, meshes, materials, shaders, textures, lights and
// the immediate drawing calls. Nothing is drawn: the objects keep their values (material properties, mesh data,
// texture pixels), bounds are computed from the mesh and the transform, and textures hold their pixels.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RFloat = 14, RHalf = 15 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum LightShadows { None, Hard, Soft }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        /// <summary>No shader code is compiled here; every shader the code names is taken as present.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }
    }

    /// <summary>Named shader properties (floats, vectors, colours, textures) kept by property id.</summary>
    internal sealed class PropertyValues
    {
        internal Dictionary<int, object> Values = new Dictionary<int, object>();

        public T Get<T>(int id, T fallback) => Values.TryGetValue(id, out object v) && v is T t ? t : fallback;
        public void Set(int id, object value) => Values[id] = value;
        public PropertyValues Copy() => new PropertyValues { Values = new Dictionary<int, object>(Values) };
    }

    public class Material : Object
    {
        PropertyValues _properties = new PropertyValues();
        static readonly int MainTex = Shader.PropertyToID("_MainTex");
        static readonly int ColorId = Shader.PropertyToID("_Color");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _properties = source._properties.Copy();
        }

        public Shader shader { get; set; }
        public Color color { get => _properties.Get(ColorId, Color.white); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => _properties.Get<Texture>(MainTex, null); set => SetTexture(MainTex, value); }
        public Vector2 mainTextureScale
        {
            get => _properties.Get(-MainTex, Vector2.one);
            set => _properties.Set(-MainTex, value);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _properties.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _properties.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _properties.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _properties.Set(nameID, value);

        /// <summary>Nothing is drawn: the pass is always available.</summary>
        public bool SetPass(int pass) => true;

        internal override void AfterClone() => _properties = _properties.Copy();
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyValues Properties = new PropertyValues();

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Properties.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Properties.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Properties.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Properties.Set(nameID, value);
    }

    public class Texture : Object
    {
        internal int _width, _height;

        public int width => _width;
        public int height => _height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _width = width;
            _height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = new Color(0.8f, 0.8f, 0.8f, 0.8f);
        }

        public TextureFormat format { get; private set; }

        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, colors.Length);
        }
        /// <summary>Nothing is uploaded to a graphics device here.</summary>
        public void Apply() { }

        internal void Resize(int width, int height, TextureFormat textureFormat)
        {
            _width = width;
            _height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        internal Color[] Pixels => _pixels;

        internal override void AfterClone() => _pixels = (Color[])_pixels.Clone();
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> _pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }


        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture found = _pool.FirstOrDefault(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (found != null)
            {
                _pool.Remove(found);
                return found;
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_pool.Contains(temp)) _pool.Add(temp);
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Bounds _bounds;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get => _bounds; set => _bounds = value; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { _bounds = new Bounds(); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            _bounds = new Bounds();
            _bounds.SetMinMax(min, max);
        }

        public void RecalculateNormals()
        {
            var result = new Vector3[_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                result[tris[i]] += n;
                result[tris[i + 1]] += n;
                result[tris[i + 2]] += n;
            }
            for (int i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            normals = result;
        }

        internal override void AfterClone()
        {
            _vertices = (Vector3[])_vertices.Clone();
            normals = (Vector3[])normals.Clone();
            triangles = (int[])triangles.Clone();
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        bool _ownMesh;

        internal Mesh SharedMesh => _mesh;

        /// <summary>The filter's own copy of the mesh, made on first use, as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh != null && !_ownMesh)
                {
                    _mesh = Instantiate(_mesh);
                    _ownMesh = true;
                }
                return _mesh;
            }
            set { _mesh = value; _ownMesh = true; }
        }

        /// <summary>A clone made by Instantiate shares the mesh until it asks for its own.</summary>
        internal override void AfterClone() => _ownMesh = false;
    }

    public class Renderer : Component
    {
        Material[] _materials = Array.Empty<Material>();
        bool[] _ownMaterial = Array.Empty<bool>();
        PropertyValues _block;
        Dictionary<int, PropertyValues> _materialBlocks = new Dictionary<int, PropertyValues>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => sharedMaterials = _materials.Length > 1 ? new[] { value }.Concat(_materials.Skip(1)).ToArray() : new[] { value };
        }
        Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
                _ownMaterial = new bool[_materials.Length];
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use, as the engine does.</summary>
        public Material material
        {
            get => materials.FirstOrDefault();
            set
            {
                sharedMaterial = value;
                if (_ownMaterial.Length > 0) _ownMaterial[0] = true;
            }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    if (_ownMaterial[i] || _materials[i] == null) continue;
                    _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                    _ownMaterial[i] = true;
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < _ownMaterial.Length; i++) _ownMaterial[i] = true;
            }
        }

        /// <summary>A clone made by Instantiate shares the materials until it asks for its own.</summary>
        internal override void AfterClone() => _ownMaterial = new bool[_materials.Length];

        public bool HasPropertyBlock() => (_block != null && _block.Values.Count > 0) || _materialBlocks.Count > 0;
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.Properties = _block?.Copy() ?? new PropertyValues();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = properties?.Properties.Copy();

        /// <summary>The block of one material of the renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) =>
            properties.Properties = _materialBlocks.TryGetValue(materialIndex, out PropertyValues block) ? block.Copy() : new PropertyValues();
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            // A new table each time: a clone made by Instantiate shares the old one.
            var blocks = new Dictionary<int, PropertyValues>(_materialBlocks);
            if (properties == null) blocks.Remove(materialIndex);
            else blocks[materialIndex] = properties.Properties.Copy();
            _materialBlocks = blocks;
        }

        /// <summary>The world-space box around what the renderer draws.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.SharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 center = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            var extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(center, extents * 2f);
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            _positions[index] = position;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
    }

    public sealed class LensFlare : Behaviour { }

    /// <summary>Immediate drawing calls: nothing is drawn here.</summary>
    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
