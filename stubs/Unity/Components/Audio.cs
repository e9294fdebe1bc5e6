// Stand-in for UnityEngine's audio types (AudioSource, AudioClip, AudioListener): plain state,
// no sound. A playing source counts as playing until its clip's length has passed in real time.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;

        private AudioClip() { }

        /// <summary>Seconds; a placeholder clip lasts one second.</summary>
        public float length => m_Length;
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public class AudioListener : AudioBehaviour
    {
    }

    public class AudioSource : AudioBehaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        private bool m_Playing;
        private float m_Time;
        private float m_StartedAt;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get => m_Playing ? Time.realtimeSinceStartup - m_StartedAt : m_Time;
            set
            {
                m_Time = value;
                m_StartedAt = Time.realtimeSinceStartup - value;
            }
        }

        /// <summary>True after Play until Stop, or until the clip has played to its end when it does not loop.</summary>
        public bool isPlaying
        {
            get
            {
                if (m_Playing && !m_Loop && m_Clip != null && m_Clip.length > 0f && time >= m_Clip.length)
                {
                    m_Playing = false;
                    m_Time = 0f;
                }
                return m_Playing;
            }
        }

        public void Play()
        {
            if (m_Clip == null)
                return;
            m_StartedAt = Time.realtimeSinceStartup - m_Time;
            m_Playing = true;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            m_Time = time;
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        /// <summary>A one-shot plays over the source without changing its clip or state.</summary>
        public void PlayOneShot(AudioClip clip) { }
    }
}
