/*
 * Sets the virtual camera's orthographic size at start: the desktop size, or that size scaled down
 * on Android and iOS builds.
 */
using Cinemachine;
using UnityEngine;

public class AdjustOrthoSize : MonoBehaviour
{
    [SerializeField] private float desktopOrthoSize = 5f;
    [SerializeField] private float mobileSizeFactor = 0.7f;
    private CinemachineVirtualCamera cinemachineCamera;

    void Awake()
    {
        cinemachineCamera = GetComponent<CinemachineVirtualCamera>();
        if (cinemachineCamera == null)
        {
            Debug.LogError("CinemachineVirtualCamera component not found on this GameObject.");
            return;
        }
    }

    void Start()
    {
        // With the defaults, a phone gets 5 × 0.7 = 3.5, a closer view. In the Editor the platform
        // is an editor value, so the desktop size is used.
        float finalOrthoSize = Application.platform == RuntimePlatform.Android  || Application.platform == RuntimePlatform.IPhonePlayer ? desktopOrthoSize * mobileSizeFactor : desktopOrthoSize;
        cinemachineCamera.m_Lens.OrthographicSize = finalOrthoSize;
    }
}
