/*
 * Binds one player's PlayerInput to a device and answers that player's action queries. Init must
 * run first: RefreshInputs chooses a device through GetDevice (which also sets inputType and
 * gamepadSubscribed), pairs it with the PlayerInput user, activates the scheme from GetScheme and
 * then sets controllerType. Axis and click queries go to SwitchInputManager when its instance
 * exists and otherwise read PlayerInput actions by name. Rumble drives the gamepad motors, with
 * Update stopping timed rumbles, and DualSense trigger haptics are attached only for player 1 on a
 * PlayerStation-type PLAYSTATION5 controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DualSenseSample.Inputs;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using Steamworks;
using UniSense;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// KeysPressed casts 0 to 19 onto these values and PlayerInput lookups use the lowercased
    /// member name (GO_UP becomes "go_up"), so both reordering and renaming change behaviour.
    /// </summary>
    public enum PLAYER_ACTION
    {
        INTERACTION,
        ROTATE_LEFT,
        ROTATE_RIGHT,
        ROTATE_UP,
        ROTATE_DOWN,
        CANCEL,
        CLICK,
        EDIT,
        UP_ACTION,
        DOWN_ACTION,
        GO_UP,
        GO_DOWN,
        GO_LEFT,
        GO_RIGHT,
        PAUSE,

        // COMPOSITES
        ACCELERATE,
        DECELERATE,
        ROTATE,
        MOVE,
        EMOTE,
        SPRINT,
        NONE,
        RIGHT_AXIS,
        HANDBRAKE,
        HOME
    }
    /// <summary>
    /// Set as a side effect of GetDevice: Controller when a gamepad is claimed, otherwise Keyboard.
    /// </summary>
    public GameSettings.InputType inputType {get; protected set; }
    public Player.PLAYER_INDEX playerIndex {get; protected set; }

    public PlayerInput inputScheme;
    public GameSettings.CONTROLLER_TYPE controllerType;
    InputDevice device;

    /// <summary>
    /// A rumbleTimeTarget of 0 means no timed stop is pending.
    /// </summary>
    float rumbleDeltaTime;
    float rumbleTimeTarget;

    bool inited; 
    /// <summary>
    /// Reused by KeysPressed on every call; callers get a copy through ToArray.
    /// </summary>
    List<PLAYER_ACTION> keysPressed;

    public void Init(Player.PLAYER_INDEX _playerIndex)
    {
        inited = true;
        playerIndex = _playerIndex;
        keysPressed = new List<PLAYER_ACTION>();
        // RefreshInputs must follow the flag and list setup, because GetDevice returns null while
        // inited is false.
        RefreshInputs();

        // Comes after RefreshInputs because controllerType is only known once a device has been
        // chosen.
        if (haptic == null && controllerType == GameSettings.CONTROLLER_TYPE.PLAYSTATION5 && _playerIndex == Player.PLAYER_INDEX.PLAYER_1)
        {
            haptic = gameObject.AddComponent<DualSenseSample.Inputs.DualSenseTrigger>();
            // The as-cast leaves DualSense null when the paired device is not a
            // DualSenseGamepadHID.
            haptic.DualSense = device as DualSenseGamepadHID;
            haptic.SetActive(false);
        }
    }

    public InputDevice GetDevice()
    {
        return device;
    }

    /// <summary>
    /// Other players' instances read this to avoid claiming the same gamepad in GetDevice.
    /// </summary>
    public Gamepad gamepadSubscribed;

    DualSenseTrigger haptic;

    public void SetHapticsActive(bool _state)
    {
        if (haptic != null)
            haptic.SetActive(_state);
    }

    public void SetHapticHit(float _strength, bool _state)
    {
        if (haptic != null)
            haptic.Hit(_strength, _state);
    }

    public void SetSprinting(float _delta, bool _state)
    {
        if (haptic != null)
            haptic.SetSprint(_state, _delta);
    }

    public void RefreshSwitchInputType()
    {
    }

    /// <summary>
    /// A vibrations setting of 0 starts no rumble; a stop still goes through. A _time of 0 keeps
    /// the motors running with no timer, until a call with _state false.
    /// </summary>
    public void Rumble(bool _state = true, float _time = 0.1f, float _intensity01Low = 0.123f, float _intensinty01High = 0.234f)
    {
        if (_state && GameSettingData.instance != null && GameSettingData.instance.vibrations == 0)
            return;

        if (gamepadSubscribed != null)
        {
            if (_state == true)
            {
                // With a _time of 0 the timer is left untouched, so a timed stop already pending
                // from an earlier call still fires.
                if (_time != 0)
                {
                    rumbleTimeTarget = _time;
                    rumbleDeltaTime = 0;
                }
                gamepadSubscribed.SetMotorSpeeds(_intensity01Low, _intensinty01High);
            }
            else
            {
                // Stopping also clears any trigger hit, not only the motors.
                SetHapticHit(0, false);
                gamepadSubscribed.SetMotorSpeeds(0, 0);
            }
        }
    }

    public void RefreshInputs()
    {
        device = GetDevice(playerIndex);

        if (device == null)
            return;

        if (inputScheme == null)
            return;

        // Existing pairings are dropped first so the user holds only the newly chosen device.
        inputScheme.user.UnpairDevices();

        // In both branches of GetDevice this second call returns the same device, since the
        // gamepad claimed by the first call is found again.
        InputUser.PerformPairingWithDevice(GetDevice(playerIndex), inputScheme.user);
        inputScheme.user.ActivateControlScheme(GetScheme(playerIndex));

        // On a Steam Deck player 1 is typed DECK regardless of the device name.
        if (playerIndex == Player.PLAYER_INDEX.PLAYER_1 && SteamManager.Initialized && SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck())
        {
            controllerType = GameSettings.CONTROLLER_TYPE.DECK;
            return;
        }

        controllerType = GetTypeByDevice(device);
    }

    public static GameSettings.CONTROLLER_TYPE GetTypeByDevice(InputDevice _device)
    {
        // The checks are case-sensitive and run in order, so any name containing a capital X is
        // typed XBOX before the DualSense test; unmatched names also fall back to XBOX.
        if (_device.name.Contains("X"))
        {
            return GameSettings.CONTROLLER_TYPE.XBOX;
        }
        else if (_device.name.Contains("DualSense"))
        {
            return GameSettings.CONTROLLER_TYPE.PLAYSTATION5;
        }
        else if (_device.name.Contains("DualShock"))
        {
            return GameSettings.CONTROLLER_TYPE.PLAYSTATION4;
        }
        else if (_device.name.Contains("NSW") || _device.name.Contains("Joy"))
        {
            return GameSettings.CONTROLLER_TYPE.SWITCH;
        }
        return GameSettings.CONTROLLER_TYPE.XBOX;
    }

    public string GetAction(PLAYER_ACTION _action)
    {
        // Keyboard users get the bound key text, controller users the lowercased action name, and
        // any other input type gets an empty string.
        switch (inputType)
        {
            case GameSettings.InputType.Keyboard:
                return GetActionKeyText(_action);
            case GameSettings.InputType.Controller:
                return _action.ToString().ToLower();
            default:
                return "";
        }
    }

    public Vector2 GetAxis(PLAYER_ACTION _action)
    {
        if (!inited || device == null)
            return Vector2.zero;

        if (SwitchInputManager.instance != null)
        {
            // On the Switch path, ACCELERATE and DECELERATE are digital, giving 0 or 1 in x.
            switch(_action)
            {
                case PLAYER_ACTION.ROTATE:
                    return SwitchInputManager.instance.GetAxisVectorized(PLAYER_ACTION.ROTATE, playerIndex);
                case PLAYER_ACTION.MOVE:
                    return SwitchInputManager.instance.GetStickAxis(playerIndex, SwitchInput.ANALOG_STICK.LEFT);
                case PLAYER_ACTION.ACCELERATE:
                    return new Vector2(SwitchInputManager.CheckForActionClick(playerIndex, PLAYER_ACTION.ACCELERATE, true) ? 1 : 0, 0);
                case PLAYER_ACTION.RIGHT_AXIS:
                    return SwitchInputManager.instance.GetStickAxis(playerIndex, SwitchInput.ANALOG_STICK.RIGHT);
                case PLAYER_ACTION.DECELERATE:
                    return new Vector2(SwitchInputManager.CheckForActionClick(playerIndex, PLAYER_ACTION.DECELERATE, true) ? 1 : 0, 0);
                default:
                    return Vector2.zero;
            }
        }
        else
        {
            // These action names are written out rather than derived from the enum; acceleration
            // and deceleration read an analog float into x.
            switch(_action)
            {
                case PLAYER_ACTION.ROTATE:
                    return inputScheme.actions["rotate"].ReadValue<Vector2>();
                case PLAYER_ACTION.MOVE:
                    return inputScheme.actions["move"].ReadValue<Vector2>();
                case PLAYER_ACTION.ACCELERATE:
                    return new Vector2(inputScheme.actions["acceleration"].ReadValue<float>(), 0);
                case PLAYER_ACTION.RIGHT_AXIS:
                    return inputScheme.actions["rightAxis"].ReadValue<Vector2>();
                case PLAYER_ACTION.DECELERATE:
                    return new Vector2(inputScheme.actions["deceleration"].ReadValue<float>(), 0);
                default:
                    return Vector2.zero;
            }
        }
    }

    public Vector2Int GetAxisRaw(PLAYER_ACTION _action)
    {
        if (!inited || device == null)
            return Vector2Int.zero;

        if (SwitchInputManager.instance != null)
        {
            switch(_action)
            {
                case PLAYER_ACTION.ROTATE:
                    // Each component is rounded, so a stick at (0.4, 0.7) becomes (0, 1).
                    Vector2 axis = SwitchInputManager.instance.GetAxisVectorized(PLAYER_ACTION.ROTATE, playerIndex);
                    return new Vector2Int(Mathf.RoundToInt(axis.x), Mathf.RoundToInt(axis.y));
                case PLAYER_ACTION.MOVE:
                    axis = SwitchInputManager.instance.GetStickAxis(playerIndex, SwitchInput.ANALOG_STICK.LEFT);
                    return new Vector2Int(Mathf.RoundToInt(axis.x), Mathf.RoundToInt(axis.y));
                case PLAYER_ACTION.ACCELERATE:
                    return new Vector2Int(SwitchInputManager.CheckForActionClick(playerIndex, PLAYER_ACTION.ACCELERATE, true) ? 1 : 0, 0);
                case PLAYER_ACTION.DECELERATE:
                    return new Vector2Int(SwitchInputManager.CheckForActionClick(playerIndex, PLAYER_ACTION.DECELERATE, true) ? 1 : 0, 0);
                default:
                    return Vector2Int.zero;
            }
        }
        else
        {
            // The action is looked up by the lowercased enum name and must carry a Vector2 value.
            Vector2 axis = inputScheme.actions[_action.ToString().ToLower()].ReadValue<Vector2>();
            return new Vector2Int(Mathf.RoundToInt(axis.x), Mathf.RoundToInt(axis.y));
        }
    }

    public bool ListenForClick(PLAYER_ACTION _action = PLAYER_ACTION.INTERACTION)
    {
        if (!inited || device == null)
            return false;

        if (SwitchInputManager.instance != null)
        {
            return SwitchInputManager.CheckForActionClick(playerIndex, _action);
        }
        else
        {
            // WasPressedThisFrame is true only on the frame the press begins, unlike
            // ListenForClickAndHold.
            return inputScheme.actions[_action.ToString().ToLower()].WasPressedThisFrame();
        }
    }

    /// <summary>
    /// Returns an empty array before Init or without a device. Otherwise it checks only the first
    /// 20 enum values and returns NONE when nothing is pressed.
    /// </summary>
    public PLAYER_ACTION[] KeysPressed()
    {
        keysPressed.Clear();

        if (inited && device != null)
        {
            // Values 0 to 19 run from INTERACTION to EMOTE, so SPRINT, RIGHT_AXIS, HANDBRAKE and
            // HOME are never reported.
            for (int i = 0; i < 20; i++)
            {
                if (ListenForClick((PLAYER_ACTION)i))
                    keysPressed.Add((PLAYER_ACTION)i);
            }
            if (keysPressed.Count == 0)
                keysPressed.Add(PLAYER_ACTION.NONE);
        }
        return keysPressed.ToArray();
    }

    public bool ListenForClickAndHold(PLAYER_ACTION _action = PLAYER_ACTION.INTERACTION)
    {
        if (!inited || device == null)
            return false;

        if (SwitchInputManager.instance != null)
        {
            return SwitchInputManager.CheckForActionClick(playerIndex, _action, true);
        }
        else
        {
            // The value is rounded, so a trigger at 0.7 counts as held and one at 0.3 does not.
            return Mathf.RoundToInt(inputScheme.actions[_action.ToString().ToLower()].ReadValue<float>()) == 1;
        }
    }

    string GetScheme(Player.PLAYER_INDEX _playerIndex)
    {
        // Runs after GetDevice inside RefreshInputs, so gamepadSubscribed already reflects this
        // refresh.
        List<Gamepad> gamepads = GetActiveGamepads();

        // With two players joined and no gamepads, the players split the keyboard; with one
        // gamepad, its holder gets Gamepad and the other player gets Keyboard&Mouse. With two or
        // more gamepads, the index rules below decide.
        if (GameManager.m_instance != null && GameSettings.isP2Joined)
        {
            if (gamepads.Count == 0)
            {
                if (_playerIndex == Player.PLAYER_INDEX.PLAYER_1)
                    return "Keyboard&Mouse";
                else
                    return "LeftKeyboard";
            }
            else if (gamepads.Count == 1)
            {
                return gamepadSubscribed != null ? "Gamepad" : "Keyboard&Mouse";
            }
        }

        if (_playerIndex == Player.PLAYER_INDEX.PLAYER_1)
        {
            if (gamepads.Count >= 1)
                return "Gamepad";
            else return "Keyboard&Mouse";
        }
        else
        {
            // Player 2 takes the keyboard and mouse when player 1 has the only gamepad, a gamepad
            // when there are two, and LeftKeyboard when there are none.
            if (gamepads.Count == 1)
                return "Keyboard&Mouse";
            else if (gamepads.Count >= 2)
                return "Gamepad";
            else return "LeftKeyboard";
        }
    }

    string GetActionKeyText(PLAYER_ACTION _action)
    {
        var bindings = inputScheme.actions[_action.ToString().ToLower()].bindings;
        // The first binding in the current control scheme wins; "<Keyboard>/space" becomes
        // "SPACE", while other device paths keep their prefix.
        foreach (InputBinding binding in bindings.ToArray())
        {
            if (binding.groups.Contains(inputScheme.currentControlScheme))
            {
                return binding.effectivePath.Replace("<Keyboard>/", "").ToUpper();
            }
        }

        return "";
    }

    List<Gamepad> GetActiveGamepads()
    {
        List<Gamepad> gamepads = new List<Gamepad>();

        for (int i = 0; i < InputSystem.devices.Count; i++)
        {
            if (InputSystem.devices[i] is Gamepad)
            {
                // The Contains check keeps each gamepad listed once.
                if (!gamepads.Contains((Gamepad)InputSystem.devices[i]))
                {
                    gamepads.Add((Gamepad)InputSystem.devices[i]);
                }
            }
        }

        return gamepads;
    }

    InputDevice GetDevice(Player.PLAYER_INDEX _playerIndex)
    {
        if (!inited) return null;

        List<Gamepad> gamepads = GetActiveGamepads();

        if (GameManager.m_instance != null && GameSettings.isP2Joined)
        {
            // InputSystem.devices[0] is used as the keyboard device whenever no gamepad is
            // claimed.
            if (gamepads.Count == 0)
            {
                inputType = GameSettings.InputType.Keyboard;
                return InputSystem.devices[0];
            }
            else
            {
                // A subscription is kept while its gamepad is still connected; otherwise it is
                // dropped before a new one is searched for.
                if (gamepadSubscribed != null)
                {
                    for (int i = 0; i < gamepads.Count; i++)
                    {
                        if (gamepadSubscribed == gamepads[i])
                        {
                            inputType = GameSettings.InputType.Controller;
                            return gamepadSubscribed;
                        }
                    }
                    gamepadSubscribed = null;
                }

                for (int i = 0; i < gamepads.Count; i++)
                {
                    bool foundEqual = false;

                    // This player's own subscription is null by now, so only other players'
                    // gamepads count as taken.
                    for (int p = 0; p < PlayerManager.ReturnPlayers().Length; p++)
                    {
                        if (PlayerManager.ReturnPlayers()[p].inputManager.gamepadSubscribed == gamepads[i])
                        {
                            foundEqual = true;
                            break;
                        }
                    }

                    if (!foundEqual)
                    {
                        inputType = GameSettings.InputType.Controller;
                        gamepadSubscribed = gamepads[i];
                        return gamepads[i];
                    }
                }
                // Every connected gamepad is already claimed by another player.
                inputType = GameSettings.InputType.Keyboard;
                return InputSystem.devices[0];
            }
        }
        else
        {
            if (_playerIndex == Player.PLAYER_INDEX.PLAYER_1)
            {
                if (gamepads.Count > 0)
                {
                    // Without a joined second player, player 1 always takes the first gamepad and
                    // player 2 takes the second, but only when at least two are connected.
                    gamepadSubscribed = gamepads[0];
                    inputType = GameSettings.InputType.Controller;
                    return gamepads[0];
                }
                else
                {
                    inputType = GameSettings.InputType.Keyboard;
                    return InputSystem.devices[0];
                }
            }
            else
            {
                if (gamepads.Count >= 2)
                {
                    gamepadSubscribed = gamepads[1];
                    inputType = GameSettings.InputType.Controller;
                    return gamepads[1];
                }
                else
                {
                    inputType = GameSettings.InputType.Keyboard;
                    return InputSystem.devices[0];
                }
            }
        }
    }

    void Update()
    {
        if (!inited) return;

        // A timed rumble is stopped once its elapsed time reaches the target, and the target is
        // reset to 0 so it stops only once.
        if (rumbleTimeTarget != 0)
        {
            rumbleDeltaTime += Time.deltaTime;
            if (rumbleDeltaTime >= rumbleTimeTarget)
            {
                rumbleTimeTarget = 0;
                Rumble(false);
            }
        }
    }
}
