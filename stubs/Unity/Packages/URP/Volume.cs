// Stand-in for UnityEngine.Rendering.Volume (SRP Core): holds a post-processing profile and its weight; nothing is rendered.
namespace UnityEngine.Rendering
{
    /// <summary>A post-processing volume.</summary>
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;

        [SerializeField] private VolumeProfile m_Profile;

        /// <summary>The volume's profile; an empty one is made on first use if none is set.</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_Profile == null) m_Profile = ScriptableObject.CreateInstance<VolumeProfile>();
                return m_Profile;
            }
            set => m_Profile = value;
        }
    }
}
