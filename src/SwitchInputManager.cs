/*
 * An input hub that keeps one SwitchInput per player and exposes click, axis and stick queries
 * keyed by player index. SetControllers first runs the game manager's device-change handler for
 * UI. It then asks every InputManager in the static players list to refresh its Switch input type,
 * and finally resets the menu input line and controls UI when those singletons exist.
 * GetAxisVectorized builds the rotate vector from the movement axes, adding the rotate axes only
 * when the player's input is not horizontal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class SwitchInputManager : MonoBehaviour
{
    public const int vibrationDeviceCountMax = 2;

    private const string KEYBINDINGS_PATH = "KeybindingsSwitch";

    /// <summary>
    /// Must be assigned before SetControllers is called, since that method iterates it; null
    /// entries are skipped.
    /// </summary>
    public static List<InputManager> players;
    public static SwitchInputManager instance;

    private SwitchInput m_p1Input = new SwitchInput { playerIndex = Player.PLAYER_INDEX.PLAYER_1 };
    private SwitchInput m_p2Input = new SwitchInput { playerIndex = Player.PLAYER_INDEX.PLAYER_2 };
    private SwitchControllerMaps controllerMapping;

    private bool isAppletShown;
    private float switchDeviceChangeDeltaApplet;

    public static void Init()
    {
    }

    public void SetControllers()
    {
        // Passing a null device with Reconnected reuses the existing device-change handler to
        // refresh the UI.
        if (GameManager.m_instance != null)
            GameManager.m_instance.OnDeviceChange(null, InputDeviceChange.Reconnected); //UI

        RefreshInputsSpritesheets();

        if (ControllerInputLineMainMenu.instance != null)
        {
            ControllerInputLineMainMenu.instance.Reset();
        }

        if (ControlsUI.instance != null)
            ControlsUI.instance.SetControlType();
    }

    private void RefreshInputsSpritesheets()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                players[i].RefreshSwitchInputType();
            }
        }
    }

    public static bool CheckForActionClick(Player.PLAYER_INDEX _pIndex = Player.PLAYER_INDEX.PLAYER_1, InputManager.PLAYER_ACTION _action = InputManager.PLAYER_ACTION.INTERACTION, bool _isHold = false)
    {
        return false;
    }

    public int GetAxis(InputManager.PLAYER_ACTION _negativeAction, InputManager.PLAYER_ACTION _positiveAction, Player.PLAYER_INDEX _pIndex)
    {
        return 0;
    }

    /// <summary>
    /// Only ROTATE produces a vector. Movement and rotate axes are added together without clamping,
    /// so each component is the plain sum of the GetAxis results.
    /// </summary>
    public Vector2 GetAxisVectorized(InputManager.PLAYER_ACTION _action, Player.PLAYER_INDEX _pIndex)
    {
        if (_action == InputManager.PLAYER_ACTION.ROTATE)
        {
            int x = GetAxis(InputManager.PLAYER_ACTION.GO_LEFT, InputManager.PLAYER_ACTION.GO_RIGHT, _pIndex);
            int y = GetAxis(InputManager.PLAYER_ACTION.GO_DOWN, InputManager.PLAYER_ACTION.GO_UP, _pIndex);

            if (!GetInputByPlayerIndex(_pIndex).isHorizontal)
            {
                x += GetAxis(InputManager.PLAYER_ACTION.ROTATE_LEFT, InputManager.PLAYER_ACTION.ROTATE_RIGHT, _pIndex);
                y += GetAxis(InputManager.PLAYER_ACTION.ROTATE_DOWN, InputManager.PLAYER_ACTION.ROTATE_UP, _pIndex);
            }

            return new Vector2(x, y);
        }
        else
        {
            return Vector2.zero;
        }
    }

    public Vector2 GetStickAxis(Player.PLAYER_INDEX _pIndex, SwitchInput.ANALOG_STICK _stick)
    {
        return Vector2.zero;
    }

    /// <summary>
    /// Any index other than PLAYER_2 falls back to player 1's input, so callers always get a
    /// non-null SwitchInput.
    /// </summary>
    public SwitchInput GetInputByPlayerIndex(Player.PLAYER_INDEX _pIndex)
    {
        switch (_pIndex)
        {
            case Player.PLAYER_INDEX.PLAYER_1:
                return m_p1Input;
            case Player.PLAYER_INDEX.PLAYER_2:
                return m_p2Input;
            default:
                return m_p1Input;
        }
    }

    public bool CheckIfTwoAvailable()
    {
        return false;
    }

}
