// Stand-in for the Unity engine's rendering and audio components: they hold their values; nothing is
// drawn or played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader, even for a name that does not exist, unlike Unity,
        /// which returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        [SerializeField] List<string> _keys = new List<string>();
        [SerializeField] List<Color> _values = new List<Color>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

        public void SetFloat(string prop, float v) => SetColor(prop, new Color(v, 0, 0, 0));
        public float GetFloat(string prop) => GetColor(prop).r;
        public void SetColor(string prop, Color c)
        {
            int i = _keys.IndexOf(prop);
            if (i < 0) { _keys.Add(prop); _values.Add(c); } else _values[i] = c;
        }
        public Color GetColor(string prop) { int i = _keys.IndexOf(prop); return i < 0 ? default : _values[i]; }
        public void CopyPropertiesFromMaterial(Material m)
        {
            shader = m.shader;
            color = m.color;
            _keys = new List<string>(m._keys);
            _values = new List<Color>(m._values);
        }
    }

    public class Mesh : Object { }
    public class Texture : Object { }
    public class Flare : Object { }
    public class AudioClip : Object { public float length = 1f; }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool receiveShadows = true;
        public Material[] sharedMaterials = new Material[0];
        public Material[] materials
        {
            // Each read copies every material again and stores the copies, so materials from an
            // earlier read are no longer used by the renderer; Unity makes its instances only
            // once.
            get { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); return sharedMaterials; }
            set => sharedMaterials = value;
        }
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        /// <summary>
        /// The box is centred on the transform position and sized by its lossy scale, not taken
        /// from the mesh's world bounds as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public enum LightShadows { None, Hard, Soft }
    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightShadows shadows;
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
        public Flare flare;
    }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public float fieldOfView = 60f;
        /// <summary>Stand-in: how often Render was called.</summary>
        public int renderCount;

        public static Camera main => Runtime.SceneObjects().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public void Render() => renderCount++;
    }

    public class ParticleSystem : Component
    {
        public float emissionRate;
        public float startSpeed;
        public Color startColor = Color.white;
        public bool isPlaying { get; private set; } = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>Stand-in: the last clip started with PlayOneShot.</summary>
        public AudioClip lastOneShot;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) => lastOneShot = c;
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}
