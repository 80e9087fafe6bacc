// Stand-in for Unity Input System: the stand-in-only calls by which the host or a test acts as the player's hands (press keys and buttons, move sticks, plug pads in and out).
// Control changes are input events: queued, they take effect at the start of the next Engine frame, so a press
// is WasPressedThisFrame / GetKeyDown in exactly that frame. Device plugging is immediate and raises onDeviceChange.
//   InputTest.Press(Keyboard.current, "space"), Release(device, control), Tap(device, control) (down and up within the next frame)
//   InputTest.Press(gamepad, "buttonSouth"), Set(gamepad, "leftTrigger", 0.7f), Set(gamepad, "leftStick", new Vector2(0, 1)),
//   Press(gamepad, "dpad/up"), Set(Mouse.current, "position", new Vector2(10, 20))
//   InputTest.Tap(KeyCode.Escape) on Keyboard.current
//   InputTest.Add<DualSenseGamepadHID>(name, displayName) (or InputSystem.AddDevice<T>(name)), InputSystem.RemoveDevice(d).
//   Engine.Reset restores a keyboard and a mouse.
// Read back: Gamepad.lowFrequencyMotorSpeed/highFrequencyMotorSpeed, DualSenseGamepadHID.gamepadState,
// PlayerInput.currentControlScheme, InputUser.controlScheme.
using System;

namespace UnityEngine.InputSystem {
    public static class InputTest {
        public static void Press(InputDevice device, string control) => Set(device, control, 1f);
        public static void Release(InputDevice device, string control) => Set(device, control, 0f);
        public static void Tap(InputDevice device, string control) { Press(device, control); Release(device, control); }
        public static void Set(InputDevice device, string control, float value) {
            string c = Control(device, control);
            InputSystem.Queue(() => device.Write(c, value));
        }
        public static void Set(InputDevice device, string control, Vector2 value) {
            string c = Control(device, control);
            if (!InputDevice.IsVector(c)) throw new ArgumentException($"'{control}' is not a Vector2 control");
            InputSystem.Queue(() => { device.Write(c + "/x", value.x); device.Write(c + "/y", value.y); });
        }
        public static void Tap(KeyCode key) => Tap(Keyboard.current, KeyName(key));

        public static T Add<T>(string name = null, string displayName = null) where T : InputDevice, new() {
            var device = new T { name = name, displayName = displayName };
            InputSystem.Add(device, InputDeviceChange.Added);
            return device;
        }

        internal static string KeyName(KeyCode key) { string n = key.ToString(); return char.ToLowerInvariant(n[0]) + n.Substring(1); }
        static string Control(InputDevice device, string control) {
            if (device == null) throw new ArgumentNullException(nameof(device));
            return device.Resolve(control) ?? throw new ArgumentException($"Device '{device}' has no control '{control}'");
        }
    }
}
