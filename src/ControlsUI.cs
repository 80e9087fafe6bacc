/*
 * Shows the controls screen that matches how one or two players are playing: keyboard only,
 * keyboard with a gamepad, or gamepads only. Each pad type has its own picture. OnEnable calls
 * SetControlType, which first hides every panel. It then finds the players' InputManagers, from
 * the inspector in the main menu or from PlayerManager otherwise, classifies them with
 * GetControlsType and turns on the matching panels. SetControlType also stores player one's input
 * in inputCurrent. Update reads inputCurrent every frame to follow two cheat sequences that open a
 * TwoOptionPopUp. In the main menu, Update also returns to the settings screen when either player
 * presses pause or cancel.
 */
using UnityEngine;
using TMPro;
using Steamworks;
using System.Collections.Generic;
using System.Linq;

public class ControlsUI : MonoBehaviour
{
    public enum CONTROL_TYPE
    {
        KEYBOARD,
        KEYBOARD_CONTROLLER,
        CONTROLLER
    }

    /// <summary>
    /// Points at whichever ControlsUI last ran SetControlType.
    /// </summary>
    public static ControlsUI instance;

    [SerializeField] private TextMeshProUGUI controlsTab;
    [SerializeField] private GameObject bothKeyboard;
    [SerializeField] private GameObject combined;
    [SerializeField] private GameObject p2Keyboard;
    [SerializeField] private GameObject p2Joystick;
    [SerializeField] private GameObject backBtn;
    //array used for staying on a controller input mapping 
    [SerializeField] private GameObject[] p1Controllers;
    [SerializeField] private GameObject[] p2Controllers;
    [SerializeField] private GameObject p2keyboardCombined;
    [SerializeField] private GameObject deckCont;
    [SerializeField] private GameObject xboxCont;
    [SerializeField] private GameObject playstationCont;
    [SerializeField] private GameObject playstation4Cont;

    [Header("ASSIGN ONLY IN MAIN MENU")]
    [SerializeField] private InputManager p1Input;
    [SerializeField] private InputManager p2Input;
    [SerializeField] private GameObject mainCont;
    [SerializeField] private GameObject switchCont;
    [SerializeField] private TwoOptionPopUp twoOptionPopUp;

    /// <summary>
    /// Each list must hold at least one action, because CheatCodes indexes the list at the current
    /// step without a bounds check.
    /// </summary>
    [SerializeField] private List<InputManager.PLAYER_ACTION> developmentModeCheatCode;
    [SerializeField] private List<InputManager.PLAYER_ACTION> skipStageCheatCode;

    /// <summary>
    /// Counts how many steps of each sequence have been matched so far. The count returns to 0
    /// after a full match or after a wrong key.
    /// </summary>
    private int skipStageCheatCodeIndex = 0;
    private int devModeCheatCodeIndex = 0;
    private InputManager inputCurrent;

    private void OnEnable()
    {
        SetControlType();
    }

    public void SetControlType()
    {
        instance = this;

        Destroy(switchCont);
        // Every branch below turns on only what it needs, so any panel that a branch does not
        // mention stays hidden.
        DisableAll();
        controlsTab.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[6];

        InputManager _playerOneInput;
        InputManager _playerTwoInput = null;

        if(p1Input == null && p2Input == null)
        {
            // Player one is required in this path. Player two is read only when exactly two
            // players exist, otherwise player two stays null.
            Player[] _players = PlayerManager.ReturnPlayers();
            _playerOneInput = _players[0].inputManager;
            if(_players.Length == 2)
            {
                _playerTwoInput = _players[1].inputManager;
            }
        }
        else
        {
            _playerOneInput = p1Input;
            _playerTwoInput = p2Input;
        }

        CONTROL_TYPE _controlsType = GetControlsType(_playerOneInput, _playerTwoInput);
        this.inputCurrent = _playerOneInput;

        // The Deck check reads the inspector fields, not the inputs resolved above, so it can only
        // apply in the main menu. Returning here also skips the back-button step, so the back
        // button stays hidden.
        if (IsSteamDeckLayout())
        {
            return;
        }
        switch (_controlsType)
        {
            case CONTROL_TYPE.KEYBOARD:
                bothKeyboard.SetActive(true);
                combined.SetActive(false);
                p2keyboardCombined.SetActive(false);
                p2Keyboard.SetActive(true);
                break;
            case CONTROL_TYPE.KEYBOARD_CONTROLLER:
                // Player one on the keyboard beside player two's pad: the keyboard map and player
                // two's pad.
                if (_playerOneInput.inputType == GameSettings.InputType.Keyboard)
                {
                    SetController(Player.PLAYER_INDEX.PLAYER_2, _playerTwoInput.controllerType);
                    bothKeyboard.SetActive(true);
                    p2Joystick.SetActive(true);
                    break;
                }
                // Player one is on a pad, so the combined view is shown with player one's pad
                // slot.
                SetController(Player.PLAYER_INDEX.PLAYER_1, _playerOneInput.controllerType);
                backBtn.SetActive(false);
                bothKeyboard.SetActive(false);
                p2Keyboard.SetActive(_playerTwoInput != null);//make sure they are players
                p2Joystick.SetActive(false);
                p2keyboardCombined.SetActive(true);
                combined.SetActive(true);
                break;
            case CONTROL_TYPE.CONTROLLER:
                // With two pads, each player's pad picture is shown in the combined view.
                // Otherwise player one gets a full-size picture chosen by pad type, and any other
                // pad type leaves all four pictures hidden.
                if (_playerTwoInput != null)
                {
                    SetController(Player.PLAYER_INDEX.PLAYER_1, _playerOneInput.controllerType);
                    SetController(Player.PLAYER_INDEX.PLAYER_2, _playerTwoInput.controllerType);
                    p2Joystick.SetActive(true);
                    combined.SetActive(true);
                    xboxCont.SetActive(false);
                    playstationCont.SetActive(false);
                    playstation4Cont.SetActive(false);
                }
                else
                {
                    //player 1 joystick
                    switch (_playerOneInput.controllerType)
                    {
                        case GameSettings.CONTROLLER_TYPE.XBOX:
                            xboxCont.SetActive(true);
                            playstationCont.SetActive(false);
                            playstation4Cont.SetActive(false);
                            deckCont.SetActive(false);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                            playstationCont.SetActive(true);
                            playstation4Cont.SetActive(false);
                            xboxCont.SetActive(false);
                            deckCont.SetActive(false);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                            playstation4Cont.SetActive(true);
                            playstationCont.SetActive(false);
                            xboxCont.SetActive(false);
                            deckCont.SetActive(false);
                            break;
                        case GameSettings.CONTROLLER_TYPE.DECK:
                            playstation4Cont.SetActive(false);
                            playstationCont.SetActive(false);
                            xboxCont.SetActive(false);
                            deckCont.SetActive(true);
                            break;
                    }
                }
                bothKeyboard.SetActive(false);
                p2keyboardCombined.SetActive(false);
                p2Keyboard.SetActive(false);
                break;
        }

        //check if the cancel button should be active or not
        if(backBtn != null && gameObject.activeInHierarchy)
        {
            // The back button shows only for the keyboard layout. When this object is not active
            // in the hierarchy, the button stays hidden from DisableAll.
            backBtn.gameObject.SetActive(_controlsType == CONTROL_TYPE.KEYBOARD);
        }
    }

    /// <summary>
    /// Player one must not be null, because its inputType is read first. For example, a pad with no
    /// second player gives CONTROLLER, a keyboard with no second player gives KEYBOARD, and a
    /// keyboard with a pad gives KEYBOARD_CONTROLLER, as does any pairing the two checks do not
    /// match.
    /// </summary>
    public static CONTROL_TYPE GetControlsType(InputManager _inputManagerP1, InputManager _inputManagerP2)
    {
        if(_inputManagerP1.inputType == GameSettings.InputType.Controller)
        {
            if(_inputManagerP2 == null || _inputManagerP2.inputType == GameSettings.InputType.Controller)
            {
                return CONTROL_TYPE.CONTROLLER;
            }
        }

        if (_inputManagerP1.inputType == GameSettings.InputType.Keyboard)
        {
            if (_inputManagerP2 == null || _inputManagerP2.inputType == GameSettings.InputType.Keyboard)
            {
                return CONTROL_TYPE.KEYBOARD;
            }
        }

        return CONTROL_TYPE.KEYBOARD_CONTROLLER;
    }

    /// <summary>
    /// backBtn and every panel field are used here without a null check, so each of them must be
    /// assigned in the inspector.
    /// </summary>
    private void DisableAll()
    {
        backBtn.SetActive(false);
        bothKeyboard.SetActive(false);
        p2Keyboard.SetActive(false);
        p2Joystick.SetActive(false);
        p2keyboardCombined.SetActive(false);
        combined.SetActive(false);
        playstation4Cont.SetActive(false);
        playstationCont.SetActive(false);
        xboxCont.SetActive(false);
        deckCont.SetActive(false);
    }

    private bool IsSteamDeckLayout()
    {
        // Check if SteamManager is initialized and the Steam Deck is detected
        if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck())
        {
            // At this point, Steam is being played on a Steam Deck
            if (p1Input != null && p1Input.inputType == GameSettings.InputType.Controller)
            {
                if (p2Input != null && p2Input.inputType == GameSettings.InputType.Keyboard)
                {
                    combined.SetActive(false);
                    bothKeyboard.SetActive(false);
                    p2keyboardCombined.SetActive(false);
                    p2Keyboard.SetActive(false);
                    playstation4Cont.SetActive(false);
                    playstationCont.SetActive(false);
                    xboxCont.SetActive(false);
                    deckCont.SetActive(true);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns on the slot in the player's array whose index equals the pad type's numeric value and
    /// turns off every other slot. A DECK pad also turns on slot 3, so the array must be long
    /// enough for every pad type used.
    /// </summary>
    private void SetController(Player.PLAYER_INDEX _playerIndex, GameSettings.CONTROLLER_TYPE _controllerType)
    {
        GameObject[] _playerControllers;
        if (_playerIndex == Player.PLAYER_INDEX.PLAYER_1)
        {
            _playerControllers = p1Controllers;
        }
        else
        {
            _playerControllers = p2Controllers;
        }

        for (int i = 0; i < _playerControllers.Length; i++)
        {
            if(i == (int)_controllerType || (_controllerType == GameSettings.CONTROLLER_TYPE.DECK && i == 3))
            {
                _playerControllers[i].SetActive(true);
            }
            else
            {
                _playerControllers[i].SetActive(false);
            }
        }
    }

    private void CheatCodes()
    {
        // The sequence moves forward one step on any frame whose pressed keys include the next
        // expected action. It goes back to the start on a frame with other keys and no NONE, and
        // keeps its place on a frame that contains NONE. For example, with a code of [A, B],
        // pressing A moves to step 1, and pressing B on a later frame completes it, shows the
        // popup and resets the count to 0.
        InputManager.PLAYER_ACTION[] _keysPressed = inputCurrent.KeysPressed();

        //first check for dev mode
        if (_keysPressed.Contains(developmentModeCheatCode[devModeCheatCodeIndex]))
        {
            devModeCheatCodeIndex++;

            if (developmentModeCheatCode.Count == devModeCheatCodeIndex)
            {
                if (twoOptionPopUp != null)
                {
                    twoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.DEV_MODE);
                }
                devModeCheatCodeIndex = 0;
            }
        }
        else if(!_keysPressed.Contains(InputManager.PLAYER_ACTION.NONE))//reset the index if any other keys are pressed
        {
            devModeCheatCodeIndex = 0;
        }

        // The dev-mode code is checked everywhere. The skip-stage code is only checked while a
        // GameManager instance exists.
        if (GameManager.m_instance == null)
        {
            return;
        }

        //then check for skip stage
        if (_keysPressed.Contains(skipStageCheatCode[skipStageCheatCodeIndex]))
        {
            skipStageCheatCodeIndex++;

            if (skipStageCheatCode.Count == skipStageCheatCodeIndex)
            {
                if (twoOptionPopUp != null)
                {
                    twoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.SKIP_STAGE);
                }
                skipStageCheatCodeIndex = 0;
            }
        }
        else if (!_keysPressed.Contains(InputManager.PLAYER_ACTION.NONE))//reset the index if any other keys are pressed
        {
            skipStageCheatCodeIndex = 0;
        }
    }

    private void Update()
    {
        // The codes are read from inputCurrent, which SetControlType sets whenever the screen opens.
        CheatCodes();

        // Without a main-menu controller, only the cheat codes run.
        if (MainMenuUIController.instance == null)
        {
            return;
        }

        //if on controls menu listen to player input for back
        if (p1Input != null)
        {
            // Either player pressing pause or cancel returns to the settings screen. The two
            // players are checked separately, so both can fire in the same frame.
            if(p1Input.ListenForClick(InputManager.PLAYER_ACTION.PAUSE) || p1Input.ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
            {
                MainMenuUIController.instance.SetSettingsScreen();
            }
        }

        if (p2Input != null)
        {
            if (p2Input.ListenForClick(InputManager.PLAYER_ACTION.PAUSE) || p2Input.ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
            {
                MainMenuUIController.instance.SetSettingsScreen();
            }
        }
    }
}
