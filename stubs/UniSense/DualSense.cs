// Stand-in for UniSense: the DualSense pad as an Input System gamepad that keeps the trigger state last sent to it.
using UnityEngine.InputSystem;

namespace UniSense {
    public enum DualSenseTriggerEffectType { Normal, Section, Galloping }

    public struct DualSenseContinuousResistanceProperties {
        public byte StartPosition, Force;
    }

    public struct DualSenseSectionResistanceProperties { }

    public struct DualSenseEffectExProperties {
        public bool KeepEffect;
        public byte StartPosition, BeginForce, MiddleForce, EndForce, Frequency;
    }

    public struct DualSenseTriggerState {
        public DualSenseTriggerEffectType EffectType;
        public DualSenseContinuousResistanceProperties Continuous;
        public DualSenseSectionResistanceProperties Section;
        public DualSenseEffectExProperties EffectEx;
    }

    // Fields left null leave the pad's state as it was.
    public struct DualSenseGamepadState {
        public DualSenseTriggerState? LeftTrigger, RightTrigger;
    }

    public class DualSenseGamepadHID : Gamepad {
        // Stand-in only: the state the pad holds after every SetGamepadState so far.
        public DualSenseGamepadState gamepadState { get; private set; }

        public void SetGamepadState(DualSenseGamepadState state) {
            var s = gamepadState;
            s.LeftTrigger = state.LeftTrigger ?? s.LeftTrigger;
            s.RightTrigger = state.RightTrigger ?? s.RightTrigger;
            gamepadState = s;
        }
    }
}
