// A stand-in for the Unity engine: its objects, components and physics queries.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal virtual bool gone => destroyed;
        public virtual string name { get; set; }

        // As in Unity, the object goes at the end of the frame.
        public static void Destroy(Object obj) => Engine.doomed.Add(obj);

        // As in Unity, a destroyed object, or a part of one, equals null.
        public static bool operator ==(Object a, Object b) =>
            b is null ? a is null || a.gone : a is null ? b.gone : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        /// <summary>
        /// This stub only sets the flag. Unity also sends OnDisable or OnEnable to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// No Awake or OnEnable is sent here, unlike Unity, which calls Awake as the component is
        /// added. Start comes only with the next Engine.Step.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        internal override bool gone => destroyed || transform.parent is not null && transform.parent.gameObject.gone;
        // Active and not destroyed, and so is every parent.
        internal bool live => !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.live);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component =>
            GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        internal override bool gone => destroyed || gameObject.gone;
        internal bool live => !destroyed && gameObject.live;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Unity calls its messages by name, private methods too.
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain field in the stub: assigning it keeps localPosition as it is. Unity's
        /// parent setter keeps the world position and recomputes the local one.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent is null) { localPosition = value; return; }
                Vector3 scaled = Quaternion.Inverse(parent.rotation) * (value - parent.position), scale = parent.lossyScale;
                localPosition = new Vector3(scaled.x / scale.x, scaled.y / scale.y, scaled.z / scale.z);
            }
        }

        public Quaternion rotation => parent is null ? localRotation : parent.rotation * localRotation;
        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation => transform.rotation;
    }

    // A sphere round its object's position, radius in world units.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public Vector3 impulse { get; }
        internal Collision(GameObject gameObject, Vector3 impulse) { this.gameObject = gameObject; this.impulse = impulse; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Engine.Live<Collider>().Where(c => OnMask(c, layerMask) && Vector3.Distance(c.transform.position, position) <= radius + c.radius).ToArray();

        // The nearest sphere on the mask that the ray enters within maxDistance; as in Unity, a
        // collider that holds the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 unit = direction * (1 / direction.magnitude);
            foreach (Collider c in Engine.Live<Collider>())
            {
                Vector3 toCentre = c.transform.position - origin;
                float along = Vector3.Dot(toCentre, unit), squared = Vector3.Dot(toCentre, toCentre), r2 = c.radius * c.radius;
                // NaN, and so no hit, when the ray passes the sphere by.
                float enter = along - Mathf.Sqrt(r2 - squared + along * along);
                if (OnMask(c, layerMask) && squared > r2 && enter >= 0 && enter <= maxDistance && (hitInfo.collider is null || enter < hitInfo.distance))
                    hitInfo = new RaycastHit { distance = enter, collider = c };
            }
            return hitInfo.collider is not null;
        }

        static bool OnMask(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;
    }

    public class AudioSource : Component
    {
        // No device plays sound here: a clip of clipLength seconds plays on the engine's clock.
        public float clipLength;
        public bool loop;
        float time;
        public bool isPlaying { get; private set; }

        public void Play() { time = 0; isPlaying = true; }
        public void Stop() => isPlaying = false;

        internal void Advance(float seconds)
        {
            if (!isPlaying || (time += seconds) < clipLength) return;
            if (loop) time -= clipLength;
            else isPlaying = false;
        }
    }

    public class Light : Component
    {
        public float intensity = 1;
    }

    public class Camera : Component { }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }
}
