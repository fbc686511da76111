// Stand-in for the Unity engine: assets and playback (Sprite, AudioClip, AudioSource, Animator,
// Animation, Camera). Nothing is drawn or heard; each keeps the state that scripts and tests read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An image asset, here only its name.
    /// </summary>
    public sealed class Sprite : Object { }

    /// <summary>
    /// A sound asset: its name and its length in seconds.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        private AudioClip() { }

        /// <summary>
        /// A silent clip of lengthSamples samples at frequency samples a second.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool loop;
        /// <summary>
        /// Every clip given to PlayOneShot while the source was active and enabled, in order.
        /// </summary>
        public List<AudioClip> oneShots = new List<AudioClip>();
        private bool played;
        private float playStart;

        /// <summary>
        /// True for the clip's length after Play, or for good with loop.
        /// </summary>
        public bool isPlaying => played && clip != null && (loop || Time.time < playStart + clip.length);

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            played = true;
            playStart = Time.time;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (isActiveAndEnabled) oneShots.Add(clip);
        }
    }

    /// <summary>
    /// Keeps its parameters. The controller's state graph is an asset that is not rebuilt: the
    /// current state has the name of each bool parameter that is set.
    /// </summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private readonly HashSet<string> triggers = new HashSet<string>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) ? v : triggers.Contains(name);
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetInteger(string name, int value) => ints[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(bools.Where(p => p.Value).Select(p => p.Key).ToArray());
    }

    public struct AnimatorStateInfo
    {
        private readonly string[] names;

        internal AnimatorStateInfo(string[] names) { this.names = names; }

        public bool IsName(string name) => names.Contains(name);
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// The clip last played: its name, or "" for the default clip.
        /// </summary>
        public string lastPlayed;

        public void Play() => lastPlayed = "";

        public void Play(string animation) => lastPlayed = animation;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// The first enabled camera on an active object.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>(false).FirstOrDefault(c => c.enabled);
    }
}
