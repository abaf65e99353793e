// Stand-in for the Unity engine: renderers, materials, shaders, meshes and lights. They keep the
// values the scripts set and read back; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum SpriteTileMode
    {
        Continuous = 0,
        Adaptive = 1
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }

    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
        ForceNoMotion = 2
    }

    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
        DistributePerSegment = 2,
        RepeatPerSegment = 3
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        /// <summary>A shader by name; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            lock (Shaders)
            {
                // An unknown name makes and keeps a new shader, unlike Unity, where Find returns
                // null for a shader it cannot locate.
                if (!Shaders.TryGetValue(name ?? string.Empty, out var shader))
                {
                    shader = new Shader { name = name };
                    Shaders[name ?? string.Empty] = shader;
                }

                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name ?? string.Empty, out var id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name ?? string.Empty] = id;
                }

                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (PropertyIds)
            {
                foreach (var pair in PropertyIds)
                {
                    if (pair.Value == id)
                    {
                        return pair.Key;
                    }
                }
            }

            return "#" + id;
        }

        /// <summary>
        /// Fixed values: every shader counts as supported with queue 2000, while Unity reports both
        /// from the shader itself.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;
    }

    /// <summary>Keeps the properties set on it, by name.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// Reads -1 until set, while Unity's getter falls back to the shader's queue when the
        /// material does not override it.
        /// </summary>
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        public int passCount => 1;
        public string[] shaderKeywords
        {
            get => new List<string>(_keywords).ToArray();
            set
            {
                _keywords.Clear();
                foreach (var keyword in value ?? new string[0])
                {
                    _keywords.Add(keyword);
                }
            }
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        private void Set(string name, object value)
        {
            lock (_properties)
            {
                _properties[name ?? string.Empty] = value;
            }
        }

        private T Get<T>(string name, T fallback)
        {
            lock (_properties)
            {
                return _properties.TryGetValue(name ?? string.Empty, out var value) && value is T result ? result : fallback;
            }
        }

        /// <summary>True if the property was set on this material (the shader's own list is not known).</summary>
        public bool HasProperty(string name)
        {
            lock (_properties)
            {
                return _properties.ContainsKey(name ?? string.Empty);
            }
        }

        public bool HasProperty(int nameID) => HasProperty(Shader.IDToName(nameID));

        public void SetColor(string name, Color value) => Set(name, value);
        public void SetColor(int nameID, Color value) => Set(Shader.IDToName(nameID), value);
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int nameID) => GetColor(Shader.IDToName(nameID));

        public void SetFloat(string name, float value) => Set(name, value);
        public void SetFloat(int nameID, float value) => Set(Shader.IDToName(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.IDToName(nameID));

        public void SetInt(string name, int value) => Set(name, (float)value);
        public void SetInt(int nameID, int value) => Set(Shader.IDToName(nameID), (float)value);
        public int GetInt(string name) => (int)Get(name, 0f);
        public int GetInt(int nameID) => GetInt(Shader.IDToName(nameID));

        public void SetVector(string name, Vector4 value) => Set(name, value);
        public void SetVector(int nameID, Vector4 value) => Set(Shader.IDToName(nameID), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.IDToName(nameID));

        public void SetTexture(string name, Texture value) => Set(name, value);
        public void SetTexture(int nameID, Texture value) => Set(Shader.IDToName(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IDToName(nameID));

        public void SetTextureOffset(string name, Vector2 value) => Set(name + "_ST_Offset", value);
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => Set(name + "_ST_Scale", value);
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);

        public void SetFloatArray(string name, float[] values) => Set(name, values);
        public void SetColorArray(string name, Color[] values) => Set(name, values);
        public void SetVectorArray(string name, Vector4[] values) => Set(name, values);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        /// <summary>
        /// Always true and binds nothing, where Unity activates the pass for drawing.
        /// </summary>
        public bool SetPass(int pass) => true;

        public void CopyPropertiesFromMaterial(Material source)
        {
            lock (source._properties)
            {
                foreach (var pair in source._properties)
                {
                    Set(pair.Key, pair.Value);
                }
            }

            foreach (var keyword in source._keywords)
            {
                _keywords.Add(keyword);
            }
        }

        public void Lerp(Material start, Material end, float t)
        {
            lock (start._properties)
            {
                foreach (var pair in start._properties)
                {
                    if (pair.Value is float a && end.Get(pair.Key, a) is float b)
                    {
                        Set(pair.Key, a + (b - a) * t);
                    }
                    else if (pair.Value is Color ca)
                    {
                        Set(pair.Key, Color.Lerp(ca, end.Get(pair.Key, ca), t));
                    }
                }
            }
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Material _values = new Material((Shader)null);

        /// <summary>
        /// Always false, even for an empty block, unlike Unity.
        /// </summary>
        public bool isEmpty => false;
        /// <summary>
        /// Copying from an empty material adds nothing and removes nothing, so values already set
        /// stay, unlike Unity, where Clear empties the block.
        /// </summary>
        public void Clear() => _values.CopyPropertiesFromMaterial(new Material((Shader)null));
        public void SetColor(string name, Color value) => _values.SetColor(name, value);
        public Color GetColor(string name) => _values.GetColor(name);
        public void SetFloat(string name, float value) => _values.SetFloat(name, value);
        public float GetFloat(string name) => _values.GetFloat(name);
        public void SetTexture(string name, Texture value) => _values.SetTexture(name, value);
        public Texture GetTexture(string name) => _values.GetTexture(name);
        public void SetVector(string name, Vector4 value) => _values.SetVector(name, value);
        public Vector4 GetVector(string name) => _values.GetVector(name);
    }

    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private bool _materialsInstanced;
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Enabled and active in the hierarchy is enough here, while Unity's isVisible tells
        /// whether any camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public int rendererPriority { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public int realtimeLightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public Vector4 realtimeLightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool allowOcclusionWhenDynamic { get; set; } = true;

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                // The arrays are replaced, never changed in place, so copies of this component never share changes.
                var result = _sharedMaterials.Length == 0 ? new Material[1] : (Material[])_sharedMaterials.Clone();
                result[0] = value;
                _sharedMaterials = result;
                _materialsInstanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                _materialsInstanced = false;
            }
        }

        /// <summary>The renderer's own copy of its material, made on first use, as in the engine.</summary>
        public Material material
        {
            get
            {
                InstanceMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _materialsInstanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                _materialsInstanced = true;
            }
        }

        private void InstanceMaterials()
        {
            if (_materialsInstanced)
            {
                return;
            }

            var result = (Material[])_sharedMaterials.Clone();
            for (var i = 0; i < result.Length; i++)
            {
                if (result[i] != null)
                {
                    result[i] = new Material(result[i]) { name = result[i].name + " (Instance)" };
                }
            }

            _sharedMaterials = result;
            _materialsInstanced = true;
        }

        /// <summary>
        /// A zero-size box at the transform's position, where Unity gives the world box around what
        /// the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Bounds localBounds => new Bounds(Vector3.zero, bounds.size);

        public bool HasPropertyBlock() => _propertyBlock != null;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _propertyBlock = properties;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            // Copies nothing: dest keeps its own values, and stays unchanged when no block is set,
            // unlike Unity, which fills it from the renderer's block.
            if (_propertyBlock == null)
            {
                return;
            }

            dest.Clear();
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Vector2 _size;
        private bool _sizeSet;
        private Sprite _sprite;

        public SpriteRenderer()
        {
            sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        }

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                if (drawMode == SpriteDrawMode.Simple || !_sizeSet)
                {
                    _sizeSet = false;
                }
            }
        }

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;
        public SpriteTileMode tileMode { get; set; } = SpriteTileMode.Continuous;
        public float adaptiveModeThreshold { get; set; } = 0.5f;
        public SpriteMaskInteraction maskInteraction { get; set; } = SpriteMaskInteraction.None;
        public SpriteSortPoint spriteSortPoint { get; set; } = SpriteSortPoint.Center;

        /// <summary>The drawn size in units: the sprite's size unless set (for sliced and tiled sprites).</summary>
        public Vector2 size
        {
            get
            {
                if (_sizeSet && drawMode != SpriteDrawMode.Simple)
                {
                    return _size;
                }

                if (_sprite == null)
                {
                    return _sizeSet ? _size : Vector2.zero;
                }

                var spriteSize = _sprite.bounds.size;
                return new Vector2(spriteSize.x, spriteSize.y);
            }
            set
            {
                _size = value;
                _sizeSet = true;
            }
        }

        /// <summary>The sprite's box (or the drawn size) placed and scaled by the transform (rotation is ignored).</summary>
        public override Bounds bounds
        {
            get
            {
                if (_sprite == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                var local = _sprite.bounds;
                var scale = transform.lossyScale;
                var sizeInUnits = size;
                var center = local.center;
                if (flipX)
                {
                    center.x = -center.x;
                }

                if (flipY)
                {
                    center.y = -center.y;
                }

                var worldCenter = transform.position + new Vector3(center.x * scale.x, center.y * scale.y, 0f);
                var worldSize = new Vector3(Math.Abs(sizeInUnits.x * scale.x), Math.Abs(sizeInUnits.y * scale.y), 0f);
                return new Bounds(worldCenter, worldSize);
            }
        }
    }

    public enum SpriteSortPoint
    {
        Center = 0,
        Pivot = 1
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
                    sharedMesh = _mesh;
                }

                return _mesh;
            }
            set
            {
                _mesh = value;
                sharedMesh = value;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var result = new Vector3[Math.Max(0, value)];
                Array.Copy(_positions, result, Math.Min(_positions.Length, result.Length));
                _positions = result;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }

            // Replaced, not changed in place, so copies of this component never share changes.
            var result = (Vector3[])_positions.Clone();
            result[index] = position;
            _positions = result;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < _positions.Length ? _positions[index] : Vector3.zero;

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                return;
            }

            var result = new Vector3[_positions.Length];
            Array.Copy(positions, result, Math.Min(positions.Length, result.Length));
            _positions = result;
        }

        public int GetPositions(Vector3[] positions)
        {
            var count = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, count);
            return count;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetVertexCount(int count) => positionCount = count;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool autodestruct { get; set; }
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;
        /// <summary>
        /// No trail is recorded: the count is always 0 and Clear has nothing to remove, unlike
        /// Unity.
        /// </summary>
        public int positionCount => 0;

        public void Clear()
        {
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        /// <summary>
        /// colors and colors32 are stored apart here, where in Unity both read and write the same
        /// vertex colours.
        /// </summary>
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int vertexCount => vertices.Length;
        public int subMeshCount { get; set; } = 1;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            colors = new Color[0];
            colors32 = new Color32[0];
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// In both overloads the submesh index is ignored and the one triangle list is replaced,
        /// unlike Unity, which sets only that submesh's triangles.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = (int[])inTriangles.Clone();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        /// <summary>
        /// Every channel writes uv, unlike Unity, where channels above 0 fill the mesh's other UV
        /// sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> inUvs) => uv = inUvs.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public int[] GetTriangles(int submesh) => (int[])triangles.Clone();

        /// <summary>
        /// Every normal is set to (0, 0, -1) without reading the triangles, unlike Unity, which
        /// derives the normals from the triangles.
        /// </summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[vertices.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = new Vector3(0f, 0f, -1f);
            }

            normals = result;
        }

        /// <summary>The box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }

            var min = vertices[0];
            var max = vertices[0];
            foreach (var v in vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }

            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Does nothing, so the mesh stays readable even when markNoLongerReadable is true, unlike
        /// Unity.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name,
                vertices = (Vector3[])vertices.Clone(),
                triangles = (int[])triangles.Clone(),
                uv = (Vector2[])uv.Clone(),
                normals = (Vector3[])normals.Clone(),
                colors = (Color[])colors.Clone(),
                colors32 = (Color32[])colors32.Clone(),
                subMeshCount = subMeshCount,
                bounds = bounds
            };
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>Draws nothing; Blit copies the source's pixels into a render texture.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null)
            {
                dest.CopyFrom(source);
            }
        }

        /// <summary>
        /// The material and pass are ignored, so the pixels are copied unchanged, where Unity runs
        /// them through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);

        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }
    }
}
