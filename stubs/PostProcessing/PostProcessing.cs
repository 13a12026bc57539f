// Stand-in for Unity's Post Processing Stack v2: a volume's profile holds effect settings; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class ColorGrading : PostProcessEffectSettings { }
    public sealed class DepthOfField : PostProcessEffectSettings { }
    public sealed class Bloom : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        PostProcessProfile m_Profile;

        /// <summary>This volume's own copy of the shared profile (made on first use, empty if there is none).</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_Profile == null)
                {
                    m_Profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (var s in sharedProfile.settings) m_Profile.settings.Add(Instantiate(s));
                }
                return m_Profile;
            }
            set => m_Profile = value;
        }
    }
}
