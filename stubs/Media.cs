// Stand-in for the Unity engine, Unity UI and TextMeshPro (not the real thing): animator flags and
// clips, sound, particles, materials and UI values. Nothing is drawn or heard; each holds its values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    /// <summary>
    /// Bool flags by name. The current clip is the one named after the flag last set to true
    /// that has a length in clipLengths, which the scene fills.
    /// </summary>
    public class Animator : Behaviour
    {
        public Dictionary<string, float> clipLengths = new Dictionary<string, float>();

        readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();
        string currentClip;

        public void SetBool(string name, bool value)
        {
            flags[name] = value;
            if (value && clipLengths.ContainsKey(name)) currentClip = name;
        }

        public bool GetBool(string name) => flags.TryGetValue(name, out bool value) && value;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (currentClip == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = currentClip, length = clipLengths[currentClip] } } };
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip played, in order.</summary>
        public List<AudioClip> playedClips = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) => playedClips.Add(clip);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class Material : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
        public Color color = Color.white;
    }

    public class Dropdown : Behaviour
    {
        public int value;
        /// <summary>The option texts, in order, that the scene fills.</summary>
        public List<string> options = new List<string>();
        /// <summary>What the scene wires to a change of value.</summary>
        public System.Action<int> onValueChanged;
    }
}

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0, Bold = 1
    }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
        public float fontSize = 36f;
        public FontStyles fontStyle;
    }
}
