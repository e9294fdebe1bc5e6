// Stand-in for the Input System package (UnityEngine.InputSystem): devices whose state StandIn.Act
// sets, and actions built in code that fire when Act presses a bound control.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space,
        Enter,
        Tab,
        Comma,
        Period,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        Escape,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum InputActionType
    {
        Value,
        Button
    }

    public class InputControl
    {
        internal InputControl(string name)
        {
            this.name = name;
        }

        /// <summary>The lower-case last part of the control's path, e.g. "h", "escape", "leftbutton".</summary>
        public string name { get; }
    }

    public class InputControl<TValue> : InputControl
    {
        internal TValue m_Value;

        internal InputControl(string name) : base(name)
        {
        }

        public TValue ReadValue() => m_Value;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name) : base(name)
        {
        }
    }

    public class AxisControl : InputControl<float>
    {
        internal AxisControl(string name) : base(name)
        {
        }
    }

    public class ButtonControl : AxisControl
    {
        private int m_PressedFrame = -1;
        private int m_FixedStepsAtPress;

        internal ButtonControl(string name) : base(name)
        {
        }

        /// <summary>True during the frame after the one in which StandIn.Act pressed it; read in FixedUpdate,
        /// true during the first fixed step after the press (frames are shorter than a fixed step, so a frame
        /// may have none), as a key held down across it.</summary>
        public bool wasPressedThisFrame => Time.s_InFixedUpdate
            ? m_PressedFrame >= 0 && Time.s_FixedStepCount == m_FixedStepsAtPress + 1
            : m_PressedFrame == Time.frameCount;

        // Engine.Step counts the frame up as it starts, so the next frame is frameCount + 1.
        internal void Press()
        {
            m_PressedFrame = Time.frameCount + 1;
            m_FixedStepsAtPress = Time.s_FixedStepCount;
        }

        internal void Release()
        {
            m_PressedFrame = -1;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name) : base(name)
        {
        }
    }

    public struct TouchState
    {
    }

    public class TouchControl : InputControl<TouchState>
    {
        internal TouchControl(string name) : base(name)
        {
        }

        public Vector2Control position { get; } = new Vector2Control("position");
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string name) : base(name)
        {
        }
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name) : base(name)
        {
        }

        public Vector2Control position { get; } = new Vector2Control("position");
    }

    public class Mouse : Pointer
    {
        private Mouse() : base("mouse")
        {
        }

        /// <summary>Always present; StandIn.Act.PressMouse moves and presses it.</summary>
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl("leftbutton");
        public ButtonControl rightButton { get; } = new ButtonControl("rightbutton");
    }

    public class Keyboard : InputDevice
    {
        internal readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        private Keyboard() : base("keyboard")
        {
        }

        /// <summary>Always present; StandIn.Act.PressKey presses its keys.</summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!m_Keys.TryGetValue(key, out KeyControl control))
                {
                    control = new KeyControl(key.ToString().ToLowerInvariant());
                    m_Keys[key] = control;
                }
                return control;
            }
        }

        public KeyControl f7Key => this[Key.F7];
    }

    /// <summary>This machine has no touch screen, so current is null.</summary>
    public class Touchscreen : Pointer
    {
        private Touchscreen() : base("touchscreen")
        {
        }

        public static Touchscreen current => null;

        public TouchControl primaryTouch { get; } = new TouchControl("primarytouch");
    }

    public interface IInputInteraction
    {
    }

    public class InputAction : IDisposable
    {
        public struct CallbackContext
        {
            internal CallbackContext(InputControl control)
            {
                this.control = control;
            }

            public InputControl control { get; }

            /// <summary>No binding with interactions can fire here (those are on the touch screen).</summary>
            public IInputInteraction interaction => null;
        }

        private static readonly List<InputAction> s_Enabled = new List<InputAction>();

        internal readonly List<string> m_Bindings = new List<string>();

        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            if (binding != null)
                m_Bindings.Add(binding);
        }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
                return;
            enabled = false;
            s_Enabled.Remove(this);
        }

        public void Dispose()
        {
            Disable();
        }

        /// <summary>A press of the control at path (e.g. "&lt;Keyboard&gt;/h"): every enabled action bound to it starts and performs.</summary>
        internal static void Press(string path, InputControl control)
        {
            foreach (InputAction action in s_Enabled.ToArray())
            {
                if (!action.enabled || !action.m_Bindings.Exists(b => string.Equals(b, path, StringComparison.OrdinalIgnoreCase)))
                    continue;
                CallbackContext context = new CallbackContext(control);
                Invoke(action.started, context);
                Invoke(action.performed, context);
            }
        }

        // Like the Input System, an exception in one callback is logged and the others still run.
        private static void Invoke(Action<CallbackContext> callbacks, CallbackContext context)
        {
            if (callbacks == null)
                return;
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList())
            {
                try
                {
                    callback(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Called by StandIn.Act.Reset: no action stays enabled.</summary>
        internal static void DisableAll()
        {
            foreach (InputAction action in s_Enabled.ToArray())
                action.enabled = false;
            s_Enabled.Clear();
        }
    }

    public class InputActionMap
    {
        internal InputActionMap()
        {
        }

        public List<InputAction> actions { get; } = new List<InputAction>();

        public void Enable()
        {
            foreach (InputAction action in actions)
                action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in actions)
                action.Disable();
        }
    }

    public class InputActionAsset : ScriptableObject
    {
    }

    public static class InputActionSetupExtensions
    {
        public struct BindingSyntax
        {
            // Interactions only matter for the touch screen binding, which never fires here.
            public BindingSyntax WithInteraction(string interaction) => this;
        }

        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            return new InputActionMap();
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default,
            string binding = null, string interactions = null, string processors = null, string groups = null,
            string expectedControlType = null)
        {
            InputAction action = new InputAction(name, type, binding, interactions, processors, expectedControlType);
            map.actions.Add(action);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            action.m_Bindings.Add(path);
            return new BindingSyntax();
        }
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    public class TapInteraction : IInputInteraction
    {
    }

    public class HoldInteraction : IInputInteraction
    {
    }
}
