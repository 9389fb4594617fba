// Stand-in for the Input System package (UnityEngine.InputSystem and .Users): actions raise started/performed/canceled when driven.
using System;

namespace UnityEngine.InputSystem
{
    public partial class InputAction
    {
        object value;
        bool active;

        public InputAction(string name = null) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable() => enabled = true;
        public void Disable()
        {
            if (active) { active = false; value = null; canceled?.Invoke(new CallbackContext(this, null)); }
            enabled = false;
        }

        // The control bound to this action moved to a value (a device's hand on it): a non-default value starts and
        // performs the action, the default value (released) cancels it. Nothing happens while the action is disabled.
        public void Drive<TValue>(TValue newValue) where TValue : struct
        {
            if (!enabled) return;
            bool actuated = !newValue.Equals(default(TValue));
            value = newValue;
            if (actuated)
            {
                if (!active) { active = true; started?.Invoke(new CallbackContext(this, value)); }
                performed?.Invoke(new CallbackContext(this, value));
            }
            else if (active) { active = false; canceled?.Invoke(new CallbackContext(this, value)); }
        }

        public partial struct CallbackContext
        {
            readonly object value;
            internal CallbackContext(InputAction action, object value) { this.action = action; this.value = value; }
            public InputAction action { get; }
            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
            public bool ReadValueAsButton() => value switch
            {
                bool b => b, float f => f >= 0.5f, Vector2 v => v.sqrMagnitude >= 0.25f, null => false, _ => true
            };
        }
    }

    public partial struct InputControlScheme
    {
        public string name { get; }
    }

    public partial class InputDevice { }
}

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { ControlSchemeChanged }

    public partial struct InputUser
    {
        public InputControlScheme? controlScheme { get; }
        public static event Action<InputUser, InputUserChange, InputDevice> onChange;
    }
}
