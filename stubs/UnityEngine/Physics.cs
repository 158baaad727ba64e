// Stand-in for the Unity engine: renderers, 2D physics, animation, particles and sound, all inert (no event fires by itself).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Bounds here are a zero-size box at the transform position, while Unity's Renderer bounds
        /// cover the drawn geometry.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
    // A sprite is taken as one world unit square (100 pixels at 100 pixels per unit).
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, sprite ? new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), 0) : Vector3.zero);
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        protected abstract Vector2 Size { get; }
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(System.Math.Abs(Size.x * s.x), System.Math.Abs(Size.y * s.y), 0));
            }
        }
    }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        protected override Vector2 Size { get { return size; } }
    }
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        protected override Vector2 Size { get { return new Vector2(radius * 2, radius * 2); } }
    }

    public enum ForceMode2D { Force, Impulse }
    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Both force calls ignore their arguments, unlike Unity, where they change the body's
        /// motion.
        /// </summary>
        public void AddForce(Vector2 force) { }
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode) { }
    }

    // Made by tests that send OnCollision* themselves.
    public class Collision2D { public GameObject gameObject { get; set; } }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider ? collider.transform : null; } }
    }
    public static class Physics2D
    {
        /// <summary>
        /// Always returns no hits, unlike Unity, which returns every collider the ray crosses
        /// within the distance.
        /// </summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance) { return new RaycastHit2D[0]; }
    }

    // Keeps parameters; a trigger reads back through GetBool until ResetTrigger.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float speed { get; set; } = 1;
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public void Play(bool withChildren) { }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }
    public sealed class AudioListener : Behaviour { }
}
