// Stand-in for UnityEngine.Material, MaterialPropertyBlock, Shader (engine stand-in): shader by name, properties kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader here, made and cached on first use; Unity's Shader.Find returns
        /// null for a name it does not know.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        internal Renderer owner;
        Dictionary<string, object> values = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        // A property exists once something has set it (scenes give each material the properties its shader has).
        public bool HasProperty(string name) { return values.ContainsKey(name); }

        T Get<T>(string name, T fallback) { return values.TryGetValue(name, out var v) && v is T t ? t : fallback; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, new Vector4(0, 0, 0, 0)); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        // Offset and scale live in the "<name>_ST" vector (scale.x, scale.y, offset.x, offset.y), as in Unity.
        public void SetTextureOffset(string name, Vector2 value) { var st = Get(name + "_ST", new Vector4(1, 1, 0, 0)); values[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { var st = Get(name + "_ST", new Vector4(1, 1, 0, 0)); return new Vector2(st.z, st.w); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
    }
}
