// Stand-in for Unity's UnityEngine assemblies: objects, components, maths, and a Graphics.Blit that draws
// nothing but leaves in the destination what was drawn.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// The copy is shallow and is not added to GameObject.all, unlike Unity, whose Instantiate
        /// of a GameObject also clones its components and children and places the clone in the
        /// scene.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = (T)original.MemberwiseClone();
            copy.name += "(Clone)";
            return copy;
        }

        /// <summary>
        /// Destruction takes effect at once here, and only a public OnDestroy is called. Unity
        /// delays destruction to the end of the current frame and calls OnDestroy whatever its
        /// access.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is GameObject gameObject)
                foreach (var component in gameObject.components)
                {
                    component.destroyed = true;
                    component.GetType().GetMethod("OnDestroy")?.Invoke(component, null);
                }
        }

        /// <summary>
        /// Does nothing in this stub; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T[] FindObjectsOfType<T>() => GameObject.all.Where(g => g).SelectMany(g => g.components.OfType<T>()).ToArray();

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        public readonly List<Component> components = new();
        public readonly Transform transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }
    public class Transform : Component { public Vector3 position; }
    public class Rigidbody : Component { public Vector3 velocity; }
    public class Camera : Component { public DepthTextureMode depthTextureMode; }
    public enum DepthTextureMode { None, DepthNormals }

    public class Animator : Component
    {
        readonly Dictionary<string, float> parameters = new();
        public float GetFloat(string name) => parameters.TryGetValue(name, out var value) ? value : 0f;
        public void SetFloat(string name, float value) => parameters[name] = value;
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new();
        public void SetFloat(string name, float value) => floats = new(floats) { [name] = value };
        public override string ToString() => name + string.Concat(floats.Select(f => $" {f.Key}={f.Value:0.###}"));
    }

    public class Sprite : Object { }
    public class AnimationClip : Object { }
    public class RenderTexture : Object { public string drawn; }

    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat = null) => dest.drawn = mat ? $"{source.drawn} through {mat}" : source.drawn;
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
        /// <summary>
        /// Always makes a new asset named after the file, whatever the bundle holds; Unity returns
        /// null for a name the bundle does not contain.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object, new() => new T { name = Path.GetFileNameWithoutExtension(name) };
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));
    }

    public static class Time { public static float deltaTime; }
    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public static class Random
    {
        static readonly System.Random random = new();
        public static float value => (float)random.NextDouble();

        public static Vector2 insideUnitCircle
        {
            get
            {
                double radius = Math.Sqrt(random.NextDouble()), angle = random.NextDouble() * 2 * Math.PI;
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            float sqrMag = planeNormal.sqrMagnitude;
            return sqrMag < float.Epsilon ? vector : vector - planeNormal * (Dot(vector, planeNormal) / sqrMag);
        }

        // Unity's critically damped spring, with no top speed, over Time.deltaTime.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float omega = 2f / smoothTime, x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            Vector3 change = current - target, temp = (currentVelocity + change * omega) * Time.deltaTime;
            currentVelocity = (currentVelocity - temp * omega) * exp;
            Vector3 output = target + (change + temp) * exp;
            if (Dot(target - current, output - target) > 0f)
            {
                currentVelocity = zero;
                return target;
            }
            return output;
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        System.Numerics.Quaternion q;
        public static Quaternion identity => new() { q = System.Numerics.Quaternion.Identity };
        public static Quaternion AngleAxis(float angle, Vector3 axis) => new() { q = System.Numerics.Quaternion.CreateFromAxisAngle(new System.Numerics.Vector3(axis.x, axis.y, axis.z), angle * (float)Math.PI / 180f) };

        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            return AngleAxis((float)(Math.Atan2(f.x, f.z) * 180 / Math.PI), Vector3.up) * AngleAxis((float)(-Math.Asin(f.y) * 180 / Math.PI), new Vector3(1f, 0f, 0f));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new() { q = a.q * b.q };

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var p = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(point.x, point.y, point.z), rotation.q);
            return new Vector3(p.X, p.Y, p.Z);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
    public static class SceneManager { public static Events.UnityAction<Scene, Scene> activeSceneChanged; }
}
