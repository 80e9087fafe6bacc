/*
 * Picks which control-mapping graphics to show for one or two players. SetInputTypeActive first
 * hides every mapping object. It then takes input managers either from PlayerManager's players or
 * from an assigned customInput, and asks ControlsUI for the combined control type. From that it
 * turns on keyboard or controller-brand objects for player 1 and, when present, player 2. Start
 * hides the player 2 container when no second player has joined, runs the selection once, and then
 * stores the component in the static instance.
 */
using UnityEngine;

public class FirstLevelControlMapping : MonoBehaviour
{
    /// <summary>
    /// When assigned, this replaces the real players as the input source, and only player 1
    /// mappings can be shown.
    /// </summary>
    [SerializeField] private InputManager customInput;
    [SerializeField] private GameObject keyboardMappingP1;
    [SerializeField] private GameObject controllerMappingP1PS;
    [SerializeField] private GameObject controllerMappingP1XBOX;
    [SerializeField] private GameObject controllerMappingP1PS4;
    /// <summary>
    /// Hidden in Start when GameSettings reports no second player; a null value is tolerated.
    /// </summary>
    [SerializeField] private GameObject p2Cont; // Mapping context that also includes p2 mappings
    [SerializeField] private GameObject keyboardMappingP2WASD;
    [SerializeField] private GameObject keyboardMappingP2ARROWS;
    [SerializeField] private GameObject controllerMappingP2PS;
    [SerializeField] private GameObject controllerMappingP2PS4;
    [SerializeField] private GameObject controllerMappingP2XBOX;
    [SerializeField] private GameObject deck;
    [SerializeField] private GameObject p1DualSwitch;
    [SerializeField] private GameObject p2DualSwitch;
    [SerializeField] private GameObject p1RightJoy;
    [SerializeField] private GameObject p1LeftJoy;
    [SerializeField] private GameObject p2RightJoy;
    [SerializeField] private GameObject p2LeftJoy;

    /// <summary>
    /// Set only after the first SetInputTypeActive in Start, so it is null before Start runs.
    /// </summary>
    public static FirstLevelControlMapping instance { get; protected set; }

    private void Start()
    {
        if (!GameSettings.isP2Joined && p2Cont != null)
        {
            p2Cont.SetActive(false);

        }
        SetInputTypeActive();
        instance = this;
    }
    /// <summary>
    /// Changes the UI according to the different input types.
    /// UI changes depend wether player 2 is joined and which player 1 input
    /// and p2 input are in use.
    /// </summary>
    public void SetInputTypeActive()
    {
        // Hiding everything first means each call shows only the current inputs' mappings.
        // Switching player 1 from keyboard to an Xbox pad, for example, leaves keyboardMappingP1
        // off.
        DisableAll();

        InputManager tempPlayer1;
        InputManager tempPlayer2;
        if (customInput == null)
        {
            Player[] m_players = PlayerManager.ReturnPlayers();
            // With no players the method ends here, and because DisableAll has already run, no
            // mapping stays visible.
            if (m_players.Length == 0)
            {
                return;
            }

            tempPlayer1 = m_players[0].inputManager;
            tempPlayer2 = null;
            // Only a count of exactly two gives a player 2 input; any other count leaves it null.
            if (m_players.Length == 2)
            {
                tempPlayer2 = m_players[1].inputManager;
            }
        }
        else
        {
            tempPlayer1 = customInput;
            // The custom input is initialised as player 1 each time this runs.
            tempPlayer1.Init(Player.PLAYER_INDEX.PLAYER_1);
            tempPlayer2 = null;
        }

        // Gets the control type by the two inputmanager input types
        ControlsUI.CONTROL_TYPE p_type = ControlsUI.GetControlsType(tempPlayer1, tempPlayer2);
        switch (p_type)
        {
            case ControlsUI.CONTROL_TYPE.KEYBOARD:
                // Sets the player 1 Keyboard mapping
                keyboardMappingP1.SetActive(true);
                if (tempPlayer2 != null) // If player 2 input valid, adjust the player 2 keyboard mapping and enable
                {
                    // In the all-keyboard case player 2 gets the arrow-key layout, while the mixed
                    // case below uses the WASD one.
                    SetObjectActive(true, keyboardMappingP2ARROWS);
                }
                break;
            case ControlsUI.CONTROL_TYPE.CONTROLLER:
                // A controller type without a case here shows nothing for player 1. DECK is
                // matched only in this block.
                switch (tempPlayer1.controllerType) // Select the type of the controller in use
                {
                    case GameSettings.CONTROLLER_TYPE.XBOX:
                        SetObjectActive(true, controllerMappingP1XBOX);
                        break;
                    case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                        SetObjectActive(true, controllerMappingP1PS);
                        break;
                    case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                        SetObjectActive(true, controllerMappingP1PS4);
                        break;
                    case GameSettings.CONTROLLER_TYPE.SWITCH:
                        SetObjectActive(true, p1DualSwitch);
                        break;
                    case GameSettings.CONTROLLER_TYPE.DECK:
                        SetObjectActive(true, deck);
                        break;
                }
                if (tempPlayer2 != null)
                {
                    // Player 2 has no DECK case, so a deck controller as player 2 shows no
                    // mapping.
                    switch (tempPlayer2.controllerType)
                    {
                        case GameSettings.CONTROLLER_TYPE.XBOX:
                            SetObjectActive(true, controllerMappingP2XBOX);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                            SetObjectActive(true, controllerMappingP2PS);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                            SetObjectActive(true, controllerMappingP2PS4);
                            break;
                        case GameSettings.CONTROLLER_TYPE.SWITCH:
                            SetObjectActive(true, p2DualSwitch);
                            break;
                    }
                }
                break;
            case ControlsUI.CONTROL_TYPE.KEYBOARD_CONTROLLER: // A mixed type of controlls
                // Each player is checked separately. With player 1 on keyboard and player 2 on a
                // PlayStation 5 pad, this case turns on keyboardMappingP1 and
                // controllerMappingP2PS.
                if (tempPlayer1.inputType == GameSettings.InputType.Keyboard) //Player 1
                {
                    SetObjectActive(true, keyboardMappingP1);
                }
                else
                {
                    switch (tempPlayer1.controllerType)
                    {
                        case GameSettings.CONTROLLER_TYPE.XBOX:
                            SetObjectActive(true, controllerMappingP1XBOX);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                            SetObjectActive(true, controllerMappingP1PS);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                            SetObjectActive(true, controllerMappingP1PS4);
                            break;
                        case GameSettings.CONTROLLER_TYPE.SWITCH:
                            SetObjectActive(true, p1DualSwitch);
                            break;

                    }
                }
                // tempPlayer2 is read without a null check, so this case relies on a second input
                // being present.
                if (tempPlayer2.inputType == GameSettings.InputType.Keyboard)  //Player 2
                {
                    SetObjectActive(true, keyboardMappingP2WASD);
                }
                else
                {
                    switch (tempPlayer2.controllerType)
                    {
                        case GameSettings.CONTROLLER_TYPE.XBOX:
                            SetObjectActive(true, controllerMappingP2XBOX);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                            SetObjectActive(true, controllerMappingP2PS);
                            break;
                        case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                            SetObjectActive(true, controllerMappingP2PS4);
                            break;
                        case GameSettings.CONTROLLER_TYPE.SWITCH:
                            SetObjectActive(true, p2DualSwitch);
                            break;
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Disables all the available control mapping UI elements
    /// </summary>
    private void DisableAll()
    {
        // The joystick objects are not in this list, so their active state is left as it was.
        SetObjectActive(false, controllerMappingP1PS);
        SetObjectActive(false, controllerMappingP1PS4);
        SetObjectActive(false, keyboardMappingP1);
        SetObjectActive(false, controllerMappingP1XBOX);
        SetObjectActive(false, keyboardMappingP2WASD);
        SetObjectActive(false, keyboardMappingP2ARROWS);
        SetObjectActive(false, controllerMappingP2PS);
        SetObjectActive(false, controllerMappingP2PS4);
        SetObjectActive(false, controllerMappingP2XBOX);
        SetObjectActive(false, deck);
        SetObjectActive(false, p1DualSwitch);
        SetObjectActive(false, p2DualSwitch);
    }
    /// <summary>
    /// Checks for null and sets the object active
    /// </summary>
    /// <param name="_isActive">Whether the object to be active or not</param>
    /// <param name="_object">The object to be configured</param>
    private void SetObjectActive(bool _isActive, GameObject _object)
    {
        // Unassigned mapping objects are skipped, so those fields may stay empty in the inspector.
        if (_object == null)
        {
            return;
        }
        _object.SetActive(_isActive);
    }
    private void InitSwitchMapping()
    {

    }
}
