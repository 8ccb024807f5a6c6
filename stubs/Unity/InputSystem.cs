// Stand-in for Unity's Input System package (not Unity): Keyboard.current reads the keys the host
// holds; Gamepad.current is null until the host connects one; PlayerInput calls the handlers the
// scene wires to its actions when their key goes down, as "Invoke Unity Events" does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class InputAction
    {
        public string name { get; }
        public InputAction(string name) { this.name = name; }

        public struct CallbackContext
        {
            internal InputAction actionRef;
            internal bool isPerformed;
            public bool performed => isPerformed;
            public bool started => isPerformed;
            public InputAction action => actionRef;
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl aKey { get; } = new KeyControl(KeyCode.A);
        public KeyControl dKey { get; } = new KeyControl(KeyCode.D);
        public KeyControl sKey { get; } = new KeyControl(KeyCode.S);
        public KeyControl wKey { get; } = new KeyControl(KeyCode.W);
    }

    public class Gamepad
    {
        /// <summary>Host: set to a gamepad to connect one.</summary>
        public static Gamepad current { get; set; }
        public StickControl leftStick { get; } = new StickControl();
    }

    /// <summary>
    /// A PlayerInput-style component: each action has a key and the handlers the scene wires to it.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext> { }

        [Serializable]
        public class ActionBinding
        {
            public string actionName;
            public KeyCode key;
            public ActionEvent onAction = new ActionEvent();
        }

        public List<ActionBinding> actions = new List<ActionBinding>();

        /// <summary>Scene setup: binds a key to an action and returns its event to wire handlers to.</summary>
        public ActionEvent Bind(string actionName, KeyCode key)
        {
            var binding = new ActionBinding { actionName = actionName, key = key };
            actions.Add(binding);
            return binding.onAction;
        }

        void Update()
        {
            foreach (var binding in actions)
                if (Input.GetKeyDown(binding.key))
                    binding.onAction.Invoke(new InputAction.CallbackContext { actionRef = new InputAction(binding.actionName), isPerformed = true });
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public virtual bool isPressed => false;
        public override float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        readonly KeyCode key;
        public KeyControl(KeyCode key) { this.key = key; }
        public override bool isPressed => Input.GetKey(key);
    }

    public class StickControl : InputControl<Vector2>
    {
        /// <summary>Host: the stick's position while a gamepad is connected.</summary>
        public Vector2 value;
        public override Vector2 ReadValue() => value;
    }
}
