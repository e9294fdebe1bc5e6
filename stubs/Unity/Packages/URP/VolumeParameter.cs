// Stand-in for UnityEngine.Rendering.VolumeParameter and its float kinds (SRP Core): a value with an override flag.
using System;

namespace UnityEngine.Rendering
{
    /// <summary>A volume setting; only overridden settings take effect.</summary>
    [Serializable]
    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;

        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    /// <summary>A volume setting of type T.</summary>
    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    /// <summary>A float kept between min and max.</summary>
    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false)
            : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}
