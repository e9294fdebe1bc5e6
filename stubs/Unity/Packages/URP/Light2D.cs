// Stand-in for UnityEngine.Rendering.Universal.Light2D (URP 2D lights): a plain holder of the light's settings; nothing is lit.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Base of the 2D light components.</summary>
    public abstract class Light2DBase : MonoBehaviour
    {
    }

    /// <summary>A 2D light's settings (Behaviour.enabled switches it).</summary>
    public sealed class Light2D : Light2DBase
    {
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_FalloffIntensity = 0.5f;
        [SerializeField] private float m_PointLightOuterRadius = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }

        public float falloffIntensity { get => m_FalloffIntensity; set => m_FalloffIntensity = value; }

        public float pointLightOuterRadius { get => m_PointLightOuterRadius; set => m_PointLightOuterRadius = value; }

        public Color color { get => m_Color; set => m_Color = value; }
    }
}
