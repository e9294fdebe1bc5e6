// Stand-in for the legacy UnityEngine.Input class (mouse button polling only), read from the
// Input System mouse that StandIn.Act presses.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>True during the frame after StandIn.Act.PressMouse pressed that button (0 left, 1 right).</summary>
        public static bool GetMouseButtonDown(int button)
        {
            if (button == 0)
                return Mouse.current.leftButton.wasPressedThisFrame;
            if (button == 1)
                return Mouse.current.rightButton.wasPressedThisFrame;
            return false;
        }
    }
}
