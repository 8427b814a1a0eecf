// A plain stand-in for the Unity Input System: keyboard, mouse and gamepad whose state the host
// side sets (ButtonControl.Set, Vector2Control.Set, Gamepad.Attach). Nothing reads a real device.
// What is set shows when the loop latches the devices at the start of the next frame, so
// wasPressedThisFrame is true only in the first frame a control is seen down.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // The keys the scripts name. Digit1..Digit5 and Numpad1..Numpad5 are each consecutive.
    public enum Key
    {
        None,
        Space, Enter, Tab, Escape, LeftShift, RightShift, LeftCtrl, RightCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        A, C, D, M, P, S, W, X, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5,
        F1, F2, F8, F9, F11,
        NumpadEnter, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad8
    }

    public abstract class InputControl
    {
        internal abstract void Latch();
    }

    public abstract class InputDevice
    {
        internal readonly List<InputControl> controls = new List<InputControl>();

        internal T Add<T>(T control) where T : InputControl
        {
            controls.Add(control);
            return control;
        }

        internal virtual void Latch()
        {
            foreach (InputControl c in controls) c.Latch();
        }

        internal static void LatchAll()
        {
            Keyboard.current.Latch();
            Mouse.current.Latch();
            Gamepad.current?.Latch();
        }

        // Fresh devices: everything up, the mouse at (0, 0), no gamepad.
        internal static void ResetAll()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = null;
        }
    }

    public sealed class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        readonly ButtonControl[] keys = new ButtonControl[Enum.GetValues<Key>().Length];

        public ButtonControl this[Key key] => keys[(int)key];

        // Down while any key is; pressed this frame when any key was.
        public ButtonControl anyKey { get; } = new ButtonControl();

        internal Keyboard()
        {
            for (int i = 0; i < keys.Length; i++) keys[i] = Add(new ButtonControl());
        }

        internal override void Latch()
        {
            base.Latch();
            bool down = false, pressed = false;
            foreach (ButtonControl k in keys)
            {
                down |= k.isPressed;
                pressed |= k.wasPressedThisFrame;
            }
            anyKey.Show(down, pressed);
        }
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();

        // Screen pixels, y up from the bottom-left.
        public Vector2Control position { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        internal Mouse()
        {
            position = Add(new Vector2Control());
            leftButton = Add(new ButtonControl());
            rightButton = Add(new ButtonControl());
            middleButton = Add(new ButtonControl());
        }
    }

    public sealed class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }

        // Host side: plugs in a new pad and makes it the current one.
        public static Gamepad Attach() => current = new Gamepad();

        public StickControl leftStick { get; }
        public DpadControl dpad { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }

        public IReadOnlyList<InputControl> allControls => controls;

        Gamepad()
        {
            leftStick = Add(new StickControl());
            dpad = Add(new DpadControl());
            leftTrigger = Add(new ButtonControl());
            rightTrigger = Add(new ButtonControl());
            buttonSouth = Add(new ButtonControl());
            buttonEast = Add(new ButtonControl());
            buttonNorth = Add(new ButtonControl());
            leftShoulder = Add(new ButtonControl());
            rightShoulder = Add(new ButtonControl());
            startButton = Add(new ButtonControl());
            selectButton = Add(new ButtonControl());
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // A key or button; triggers read 0..1 and count as pressed from half travel.
    public class ButtonControl : InputControl
    {
        float next, value;
        bool down, pressed;

        public bool isPressed => down;
        public bool wasPressedThisFrame => pressed;
        public float ReadValue() => value;

        // Host side: 1 down, 0 up, or a trigger's travel.
        public void Set(float value) { next = value; }

        internal override void Latch()
        {
            value = next;
            bool now = value >= 0.5f;
            Show(now, now && !down);
        }

        internal void Show(bool down, bool pressed)
        {
            this.down = down;
            this.pressed = pressed;
        }
    }

    public class Vector2Control : InputControl
    {
        Vector2 next, value;

        public Vector2 ReadValue() => value;

        // Host side: mouse position in screen pixels, or a stick or D-pad, +y up.
        public void Set(Vector2 value) { next = value; }

        internal override void Latch() { value = next; }
    }

    public class StickControl : Vector2Control
    {
    }

    public class DpadControl : Vector2Control
    {
    }
}
