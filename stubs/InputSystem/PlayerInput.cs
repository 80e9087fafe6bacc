// Stand-in for Unity Input System: PlayerInput and InputUser, which pair devices with a player's actions and pick the control scheme that filters their bindings.
// PlayerInput does no automatic pairing when enabled: its user starts with no device (the game pairs through InputUser).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem {
    public class PlayerInput : MonoBehaviour {
        internal static readonly List<PlayerInput> s_Active = new List<PlayerInput>();
        [SerializeField] InputActionAsset m_Actions;
        [NonSerialized] InputUser m_User;

        public InputActionAsset actions {
            get => m_Actions;
            set {
                if (m_User == null) { m_Actions = value; return; }
                m_Actions?.Disable();
                m_Actions = value;
                AssociateActions();
            }
        }
        public InputUser user => m_User;
        public string currentControlScheme => m_User?.controlScheme?.name;

        void OnEnable() {
            s_Active.Add(this);
            m_User = new InputUser();
            AssociateActions();
        }
        void OnDisable() {
            s_Active.Remove(this);
            m_Actions?.Disable();
            m_User.UnpairDevices();
            InputUser.s_AllUsers.Remove(m_User);
            m_User = null;
        }
        // A further player using the same asset gets its own copy, as the real PlayerInput does.
        void AssociateActions() {
            if (m_Actions == null) return;
            if (s_Active.Any(p => p != this && p.m_Actions == m_Actions)) m_Actions = m_Actions.Clone();
            m_User.Associate(m_Actions);
            m_Actions.Enable();
        }
    }
}

namespace UnityEngine.InputSystem.Users {
    public class InputUser {
        internal static readonly List<InputUser> s_AllUsers = new List<InputUser>();
        readonly List<InputDevice> m_Paired = new List<InputDevice>();
        InputActionAsset m_Actions;

        internal InputUser() { s_AllUsers.Add(this); }
        public InputControlScheme? controlScheme { get; private set; }

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = null) {
            if (device == null) throw new ArgumentNullException(nameof(device));
            user = user ?? new InputUser();
            if (!user.m_Paired.Contains(device)) user.m_Paired.Add(device);
            InputSystem.UpdateActions(false);
            return user;
        }
        public void UnpairDevices() { m_Paired.Clear(); InputSystem.UpdateActions(false); }

        // Binds the actions' bindings to the scheme's binding group, named as the scheme.
        public void ActivateControlScheme(string schemeName) {
            if (m_Actions == null) throw new InvalidOperationException($"Cannot set control scheme '{schemeName}' on a user without actions");
            int i = m_Actions.m_Schemes.FindIndex(s => string.Equals(s.name, schemeName, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new ArgumentException($"Cannot find control scheme '{schemeName}' in actions '{m_Actions.name}'");
            controlScheme = m_Actions.m_Schemes[i];
            m_Actions.m_GroupMask = controlScheme.Value.name;
            InputSystem.UpdateActions(false);
        }

        // The actions read only the devices paired with this user.
        internal void Associate(InputActionAsset actions) {
            m_Actions = actions;
            actions.m_DeviceMask = m_Paired;
            actions.m_GroupMask = controlScheme?.name;
            InputSystem.UpdateActions(false);
        }
        internal void Unpair(InputDevice device) => m_Paired.Remove(device);
    }
}

namespace UnityEngine.InputSystem.UI {
    // The namespace a script's using names.
    public class InputSystemUIInputModule : MonoBehaviour { }
}
