// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): objects, components and
// their lifecycle, copies, placeholder assets, math, flat-ground physics and log output. Only what
// the plugin calls, doing the plain thing on in-memory state. No rendering, no scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.destroyed;
        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y) => (bool)x == (bool)y && (!x || ReferenceEquals(x, y));
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)CopyOf(original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            GameObject gameObject = copy as GameObject ?? (copy as Component)?.gameObject;
            if(gameObject) {
                gameObject.transform.position = position;
                gameObject.transform.rotation = rotation;
            }
            return copy;
        }

        static Object CopyOf(Object original)
        {
            if(original is GameObject gameObject) {
                return gameObject.Copy();
            }
            if(original is Component component) {
                return component.gameObject.Copy().GetComponent(component.GetType());
            }
            Object copy = (Object)original.MemberwiseClone();
            copy.destroyed = false;
            GameObject.CopyData(copy, new Dictionary<Object, Object>());
            return copy;
        }

        /// <summary>
        /// Destruction here happens at once: OnDisable and OnDestroy run and the object compares
        /// equal to null straight away. Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if(!obj) {
                return;
            }
            if(obj is GameObject gameObject) {
                foreach(Transform child in gameObject.transform.children.ToArray()) {
                    Destroy(child.gameObject);
                }
                foreach(Component component in gameObject.components.ToArray()) {
                    Destroy(component);
                }
                GameObject.live.Remove(gameObject);
            } else if(obj is Component component && !(component is Transform)) {
                if(!component.gameObject.isPrefab) {
                    PlayerLoop.Call(component, "OnDisable");
                    PlayerLoop.Call(component, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.live.SelectMany(g => g.components.OfType<T>()).Where(c => (bool)c).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Transform transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            live.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        /// <summary>A placeholder asset: its components are not woken until a copy is made.</summary>
        internal static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.MarkPrefab();
            return prefab;
        }

        internal void MarkPrefab()
        {
            isPrefab = true;
            live.Remove(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if(!isPrefab) {
                PlayerLoop.Wake(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>Copies this object, its children and components, and points every reference
        /// to an object or component inside the original at its copy.</summary>
        internal GameObject Copy(bool wake = true)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(this, null, map);
            Component[] copied = map.Values.OfType<Component>().Where(c => !(c is Transform)).ToArray();
            foreach(Component component in copied) {
                CopyData(component, map);
            }
            if(wake) {
                foreach(Component component in copied) {
                    PlayerLoop.Wake(component);
                }
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.parent = parent;
            foreach(Component component in original.components.Skip(1)) {
                Component clone = (Component)component.MemberwiseCloneInternal();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach(Transform child in original.transform.children) {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        /// <summary>References inside the copy point at the copies; lists and arrays are copied
        /// by value, as the engine copies serialized data.</summary>
        internal static void CopyData(Object copy, Dictionary<Object, Object> map)
        {
            // Every instance field is remapped and kept, private fields and dictionaries included.
            // A copy in Unity carries only serialized fields, so the others start at their
            // defaults there.
            foreach(FieldInfo field in Fields(copy.GetType())) {
                field.SetValue(copy, Remap(field.GetValue(copy), map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if(value is Object target) {
                return map.TryGetValue(target, out Object mapped) ? mapped : target;
            }
            if(value is Array array) {
                Array copy = (Array)array.Clone();
                for(int i = 0; i < copy.Length; i++) {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if(value is System.Collections.ICollection && value.GetType().IsGenericType) {
                return Activator.CreateInstance(value.GetType(), value);
            }
            return value;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for(; type != null && type != typeof(Object); type = type.BaseType) {
                foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    yield return field;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        internal object MemberwiseCloneInternal() => MemberwiseClone();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it calls neither OnEnable nor OnDisable. In Unity,
        /// toggling it calls them.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Stand-in for the engine's frame loop: Awake and OnEnable on creation, Start once
    /// before the object's first frame.</summary>
    public static class PlayerLoop
    {
        static readonly List<Component> toStart = new List<Component>();

        internal static void Wake(Component component)
        {
            Call(component, "Awake");
            Call(component, "OnEnable");
            toStart.Add(component);
        }

        /// <summary>Runs Start on every component created since the last frame.</summary>
        public static void Frame()
        {
            // Start runs here even when the component's enabled is false. Unity calls Start only
            // once a component is enabled.
            while(toStart.Count > 0) {
                Component component = toStart[0];
                toStart.RemoveAt(0);
                if(component) {
                    Call(component, "Start");
                }
            }
        }

        internal static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try {
                info?.Invoke(component, null);
            } catch(TargetInvocationException e) {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));

        /// <summary>
        /// Only a direct child with exactly this name is found. Unity's Find also follows
        /// slash-separated paths down to grandchildren.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public new T GetComponentInChildren<T>()
        {
            T found = gameObject.GetComponent<T>();
            for(int i = 0; found == null && i < children.Count; i++) {
                found = children[i].GetComponentInChildren<T>();
            }
            return found;
        }

        public new T GetComponentInParent<T>()
        {
            for(Transform t = this; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if(found != null) {
                    return found;
                }
            }
            return default(T);
        }
    }

    public class Mesh : Object { }
    public class Material : Object
    {
        public readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public void SetVector(string propertyName, Vector4 vector) => vectors[propertyName] = vector;
    }
    public class MeshFilter : Component
    {
        public Mesh mesh;
    }
    public class MeshRenderer : Component
    {
        public Material material;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Hands out one blank placeholder per path, the same one each time.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // An unknown path still yields a new placeholder. Unity's Resources.Load returns null
            // when no asset exists at the path.
            if(!assets.TryGetValue(path, out Object asset)) {
                asset = RoR2.Assets.Placeholder(path, typeof(T));
                assets[path] = asset;
            }
            return (T)asset;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogError(object message) => System.Console.WriteLine("[Error] " + message);
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Random
    {
        /// <summary>
        /// The generator is seeded with zero, so every run gets the same sequence. Normalizing a
        /// random point of a cube also does not spread directions evenly, as Unity's onUnitSphere
        /// does.
        /// </summary>
        static readonly System.Random random = new System.Random(0);
        public static Vector3 onUnitSphere
        {
            get {
                Vector3 v = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
                return v.magnitude > 0.01f ? v / v.magnitude : Vector3.up;
            }
        }
    }

    public static class Mathf
    {
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        /// <summary>
        /// The angles are copied straight into x, y and z with w set to 1, so the result is no real
        /// rotation. Unity converts the degrees into a unit quaternion.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion(euler.x, euler.y, euler.z, 1);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        /// <summary>The world is flat ground at y = 0: a ray hits it only going down from above.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            // The layerMask and queryTriggerInteraction arguments are ignored here, while Unity
            // filters hits by them.
            if(ray.direction.y >= 0f || ray.origin.y < 0f) {
                return false;
            }
            float distance = ray.origin.y / -ray.direction.y * ray.direction.magnitude;
            if(distance > maxDistance) {
                return false;
            }
            hitInfo.point = ray.origin + ray.direction * (ray.origin.y / -ray.direction.y);
            hitInfo.point.y = 0f;
            hitInfo.normal = Vector3.up;
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : Component { }

    public static class NetworkServer
    {
        /// <summary>
        /// This is always true here, so callers always act as the server. In Unity it is true only
        /// while a server is running.
        /// </summary>
        public static bool active = true;

        /// <summary>Spawning marks the object as part of the current stage and prints it.</summary>
        public static void Spawn(GameObject obj)
        {
            // The object is only recorded and logged here. Unity's Spawn also creates it on
            // connected clients.
            RoR2.Run.Track(obj);
            Debug.Log("[Spawn] " + obj.name + " at " + obj.transform.position);
        }
    }
}
