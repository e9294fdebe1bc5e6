// Stand-in for UnityEngine.Rendering.Universal.Vignette (URP post-processing): holds the vignette strength.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Darkened screen edges; only intensity (0..1) is kept.</summary>
    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
