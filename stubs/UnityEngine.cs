// Stand-in for the engine's script API (UnityEngine, UnityEngine.UI, UnityEngine.Events): not the engine,
// only the members that the scripts call. Physics knows one collider, the ground plane y = 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, since 1 / 0 is infinity; Unity returns the zero
        /// vector instead.
        /// </summary>
        public Vector3 normalized => this * (1 / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        // Hits the ground plane y = 0 where the ray reaches it within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float distance = -ray.origin.y / ray.direction.y;
            if (!(distance >= 0 && distance <= maxDistance))
                return false;
            hitInfo.point = ray.origin + ray.direction * distance;
            return true;
        }
    }

    public class Camera
    {
        /// <summary>
        /// A plain settable field here; in Unity it is a read-only property that finds the enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main;
        public Vector3 position;
        public float pixelWidth = 640, pixelHeight = 480;

        // Looks along +z from its position; the screen's centre is straight ahead and y grows upwards.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(position, new Vector3(pos.x - pixelWidth / 2, pos.y - pixelHeight / 2, pixelHeight));
        }
    }

    public class Object
    {
        public string name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)original.MemberwiseClone();
            copy.Place(position);
            return copy;
        }

        public static void Destroy(Object obj, float t)
        {
            // When the delay runs out only a GameObject leaves the scene; destroying a component
            // removes nothing here, while Unity removes it from its GameObject.
            Engine.Destroy(obj, t);
        }

        protected virtual void Place(Vector3 position)
        {
        }
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject : Object
    {
        public Transform transform = new Transform();
        public List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        // A copy made by Instantiate: its own place and behaviours, and it lives in the scene.
        protected override void Place(Vector3 position)
        {
            transform = new Transform { position = position };
            components = components.ConvertAll(component => Instantiate(component, position, Quaternion.identity));
            Engine.scene.Add(this);
        }
    }

    public class MonoBehaviour : Object
    {
        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        None = 0,
        LineFeed = 10,
        Return = 13,
        Escape = 27,
        Space = 32,
        KeypadEnter = 256,
        UpArrow = 257,
        DownArrow = 258,
        RightArrow = 259,
        LeftArrow = 260,
        Home = 261,
        LeftControl = 262,
        Menu = 263,
        JoystickButton0 = 264,
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        private static bool clicked;

        /// <summary>
        /// Changes only on frames with a click and keeps the last click's point; Unity tracks the
        /// pointer every frame.
        /// </summary>
        public static Vector3 mousePosition { get; private set; }

        internal static void NextFrame(IEnumerable<KeyCode> keys, Vector3? click)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
            clicked = click.HasValue;
            if (clicked)
                mousePosition = click.Value;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => previous.Contains(key) && !held.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && clicked;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text;
    }
}

namespace UnityEngine.Events
{
    // The scripts only name this namespace; the type is here so that it exists.
    internal class UnityEvent
    {
    }
}
