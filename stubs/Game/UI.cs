// Stand-in for Unity's UI module (UnityEngine.UI) and audio mixer (UnityEngine.Audio).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        /// <summary>
        /// In this stub fillAmount starts at 0 and is not clamped; Unity's Image starts at 1 and
        /// clamps to 0..1.
        /// </summary>
        public float fillAmount { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
    }
}

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
