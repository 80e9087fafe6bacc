/*
 * Drives DualSense adaptive trigger effects for both triggers by editing two cached trigger states
 * and sending them to the pad. SetActive and SetSprint build the states on their first call, then
 * set effect types and forces. Hit switches both triggers to Galloping with values derived from
 * the strength. UpdateState sends the pair only when game settings exist with vibrations enabled,
 * and Update resends every frame while active or sprinting.
 */
using UnityEngine;
using UniSense;

namespace DualSenseSample.Inputs
{
    /// <summary>
    /// Practice DualSense method
    /// </summary>
    public class DualSenseTrigger : AbstractDualSenseBehaviour
    {
        public const bool R_FORKLIFT_KEEP_FX = true;
        public const float R_FORKLIFT_START_POS = 0;
        public const float R_FORKLIFT_BEGIN_FORCE = 0.33f;
        public const float R_FORKLIFT_MIDDLE_FORCE = 0.12f;
        public const float R_FORKLIFT_END_FORCE = 0.36f;
        public const float R_FORKLIFT_FREQUENCY = 0.0f;

        public const int L_FORKLIFT_TYPE = 1;
        public const float L_FORKLIFT_START_POS = 0;
        public const float L_FORCE_POSITION = 0.2f;
        public const float L_FORKLIFT_FREQUENCY = 0.0f;

        /// <summary>
        /// Set by SetActive; together with isSprinting it decides whether Update resends the
        /// trigger states every frame.
        /// </summary>
        private bool isActive;
        private bool isSprinting;

        /// <summary>
        /// Per-trigger states that the public methods change in place and UpdateState sends
        /// together; Init creates them.
        /// </summary>
        DualSenseTriggerState leftTriggerState;
        DualSenseTriggerState rightTriggerState;

        private bool isInitted = false;


        #region Base

        private void OnApplicationQuit()
        {
            // Sends Normal to both triggers on exit so no effect stays on the pad, provided
            // vibrations are enabled in the settings.
            SetActive(false);
        }

        private void Init()
        {

            isActive = false;
            // Left starts as Section and right as Galloping, with empty property objects;
            // SetActive and SetSprint overwrite these types right after Init.
            leftTriggerState = new DualSenseTriggerState
            {
                EffectType = DualSenseTriggerEffectType.Section,
                EffectEx = new DualSenseEffectExProperties { },
                Section = new DualSenseSectionResistanceProperties { },
                Continuous = new DualSenseContinuousResistanceProperties { },
            };

            rightTriggerState = new DualSenseTriggerState
            {
                EffectType = DualSenseTriggerEffectType.Galloping,
                EffectEx = new DualSenseEffectExProperties { },
                Section = new DualSenseSectionResistanceProperties { },
                Continuous = new DualSenseContinuousResistanceProperties { },
            };

            isInitted = true;
        }


        /// <summary>
        /// SetActive
        /// </summary>
        public void SetActive(bool _state)
        {
            if (!isInitted)
            {
                Init();
            }


            isActive = _state;

            if (!isActive)
            {
                // Deactivating drops both triggers to Normal and leaves their other properties as
                // they were.
                rightTriggerState.EffectType = DualSenseTriggerEffectType.Normal;
                leftTriggerState.EffectType = DualSenseTriggerEffectType.Normal;
            }
            else
            {
                rightTriggerState.EffectType = DualSenseTriggerEffectType.Section;
                rightTriggerState.Continuous.StartPosition = 0;
                rightTriggerState.Continuous.Force = 0;

                leftTriggerState.EffectType = DualSenseTriggerEffectType.Section;
                leftTriggerState.Continuous.StartPosition = 0;
                leftTriggerState.Continuous.Force = 0;
            }

            UpdateState();
        }
        public void SetSprint(bool _state, float _duration01)
        {
            if (!isInitted)
            {
                Init();
            }

            isSprinting = _state;
            // Ending a sprint sets both triggers to Normal even if SetActive(true) was in effect,
            // and the left trigger stays Normal while sprinting.
            if (!_state)
            {
                rightTriggerState.EffectType = DualSenseTriggerEffectType.Normal;
                leftTriggerState.EffectType = DualSenseTriggerEffectType.Normal;
            }
            else
            {
                rightTriggerState.EffectType = DualSenseTriggerEffectType.Section;
                rightTriggerState.Continuous.StartPosition = 0;
                // Force is 0 or 255 for inputs from 0 to 1: 0.5 is raised to 1, which rounds to 1,
                // giving 255, while 0.2 rounds to 0, giving 0.
                if (_duration01 > 0.3f)
                {
                    _duration01 = 1f;
                }
                rightTriggerState.Continuous.Force = (byte)(Mathf.RoundToInt(_duration01) * 255);

                leftTriggerState.EffectType = DualSenseTriggerEffectType.Normal;
            }

            UpdateState();
        }

        /// <summary>
        /// Hit
        /// </summary>
        public void Hit(float _strength, bool _isActive)
        {
            // A call that is not a hit restores the current active setting through SetActive,
            // which also initializes the states if needed.
            if (!_isActive)
            {
                SetActive(isActive);
                return;
            }
            rightTriggerState.EffectType = DualSenseTriggerEffectType.Galloping;
            rightTriggerState.EffectEx.KeepEffect = false;
            rightTriggerState.EffectEx.StartPosition = (byte)(0);
            rightTriggerState.EffectEx.BeginForce = (byte)(0);
            // For _strength 0.5, MiddleForce is |0.5 - 127.5| = 127, EndForce 127.5 truncates to
            // 127, and Frequency (1 - 0.5) * 255 also gives 127.
            rightTriggerState.EffectEx.MiddleForce = (byte)(Mathf.Abs(_strength - 127.5f));
            rightTriggerState.EffectEx.EndForce = (byte)(_strength * 255);
            rightTriggerState.EffectEx.Frequency = (byte)((1 - _strength) * 255);


            leftTriggerState.EffectType = DualSenseTriggerEffectType.Galloping;
            leftTriggerState.EffectEx.KeepEffect = false;
            leftTriggerState.EffectEx.StartPosition = (byte)(0);
            leftTriggerState.EffectEx.BeginForce = (byte)(0);
            leftTriggerState.EffectEx.MiddleForce = (byte)(Mathf.Abs(_strength - 127.5f));
            leftTriggerState.EffectEx.EndForce = (byte)(_strength * 255);
            leftTriggerState.EffectEx.Frequency = (byte)((1 - _strength) * 255);
            UpdateState();
        }

        private void UpdateState()
        {
            // With no settings, or with vibrations at zero, nothing is sent, but the cached states
            // keep their changes for a later send.
            if (GameSettingData.instance == null || GameSettingData.instance.vibrations == 0)
            {
                return;
            }

            var _state = new DualSenseGamepadState()
            {
                LeftTrigger = leftTriggerState,
                RightTrigger = rightTriggerState,
            };

            // No call is made when DualSense is null.
            DualSense?.SetGamepadState(_state);
        }

        private void Update()
        {
            // Resends only while active or sprinting, so a Hit made with neither flag set is sent
            // once.
            if (isActive || isSprinting)
            {
                UpdateState();
            }
        }

        #endregion
    }
}
