// Stand-in for Unity's rendering types (sprites, textures, materials, meshes, renderers, canvases): they only keep their values.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public sealed class Texture2D : Texture
    {
        int width, height;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The body is empty, so the texture never receives pixels; Unity copies them from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        // A black RGB image of the texture's size: nothing is rendered here.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            Put(header, 0, width);
            Put(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Put(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(MemoryStream png, string type, byte[] data)
        {
            byte[] b = new byte[data.Length + 12];
            Put(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            Put(b, b.Length - 4, (int)~crc);
            png.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public int renderQueue;
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];
        /// <summary>
        /// Setting the name leaves sortingLayerID unchanged; Unity keeps the two in step.
        /// </summary>
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int sortingOrder;

        public Material material
        {
            get
            {
                // Unity's material getter gives each renderer its own copy of the shared material;
                // here the first entry is returned as it is, and a new one is made only when the
                // array is empty.
                if (materials.Length == 0) materials = new Material[] { new Material() };
                return materials[0];
            }
            set { materials = new Material[] { value }; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class Canvas : Behaviour
    {
        public float planeDistance = 100;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public sealed class Camera : Behaviour
    {
        static List<Camera> all = new List<Camera>();
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        public Camera()
        {
            all.Add(this);
        }

        // The first enabled camera on an active object tagged MainCamera, else the first enabled one.
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                Camera first = null;
                foreach (Camera c in all)
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                // Unity returns null here when no enabled camera is tagged MainCamera, rather than
                // the first enabled one.
                return first;
            }
        }

        float aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f; }
        }

        // An orthographic view looking down +z; viewport z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float h = orthographicSize * 2;
            // The camera's rotation and projection mode are ignored, where Unity applies both.
            return new Vector3((position.x - p.x) / (h * aspect) + 0.5f, (position.y - p.y) / h + 0.5f, position.z - p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float h = orthographicSize * 2;
            return new Vector3(p.x + (position.x - 0.5f) * h * aspect, p.y + (position.y - 0.5f) * h, p.z + position.z);
        }

        /// <summary>
        /// Nothing is drawn into targetTexture here, unlike Unity.
        /// </summary>
        public void Render()
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying;
        public int particleCount;
        bool emissionEnabled = true;
        MinMaxCurve emissionRate;
        ParticleSystemEmissionType emissionType;

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }
        }

        // A view whose setters write through to its particle system, as in Unity.
        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rate
            {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }

            public ParticleSystemEmissionType type
            {
                get { return system.emissionType; }
                set { system.emissionType = value; }
            }
        }

        public EmissionModule emission
        {
            get
            {
                EmissionModule m = new EmissionModule();
                m.system = this;
                return m;
            }
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Play(bool withChildren)
        {
            // withChildren is ignored; Unity also plays child systems when it is true.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Emit(int count)
        {
            // Only a counter grows: particles never expire, so particleCount never falls as it
            // would in Unity.
            particleCount += count;
        }
    }

    public enum ParticleSystemEmissionType
    {
        Time,
        Distance
    }

    // The Java bridge answers as an Android device would for the calls the game makes: objects for
    // the activity and its content resolver, and this machine's id for Settings.Secure "android_id".
    public class AndroidJavaObject
    {
        private string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>(fieldName, new object[0]);
        }

        private T Answer<T>(string member, object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(className + "." + member);
            }
            if (className == "android.provider.Settings$Secure" && member == "getString" && args.Length == 2 && "android_id".Equals(args[1]))
            {
                return (T)(object)SystemInfo.deviceUniqueIdentifier;
            }
            // Any other member gives default(T) (null, zero or false) instead of calling into Java
            // as Unity does.
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
