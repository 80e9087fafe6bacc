// Stand-in for UnityEngine legacy Input: reads the same devices as the Input System stand-in (keys of Keyboard.current, Mouse.current position, any button of any device).
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine {
    public enum KeyCode { None = 0, Escape = 27, Space = 32 }

    public static class Input {
        public static bool GetKeyDown(KeyCode key) => Keyboard.current?.WasPressedThisFrame(InputTest.KeyName(key)) ?? false;
        public static bool anyKeyDown => UnityEngine.InputSystem.InputSystem.s_Devices.Any(d => d.AnyPressedThisFrame());
        public static Vector3 mousePosition {
            get { Vector2 p = Mouse.current?.ReadVector("position") ?? Vector2.zero; return new Vector3(p.x, p.y, 0); }
        }
    }
}
