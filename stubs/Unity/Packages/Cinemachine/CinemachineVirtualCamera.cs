// Stand-in for Cinemachine 2.x CinemachineVirtualCamera and LensSettings: a plain holder of the lens; it drives no Camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>Base of the virtual cameras.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
    }

    /// <summary>A virtual camera; only its lens is kept.</summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
    }

    /// <summary>Lens of a virtual camera.</summary>
    [Serializable]
    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings { OrthographicSize = 10f };

        /// <summary>Half the view's height in world units.</summary>
        public float OrthographicSize;
    }
}
