// Stand-in for Cinemachine 2.x CinemachineVirtualCamera, LensSettings and CinemachineBrain: the virtual
// camera holds the lens, and the brain on a Camera gives it the live virtual camera's orthographic size.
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

    /// <summary>Sits on the Camera; each frame the camera takes the lens of the active virtual camera.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        private void LateUpdate()
        {
            CinemachineVirtualCamera live = FindObjectOfType<CinemachineVirtualCamera>();
            if (live != null && live.enabled)
                GetComponent<Camera>().orthographicSize = live.m_Lens.OrthographicSize;
        }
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
