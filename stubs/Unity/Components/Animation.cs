// Stand-in for UnityEngine's Animator and animation assets: the animator records the state last
// played, and its normalized time grows by one per second of game time since then.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        [SerializeField] private float m_Length = 1f;

        /// <summary>Seconds; a placeholder clip lasts one second.</summary>
        public float length => m_Length;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        /// <summary>Public for the host, which sets the clips with Engine.SetField(controller, "m_AnimationClips", clips).</summary>
        public RuntimeAnimatorController() { }

        public AnimationClip[] animationClips => m_AnimationClips;
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_Name;
        private readonly float m_NormalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_Name = name;
            m_NormalizedTime = normalizedTime;
        }

        /// <summary>Whole passes through the clip in the integer part, progress in the fraction.</summary>
        public float normalizedTime => m_NormalizedTime;

        public bool IsName(string name) => m_Name == name;
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_RuntimeAnimatorController;
        [SerializeField] private string m_State;
        private float m_StartTime;
        private readonly HashSet<int> m_PlayedStates = new HashSet<int>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_RuntimeAnimatorController;
            set => m_RuntimeAnimatorController = value;
        }

        /// <summary>Controllers carry no parameters here.</summary>
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];

        /// <summary>A stable hash of a state or parameter name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>Without a time, the state already playing goes on; another one starts from its beginning.</summary>
        public void Play(string stateName)
        {
            if (m_State != stateName)
                Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            m_StartTime = Time.time - normalizedTime;
            m_PlayedStates.Add(StringToHash(stateName));
        }

        /// <summary>Switches at once; there is no blending.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State, Time.time - m_StartTime);
        }

        /// <summary>True for a state that has been played, or that a clip of the controller is named after.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            if (m_PlayedStates.Contains(stateID))
                return true;
            if (m_RuntimeAnimatorController != null)
            {
                foreach (AnimationClip clip in m_RuntimeAnimatorController.animationClips)
                {
                    if (clip != null && StringToHash(clip.name) == stateID)
                        return true;
                }
            }
            return false;
        }
    }
}
