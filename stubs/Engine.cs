// A stand-in for the Unity engine: the loop that runs the scripts frame by frame, and the input,
// gizmos and application state that the host sets and reads.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<Collider, Vector3> lastPositions = new Dictionary<Collider, Vector3>();

        // Empties the scene, and seeds Random so that a run repeats.
        public static void Reset(int seed)
        {
            objects.Clear();
            doomed.Clear();
            touching.Clear();
            lastPositions.Clear();
            Input.axes.Clear();
            Input.keysDown.Clear();
            Gizmos.lines.Clear();
            Application.isPlaying = true;
            Random.InitState(seed);
        }

        // One frame: Start for each new behaviour, Update, FixedUpdate, contacts, the audio clock
        // and gizmos; then the keys pressed are released and what was destroyed goes.
        public static void Step()
        {
            List<MonoBehaviour> behaviours = Live<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            Send(behaviours, "Update");
            Send(behaviours, "FixedUpdate");
            Collide();
            foreach (AudioSource source in Live<AudioSource>()) source.Advance(Time.deltaTime);
            Gizmos.lines.Clear();
            Send(behaviours, "OnDrawGizmos");
            Input.keysDown.Clear();
            foreach (Object obj in doomed) obj.destroyed = true;
            doomed.Clear();
        }

        internal static List<T> Live<T>() where T : Component =>
            objects.SelectMany(o => o.components).OfType<T>().Where(c => c.live).ToList();

        static void Send(IEnumerable<MonoBehaviour> behaviours, string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in behaviours)
                if (behaviour.live) behaviour.Send(message, args);
        }

        // Spheres begin or stop touching; both objects' scripts hear of it, with the impulse of
        // unit masses: their relative velocity.
        static void Collide()
        {
            List<Collider> colliders = Live<Collider>();
            Dictionary<Collider, Vector3> velocities = colliders.ToDictionary(c => c, c =>
                lastPositions.TryGetValue(c, out Vector3 last) ? (c.transform.position - last) * (1 / Time.deltaTime) : new Vector3());
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    bool touches = Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
                    if (touches ? !touching.Add((a, b)) : !touching.Remove((a, b))) continue;
                    string message = touches ? "OnCollisionEnter" : "OnCollisionExit";
                    Vector3 impulse = velocities[a] - velocities[b];
                    Send(a.gameObject.components.OfType<MonoBehaviour>(), message, new Collision(b.gameObject, impulse));
                    Send(b.gameObject.components.OfType<MonoBehaviour>(), message, new Collision(a.gameObject, impulse * -1));
                }
            foreach (Collider c in colliders) lastPositions[c] = c.transform.position;
        }
    }

    public enum KeyCode { F, Escape }

    public static class Input
    {
        // Set by the host: each axis's value, and the keys pressed in this frame.
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; } = true;
        public static void Quit() => isPlaying = false;
    }

    public static class Gizmos
    {
        public static Color color;
        // The lines drawn in the last frame, since nothing renders them here.
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3, Vector3, Color)>();
        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));
    }
}
