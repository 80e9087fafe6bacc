// Stand-in for Unity Input System: devices (keyboard, mouse, gamepads) holding the control state a real device reports, device add/remove with onDeviceChange, and per-frame press edges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities {
    public struct ReadOnlyArray<TValue> : IEnumerable<TValue> {
        readonly TValue[] m_Array;
        public ReadOnlyArray(TValue[] array) { m_Array = array; }
        TValue[] Items => m_Array ?? Array.Empty<TValue>();
        public int Count => Items.Length;
        public TValue this[int index] => Items[index];
        public TValue[] ToArray() => (TValue[])Items.Clone();
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem {
    /// <summary>
    /// Only these four members exist here; the real InputDeviceChange also has others, such as
    /// Enabled, Disabled and UsageChanged.
    /// </summary>
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }

    // Controls are named as in the real layouts ("space", "buttonSouth", "leftStick", "leftStick/up", "position"...).
    // Vector controls keep "<name>/x" and "<name>/y"; everything else is one float (buttons 0 or 1).
    public class InputDevice {
        static readonly string[] s_Vectors = { "leftStick", "rightStick", "dpad", "position", "delta", "scroll" };
        static readonly string[] s_Parts = { "x", "y", "up", "down", "left", "right" };
        internal readonly Dictionary<string, float> values = new Dictionary<string, float>();
        internal readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public override string ToString() => name;

        internal virtual string Controls => "";
        internal virtual string Alias(string control) => control;
        internal static bool IsVector(string control) => Array.IndexOf(s_Vectors, control) >= 0;
        /// <summary>
        /// Triggers, and any control with a slash such as dpad/up, are not buttons here. Pressing
        /// them never stamps downFrame, so they never count for WasPressedThisFrame or anyKeyDown.
        /// In the real Input System, the triggers and the dpad directions are button controls.
        /// </summary>
        static bool IsButton(string control) => !control.Contains('/') && !IsVector(control) && !control.EndsWith("Trigger");

        internal bool Is(string layout) {
            for (Type t = GetType(); t != typeof(InputDevice); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        // The control's canonical path on this device, or null when the device has no such control.
        internal string Resolve(string path) {
            var p = path.Split('/');
            p[0] = Alias(p[0]);
            if (!Controls.Split(' ').Contains(p[0])) return null;
            if (p.Length == 1 || (p.Length == 2 && IsVector(p[0]) && s_Parts.Contains(p[1]))) return string.Join("/", p);
            return null;
        }
        internal float Read(string control) {
            if (control == "anyKey") return values.Any(kv => IsButton(kv.Key) && kv.Value >= 0.5f) ? 1 : 0;
            int s = control.IndexOf('/');
            if (s > 0) {
                Vector2 v = ReadVector(control.Substring(0, s));
                switch (control.Substring(s + 1)) {
                    case "x": return v.x;
                    case "y": return v.y;
                    case "up": return Math.Max(0, v.y);
                    case "down": return Math.Max(0, -v.y);
                    case "left": return Math.Max(0, -v.x);
                    case "right": return Math.Max(0, v.x);
                }
            }
            return values.TryGetValue(control, out float f) ? f : 0;
        }
        internal Vector2 ReadVector(string control) => new Vector2(Get(control + "/x"), Get(control + "/y"));
        float Get(string key) => values.TryGetValue(key, out float f) ? f : 0;

        // Sets a control as an input event does; a button going down is stamped with the current frame.
        internal void Write(string control, float value) {
            int s = control.IndexOf('/');
            if (s > 0) {
                string part = control.Substring(s + 1), b = control.Substring(0, s);
                // Directions fold into one signed axis here: pressing dpad/up and then dpad/down
                // leaves y at -1, so up reads 0. A real dpad keeps up and down as separate
                // buttons.
                if (part == "up" || part == "down") { control = b + "/y"; if (part == "down") value = -value; }
                else if (part == "left" || part == "right") { control = b + "/x"; if (part == "left") value = -value; }
            }
            bool was = Get(control) >= 0.5f;
            values[control] = value;
            if (IsButton(control) && !was && value >= 0.5f) downFrame[control] = InputSystem.s_Frame;
        }
        internal bool WasPressedThisFrame(string control) => downFrame.TryGetValue(control, out int f) && f == InputSystem.s_Frame;
        internal bool AnyPressedThisFrame() => downFrame.Values.Any(f => f == InputSystem.s_Frame);
    }

    public class Keyboard : InputDevice {
        static readonly string s_Keys = "space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals "
            + "leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu escape leftArrow rightArrow upArrow downArrow "
            + "backspace pageDown pageUp home end insert delete capsLock numLock printScreen scrollLock pause numpadEnter numpadDivide numpadMultiply "
            + "numpadPlus numpadMinus numpadPeriod numpadEquals anyKey "
            + string.Join(" ", Enumerable.Range('a', 26).Select(c => ((char)c).ToString()))
            + " " + string.Join(" ", Enumerable.Range(0, 10).Select(i => i + " numpad" + i))
            + " " + string.Join(" ", Enumerable.Range(1, 12).Select(i => "f" + i));
        /// <summary>
        /// Here current is the keyboard added last that is still present. The real Keyboard.current
        /// also switches to whichever keyboard was used last.
        /// </summary>
        public static Keyboard current => (Keyboard)InputSystem.s_Devices.LastOrDefault(d => d is Keyboard);
        internal override string Controls => s_Keys;
    }

    public class Mouse : InputDevice {
        public static Mouse current => (Mouse)InputSystem.s_Devices.LastOrDefault(d => d is Mouse);
        internal override string Controls => "position delta scroll leftButton rightButton middleButton forwardButton backButton";
        public void WarpCursorPosition(Vector2 position) {
            InputSystem.Queue(() => { Write("position/x", position.x); Write("position/y", position.y); });
        }
    }

    public class Gamepad : InputDevice {
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.s_Devices.OfType<Gamepad>().ToArray());
        // Stand-in only: the motor speeds last set, so a test can see the rumble.
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }
        internal override string Controls => "buttonSouth buttonEast buttonWest buttonNorth leftShoulder rightShoulder leftTrigger rightTrigger "
            + "start select leftStickPress rightStickPress leftStick rightStick dpad";
        internal override string Alias(string control) {
            switch (control) {
                case "a": case "cross": return "buttonSouth";
                case "b": case "circle": return "buttonEast";
                case "x": case "square": return "buttonWest";
                case "y": case "triangle": return "buttonNorth";
                default: return control;
            }
        }
        /// <summary>
        /// This only records the speeds; the real Gamepad also sends a rumble command to the
        /// device.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency) {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public static class InputSystem {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        static readonly List<Action> s_Pending = new List<Action>();
        internal static int s_Frame;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        // A desktop with a keyboard (devices[0]) and a mouse.
        static InputSystem() {
            Engine.BeforeFrame += BeforeFrame;
            Engine.OnReset += Reset;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }
        static void Reset() {
            onDeviceChange = null;
            s_Devices.Clear(); s_EnabledActions.Clear(); s_Pending.Clear();
            InputUser.s_AllUsers.Clear(); PlayerInput.s_Active.Clear();
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }
        // Input events queued by the test side are processed at the start of the next frame, one by one.
        static void BeforeFrame() {
            s_Frame++;
            foreach (var m in s_Devices.OfType<Mouse>()) foreach (var k in new[] { "delta/x", "delta/y", "scroll/x", "scroll/y" }) m.values.Remove(k);
            var events = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var e in events) { e(); UpdateActions(true); }
        }
        internal static void Queue(Action inputEvent) => s_Pending.Add(inputEvent);
        internal static void UpdateActions(bool stamp) { foreach (var a in s_EnabledActions.ToArray()) a.UpdatePress(stamp); }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new() {
            var device = new TDevice { name = name };
            AddDevice(device);
            return device;
        }
        public static void AddDevice(InputDevice device) => Add(device, InputDeviceChange.Added);
        internal static void Add(InputDevice device, InputDeviceChange change) {
            if (s_Devices.Contains(device)) throw new InvalidOperationException($"Device '{device}' has already been added");
            string baseName = device.name ?? device.GetType().Name, unique = baseName;
            for (int i = 1; s_Devices.Any(d => d.name == unique); i++) unique = baseName + i;
            device.name = unique;
            device.displayName = device.displayName ?? unique;
            s_Devices.Add(device);
            UpdateActions(false);
            onDeviceChange?.Invoke(device, change);
        }
        public static void RemoveDevice(InputDevice device) {
            if (!s_Devices.Remove(device)) return;
            foreach (var user in InputUser.s_AllUsers.ToArray()) user.Unpair(device);
            UpdateActions(false);
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }
    }
}
