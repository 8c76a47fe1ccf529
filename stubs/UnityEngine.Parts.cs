// Stand-in for the Unity engine's plain parts (Time, Input, Debug, Application, Sprite,
// SpriteRenderer, Animator, AudioClip, AudioSource, ParticleSystem, Rigidbody2D, the 2D
// colliders): each keeps the state the scripts read and lives on the frame loop's clock.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool pressedThisFrame;
        internal static bool releasedThisFrame;

        /// <summary>
        /// Only button 0 can report a press or release in this stub, so any other button index
        /// always gives false, unlike Unity, where buttons 1 and 2 report the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && pressedThisFrame;
        public static bool GetMouseButtonUp(int button) => button == 0 && releasedThisFrame;
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Raise(string message, LogType type)
        {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message, "", type);
        }

        internal static void ClearListeners()
        {
            logMessageReceived = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Raise(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Raise(message?.ToString(), LogType.Warning);
    }

    public sealed class Sprite : Object
    {
        internal Sprite(string name)
        {
            this.name = name;
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }

        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) => state == name;
    }

    // Play(state) records the state; there are no clips to run.
    public sealed class Animator : Behaviour
    {
        [SerializeField]
        private string state;

        public void Play(string stateName)
        {
            state = stateName;
        }

        /// <summary>
        /// layerIndex is ignored and one recorded state answers for every layer, unlike Unity,
        /// which keeps a separate current state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }

    // Plays until its clip's length has passed, unless it loops.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        private float startedAt = -1f;

        public bool isPlaying => startedAt >= 0f && clip != null && (loop || Time.time - startedAt < clip.length);

        public void Play()
        {
            startedAt = Time.time;
        }

        public void Stop()
        {
            startedAt = -1f;
        }
    }

    // Plays for its duration from when its object becomes active, or until stopped if it loops.
    public sealed class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;
        private float startedAt = -1f;

        public bool isPlaying => IsAlive();

        /// <summary>
        /// withChildren is ignored in this stub, unlike Unity, which also plays child particle
        /// systems when it is true.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            startedAt = Time.time;
        }

        public void Stop(bool withChildren = true)
        {
            startedAt = -1f;
        }

        public bool IsAlive(bool withChildren = true) => startedAt >= 0f && (loop || Time.time - startedAt < duration);
    }

    // Its velocity moves its object each fixed step; there is no gravity and no solid response.
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector3 center => transform.position + (Vector3)Vector2.Scale(offset, transform.lossyScale);

        internal abstract Vector2 HalfExtents { get; }

        /// <summary>
        /// The test compares axis-aligned boxes and ignores rotation, unlike Unity, whose collider
        /// shapes rotate with their transform.
        /// </summary>
        internal bool Overlaps(Collider2D other)
        {
            Vector3 d = other.center - center;
            Vector2 e = HalfExtents + other.HalfExtents;
            return Math.Abs(d.x) < e.x && Math.Abs(d.y) < e.y;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 HalfExtents =>
            new Vector2(Math.Abs(size.x * transform.lossyScale.x) / 2f, Math.Abs(size.y * transform.lossyScale.y) / 2f);
    }

    public sealed class Collision2D
    {
        internal Collision2D(Collider2D collider)
        {
            this.collider = collider;
        }

        public Collider2D collider { get; }

        public GameObject gameObject => collider.gameObject;

        public Transform transform => collider.transform;
    }
}
