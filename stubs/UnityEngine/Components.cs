// Stand-in of the Unity engine: data components (joints, forces, animator, renderers, particles, audio).
// They hold what the game sets and reads; nothing is drawn, animated or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Joints here only store their settings; unlike Unity, they link no bodies and apply no limits
    /// or drives.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public bool enableCollision, enablePreprocessing = true;
        public float massScale = 1, breakForce = float.PositiveInfinity;
    }

    public class CharacterJoint : Joint
    {
        public bool enableProjection;
    }

    public struct JointDrive
    {
        public float positionSpring, positionDamper, maximumForce;
    }

    public class ConfigurableJoint : Joint
    {
        public Quaternion targetRotation = Quaternion.identity;
        public JointDrive slerpDrive;
    }

    /// <summary>
    /// Empty here, unlike Unity's ConstantForce, which holds and applies force and torque values.
    /// </summary>
    public class ConstantForce : Behaviour { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and unknown names read 0; Unity instead takes parameters from the
        /// controller and warns about unknown ones.
        /// </summary>
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(string name) { this.name = name; }
        public Material(Material source) : this(source.name) { foreach (var c in source.colors) colors[c.Key] = c.Value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared;
        bool ownCopy;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownCopy && shared != null)
                {
                    // The copy keeps the source's name, unlike Unity, whose per-renderer instance
                    // has " (Instance)" added, which changes the material names Program prints.
                    shared = new Material(shared);
                    ownCopy = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownCopy = false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        float speed = 5, lifetime = 5, rate = 10;
        int max = 1000;
        bool playing;
        public float time;

        public bool isPlaying => playing;
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxCurve startSpeed { get => system.speed; set => system.speed = value.constant; }
            public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value.constant; }
            public int maxParticles { get => system.max; set => system.max = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rateOverTime { get => system.rate; set => system.rate = value.constant; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float level = 1, startsAt;
        bool playing;

        public float volume { get => level; set => level = Mathf.Clamp01(value); }

        /// <summary>A non-looping clip stops once its length has played.</summary>
        public bool isPlaying => playing && clip != null && (loop || Time.time - startsAt < clip.length);

        public void Play() => Play(0);

        /// <summary>The delay is in samples at 44100 per second.</summary>
        public void Play(ulong delay)
        {
            playing = true;
            startsAt = Time.time + delay / 44100f;
        }

        public void Stop() { playing = false; }
    }
}
