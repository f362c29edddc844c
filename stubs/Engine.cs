// Stand-in for the engine's own part, which the scripts rely on: the objects that live in the scene,
// the clock, and the frame step that feeds Input, calls each behaviour's Start once and Update every
// frame, and removes what Destroy's delay has run out for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> scene = new List<GameObject>();
        public static float time;
        private static readonly Dictionary<Object, float> doomed = new Dictionary<Object, float>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        // One frame: deltaTime passes, the keys held are the ones given, and click is where the left
        // button went down this frame, if it did.
        public static void Frame(IEnumerable<KeyCode> held, Vector3? click, float deltaTime)
        {
            time += deltaTime;
            Input.NextFrame(held, click);
            foreach (MonoBehaviour behaviour in scene.ToList().SelectMany(gameObject => gameObject.components))
            {
                if (started.Add(behaviour))
                    Call(behaviour, "Start");
                Call(behaviour, "Update");
            }
            foreach (Object obj in doomed.Where(pair => pair.Value <= time).Select(pair => pair.Key).ToList())
            {
                doomed.Remove(obj);
                scene.Remove(obj as GameObject);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            doomed[obj] = time + delay;
        }

        // Start and Update are found by name, whether the script declares them public or private.
        private static void Call(MonoBehaviour behaviour, string name)
        {
            behaviour.GetType()
                .GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, null);
        }
    }
}
