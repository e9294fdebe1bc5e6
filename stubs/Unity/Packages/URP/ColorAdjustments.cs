// Stand-in for UnityEngine.Rendering.Universal.ColorAdjustments (URP post-processing): holds the exposure setting.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Colour grading; only postExposure (in EV) is kept.</summary>
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
