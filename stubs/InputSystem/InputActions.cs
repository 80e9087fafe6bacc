// Stand-in for Unity Input System: action assets, maps, actions and bindings, read from the devices paired with their user and filtered by the active control scheme.
// Assets are built in code (AddActionMap / AddAction / AddBinding / AddCompositeBinding(..).With / AddControlScheme).
// Composites: "2DVector" (or "Dpad",
// mode=0 analog, 1 digital normalized (default), 2 digital) and "1DAxis". Interactions and processors are not supported.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem {
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding {
        public string name, path, groups, action;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => path;
        internal bool InGroup(string group) =>
            group == null || (groups ?? "").Split(';').Any(g => string.Equals(g.Trim(), group, StringComparison.OrdinalIgnoreCase));
    }

    public struct InputControlScheme {
        internal InputControlScheme(string name) { this.name = name; }
        public string name { get; }
    }

    public struct ControlSchemeSyntax { }

    public class InputActionAsset : ScriptableObject {
        internal List<InputActionMap> m_Maps = new List<InputActionMap>();
        internal List<InputControlScheme> m_Schemes = new List<InputControlScheme>();
        [NonSerialized] internal List<InputDevice> m_DeviceMask;
        [NonSerialized] internal string m_GroupMask;

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        /// <summary>
        /// Only names are matched here, as map/action or as a bare action name with case ignored;
        /// the Input System also finds an action by its ID, which this stub never does.
        /// </summary>
        public InputAction FindAction(string actionNameOrId) {
            int slash = actionNameOrId.IndexOf('/');
            string mapName = slash < 0 ? null : actionNameOrId.Substring(0, slash), actionName = actionNameOrId.Substring(slash + 1);
            foreach (var map in m_Maps)
                if (mapName == null || string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase)) {
                    var action = map.FindAction(actionName);
                    if (action != null) return action;
                }
            return null;
        }
        public InputActionMap AddActionMap(string name) {
            var map = new InputActionMap(name) { asset = this };
            m_Maps.Add(map);
            return map;
        }
        /// <summary>
        /// The returned syntax has no members, so a scheme here holds only its name; in the Input
        /// System a scheme also takes required and optional devices.
        /// </summary>
        public ControlSchemeSyntax AddControlScheme(string name) {
            m_Schemes.Add(new InputControlScheme(name));
            return new ControlSchemeSyntax();
        }
        public void Enable() { foreach (var map in m_Maps) map.Enable(); }
        public void Disable() { foreach (var map in m_Maps) map.Disable(); }

        // PlayerInput gives each further player sharing an asset its own copy, as the real one does.
        internal InputActionAsset Clone() {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name;
            copy.m_Schemes.AddRange(m_Schemes);
            foreach (var map in m_Maps) {
                var newMap = copy.AddActionMap(map.name);
                foreach (var action in map.m_Actions) newMap.AddAction(action.name, action.type).m_Bindings.AddRange(action.m_Bindings);
            }
            return copy;
        }
    }

    public sealed class InputActionMap {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public InputActionAsset asset { get; internal set; }

        public InputAction FindAction(string actionNameOrId) =>
            m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string groups = null) {
            var action = new InputAction(name, type) { actionMap = this };
            if (binding != null) action.AddBinding(binding, groups);
            m_Actions.Add(action);
            return action;
        }
        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
    }

    public sealed class InputAction {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        bool m_Pressed;
        int m_PressedFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null) {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }
        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled => InputSystem.s_EnabledActions.Contains(this);
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        public void AddBinding(string path, string groups = null) =>
            m_Bindings.Add(new InputBinding { name = "", path = path, groups = groups ?? "", action = name });
        public CompositeSyntax AddCompositeBinding(string composite) {
            CheckComposite(composite);
            m_Bindings.Add(new InputBinding { name = composite.Split('(')[0], path = composite, groups = "", action = name, isComposite = true });
            return new CompositeSyntax(this);
        }
        internal static void CheckComposite(string composite) {
            string kind = composite.Split('(')[0].Trim().ToLowerInvariant();
            // The Input System also has other composites, such as OneModifier,
            // ButtonWithOneModifier and 3DVector, and any of those throws here.
            if (kind != "2dvector" && kind != "dpad" && kind != "1daxis") throw new NotSupportedException($"The input stand-in has no composite '{composite}'");
        }

        public void Enable() {
            if (enabled) return;
            InputSystem.s_EnabledActions.Add(this);
            UpdatePress(false);
        }
        public void Disable() { InputSystem.s_EnabledActions.Remove(this); m_Pressed = false; }

        public TValue ReadValue<TValue>() where TValue : struct {
            if (!enabled || !Evaluate(out Vector2 value, out bool isVector)) return default;
            if (typeof(TValue) == typeof(Vector2) && isVector) return (TValue)(object)value;
            if (typeof(TValue) == typeof(float) && !isVector) return (TValue)(object)value.x;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}' (its control gives {(isVector ? "Vector2" : "float")})");
        }
        public bool WasPressedThisFrame() => enabled && m_PressedFrame == InputSystem.s_Frame;

        // Press point 0.5, release point 0.375 of the actuation, as the default settings; a stamped edge happens on an input event.
        internal void UpdatePress(bool stamp) {
            float actuation = Evaluate(out Vector2 v, out bool isVector) ? (isVector ? v.magnitude : Math.Abs(v.x)) : 0;
            if (!m_Pressed && actuation >= 0.5f) { m_Pressed = true; if (stamp) m_PressedFrame = InputSystem.s_Frame; }
            else if (m_Pressed && actuation < 0.375f) m_Pressed = false;
        }

        // The value of the most actuated binding on the usable devices; false when nothing is actuated.
        bool Evaluate(out Vector2 value, out bool isVector) {
            // Actions of every type read alike here, with the most actuated binding winning; in
            // the Input System a PassThrough action skips that choice and follows the control that
            // changed last.
            value = default; isVector = false;
            float best = 0;
            var asset = actionMap?.asset;
            IEnumerable<InputDevice> devices = asset?.m_DeviceMask ?? InputSystem.s_Devices;
            string group = asset?.m_GroupMask;
            for (int i = 0; i < m_Bindings.Count; i++) {
                var b = m_Bindings[i];
                Vector2 v; bool vec;
                if (b.isPartOfComposite) continue;
                if (b.isComposite) {
                    var parts = new Dictionary<string, float>();
                    for (int j = i + 1; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
                        if (m_Bindings[j].InGroup(group)) {
                            string part = m_Bindings[j].name.ToLowerInvariant();
                            parts[part] = Math.Max(parts.TryGetValue(part, out float f) ? f : 0, Math.Abs(ReadPath(m_Bindings[j].path, devices, out _).x));
                        }
                    float P(string n) => parts.TryGetValue(n, out float f) ? f : 0;
                    string kind = b.path.Split('(')[0].Trim().ToLowerInvariant();
                    if (kind == "1daxis") {
                        float pos = P("positive"), neg = P("negative");
                        v = new Vector2(pos > 0 && neg > 0 ? 0 : pos > 0 ? pos : -neg, 0); vec = false;
                    } else {
                        int mode = b.path.Replace(" ", "").Contains("mode=0") ? 0 : b.path.Replace(" ", "").Contains("mode=2") ? 2 : 1;
                        float D(string n) => mode == 0 ? P(n) : P(n) >= 0.5f ? 1 : 0;
                        v = new Vector2(D("right") - D("left"), D("up") - D("down")); vec = true;
                        if (mode == 1 && v.magnitude > 1) v = v * (1 / v.magnitude);
                    }
                } else if (b.InGroup(group)) v = ReadPath(b.path, devices, out vec);
                else continue;
                float m = vec ? v.magnitude : Math.Abs(v.x);
                if (m > best) { best = m; value = v; isVector = vec; }
            }
            return best > 0;
        }

        // "<Layout>/control[/part]": the most actuated matching control on the given devices (floats in x).
        static Vector2 ReadPath(string path, IEnumerable<InputDevice> devices, out bool isVector) {
            Vector2 best = default; float bestMag = -1; isVector = false;
            int close = path.IndexOf('>');
            // Paths that are not of the form <Layout>/control read as zero here, including usage
            // paths in braces and wildcard paths, both of which the Input System resolves.
            if (!path.StartsWith("<") || close < 0 || close + 2 > path.Length) return best;
            string layout = path.Substring(1, close - 1), control = path.Substring(close + 2);
            foreach (var d in devices) {
                string c = d.Is(layout) ? d.Resolve(control) : null;
                if (c == null) continue;
                bool vec = InputDevice.IsVector(c);
                Vector2 v = vec ? d.ReadVector(c) : new Vector2(d.Read(c), 0);
                float m = vec ? v.magnitude : Math.Abs(v.x);
                if (m > bestMag) { bestMag = m; best = v; isVector = vec; }
            }
            return best;
        }

        public struct CompositeSyntax {
            readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }
            public CompositeSyntax With(string name, string binding, string groups = null) {
                m_Action.m_Bindings.Add(new InputBinding { name = name, path = binding, groups = groups ?? "", action = m_Action.name, isPartOfComposite = true });
                return this;
            }
        }
    }
}
