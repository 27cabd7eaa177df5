// Stand-in for the Unity engine: objects, components, transforms and a plain ray test
// against the colliders in the scene; only what the plugin, the game stand-in and the example call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // As in the engine, every component of a destroyed object gets its OnDestroy message.
        public static void Destroy(Object obj)
        {
            // Unity destroys at the end of the frame and accepts components as well; this stub
            // sends OnDestroy at once, takes only a GameObject, and never makes the object compare
            // equal to null.
            foreach (Component c in ((GameObject)obj).Components) Component.SendMessage(c, "OnDestroy");
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; }
        public int layer { get; set; }

        // As in the engine, a new component's Awake runs as it is added.
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            Component.SendMessage(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in Components)
                if (c is T t) return t;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal static void SendMessage(Component c, string message)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(c, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Transform parent { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
    }

    // A sphere of the given radius around its object's position.
    public class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();
        public float radius = 0.5f;

        private void Awake() { All.Add(this); }
        private void OnDestroy() { All.Remove(this); }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Unity's RaycastHit also carries the point, normal and distance; this stub fills in only
        /// the collider.
        /// </summary>
        public Collider collider { get; internal set; }
    }

    public static class LayerMask
    {
        private static readonly List<string> Layers = new List<string> { "Default" };

        // Layers are numbered in the order their names are first asked for.
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a layer name not defined in the project; this stub adds the
            // name instead.
            if (!Layers.Contains(layerName)) Layers.Add(layerName);
            return Layers.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public static class Physics
    {
        // The nearest collider on a layer in the mask that the ray enters within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float len = (float)Math.Sqrt(Vector3.Dot(direction, direction));
            float nearest = maxDistance;
            foreach (Collider c in Collider.All)
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 to = c.transform.position - origin;
                float along = Vector3.Dot(to, direction) / len;
                float off = Vector3.Dot(to, to) - along * along;
                if (off > c.radius * c.radius) continue;
                float t = along - (float)Math.Sqrt(c.radius * c.radius - off);
                if (t < 0f || t > nearest) continue;
                nearest = t;
                hitInfo.collider = c;
            }
            return hitInfo.collider != null;
        }
    }
}
