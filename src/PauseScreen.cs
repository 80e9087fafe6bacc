/*
 * Runs the in-game pause menu as a single static-instance component. Update polls every player's
 * InputManager and opens the menu on a PAUSE click, but only while the level is idle and no dialog
 * is showing. SetGamePauseState switches music, player input, conveyors, player animation speed
 * and the level state together, raises the pause and unpause delegates, and on close runs and then
 * clears the one-shot actions queued through AddActionAfterPausePopOff. pauseState chooses which
 * input branch Update runs: the main list moves between the buttons wired in SetupPause, while the
 * settings and controls screens send PAUSE or CANCEL to a back button that each screen rewires to
 * step back one level.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using FMODUnity;
using Steamworks;

public class PauseScreen : MonoBehaviour
{
    /// <summary>
    /// Seconds of menu input ignored after opening the menu or activating a button; Update adds
    /// deltaTime until this is reached.
    /// </summary>
    private const float ACTION_COOLDOWN_TIME = 0.2f;

    public delegate void CustomOnPauseOff();
    public delegate void OnGamePauseOn();
    /// <summary>
    /// Multicast delegate raised on pausing; the static Add/Remove methods reach it through
    /// instance, so they need a PauseScreen whose Awake has already run.
    /// </summary>
    private OnGamePauseOn OnGamePauseEvent;
    public delegate void OnGamePauseOff();
    private OnGamePauseOff OnGamePauseOffEvent;

    /// <summary>
    /// Filled by AddActionAfterPausePopOff, run in insertion order on the next unpause and then
    /// cleared, so each action runs at most once.
    /// </summary>
    private List<CustomOnPauseOff> CustomOnPauseOffActions;

    private Animator m_animator;
    private bool isOnActionCooldown = false;
    private float actionCooldownDelta = 0.0f;

    [SerializeField] private TextMeshProUGUI m_pauseText;

    /// <summary>
    /// Menu buttons; SetupPause assigns indices 0 to 4 as resume, settings, restart, restart from
    /// checkpoint and exit.
    /// </summary>
    [SerializeField] private ButtonSelection[] m_pauseSections;

    [SerializeField] private TwoOptionPopUp m_twoOptionPopUp;

    /// <summary>
    /// On a Steam Deck, Awake points this at the console settings screen, so all later SetActive
    /// calls use that variant.
    /// </summary>
    [SerializeField] private MenuUIObject m_settingsScreen;
    [SerializeField] private MenuUIObject m_settingsConsoleScreen;
    [SerializeField] private MenuUIObject m_controlsScreen;

    
    /// <summary>
    /// The onClick listener is replaced by whichever sub-screen opened last, so invoking it steps
    /// back one level.
    /// </summary>
    [SerializeField] private ButtonSelection m_backBtn;
    [SerializeField] private GameObject m_pauseTable;

    [SerializeField] private ControlsUI m_controlsUI;

    [SerializeField] private ControllerInputLineMainMenu m_inputLine;

    [SerializeField] private StudioEventEmitter musicEmitter;
    [SerializeField] private EventReference popIn;
    [SerializeField] private EventReference popOut;

    /// <summary>
    /// Assigned in Awake; if several PauseScreens exist, the last one to wake is the one the static
    /// methods use.
    /// </summary>
    private static PauseScreen instance;

    public bool isPaused { get; protected set; } = false;

    /// <summary>
    /// canClick and inputCD throttle stick navigation: after a move, inputCD counts up and canClick
    /// returns only after more than 0.1 s with the axes back at neutral.
    /// </summary>
    private bool canClick;
    private float inputCD;

    /// <summary>
    /// Input managers of every player, gathered in SetupPause; Update does nothing while this is
    /// null.
    /// </summary>
    private InputManager[] inputs;

    /// <summary>
    /// First player's input manager; Start assigns it, and its input type decides whether the
    /// settings screen shows the back button.
    /// </summary>
    private InputManager inputMgr; 

    /// <summary>
    /// DISABLED means normal gameplay; SETTINGS and CONTROLS both fall to the default branch in
    /// Update.
    /// </summary>
    private enum PAUSE_STATE
    {
        DISABLED,
        INTERACTABLE,
        SETTINGS,
        CONTROLS
    }
    private PAUSE_STATE pauseState = PAUSE_STATE.DISABLED;

    /// <summary>
    /// Index into m_pauseSections of the highlighted button.
    /// </summary>
    private int selectedItem = 0;

    private void Awake()
    {
        instance = this;
        CustomOnPauseOffActions = new();

        m_animator = GetComponent<Animator>();

        // The button table stays hidden until the game is paused.
        m_pauseTable.SetActive(false);

        if(SteamManager.Initialized)
        {
            if (SteamUtils.IsSteamRunningOnSteamDeck())
            {
                Destroy(m_settingsScreen);
                m_settingsScreen = m_settingsConsoleScreen;
            }
        }

        // Runs SetupPause after the settings screen swap, and collects only the players
        // PlayerManager reports at this point.
        SetupPause();
    }



    /// <summary>
    /// The list is not cleared when the game pauses, so an action added while paused runs when that
    /// pause closes.
    /// </summary>
    public void AddActionAfterPausePopOff(CustomOnPauseOff _onPauseOff)
    {
        
        CustomOnPauseOffActions.Add(_onPauseOff);
    }

    public static void AddEventToGamePause(OnGamePauseOn _event)
    {
        instance.OnGamePauseEvent += _event;
    }
    public static void AddEventToGamePauseOff(OnGamePauseOff _event)
    {
        instance.OnGamePauseOffEvent += _event;
    }

    public static void RemoveEventToGamePause(OnGamePauseOn _event)
    {
        instance.OnGamePauseEvent -= _event;
    }

    public static void RemoveEventToGamePauseOff(OnGamePauseOff _event)
    {
        instance.OnGamePauseOffEvent -= _event;
    }

    private void Start()
    {
        // Assumes at least one player exists by Start.
        inputMgr = PlayerManager.ReturnPlayers()[0].inputManager;

        ButtonSelection.SelectButtonFromGroupByIndex(m_pauseSections, 0, -1);
        selectedItem = 0;
    }

    public ControlsUI GetControlsUI() { return m_controlsUI; }

    /// <summary>
    /// Opens the menu with true and closes it with false; both directions update the music, input,
    /// conveyors and animators together.
    /// </summary>
    public void SetGamePauseState(bool _pause)
    {
        GameManager.m_instance.SetGameplayMusicPaused(_pause);

        m_animator.SetBool("Enabled", _pause);

        // Inverse of the gameplay music call, so the menu music plays only while the game is
        // paused.
        musicEmitter.EventInstance.setPaused(!_pause);

        GameManager.enablePlayerInput = !_pause;

        if (_pause)
        {
            PlayerManager.RefreshPlayersInputs();
            if (OnGamePauseEvent != null)
                OnGamePauseEvent();

            // Play is called only if the emitter is not already playing, so reopening resumes the
            // paused instance instead of starting it again.
            if (!musicEmitter.IsPlaying())
                musicEmitter.Play();

            RuntimeManager.PlayOneShot(popIn);

            m_pauseTable.SetActive(true);

            pauseState = PAUSE_STATE.INTERACTABLE; 
            isPaused = true;
            // Moving to last sibling draws the menu above other UI under the same parent.
            transform.SetAsLastSibling();
            // Pause Level
            GameManager.ReturnCurrentLevelStage().SetAllConveyorsPaused(true);


            // Blocks menu input for ACTION_COOLDOWN_TIME right after opening.
            isOnActionCooldown = true;

            // Setting PAUSED stops the DISABLED branch in Update from opening the menu again.
            GameManager.m_instance.levelState = GameManager.LEVEL_STATE.PAUSED;
        }
        else
        {
            if(OnGamePauseOffEvent != null)
                OnGamePauseOffEvent();

            RuntimeManager.PlayOneShot(popOut);
            
            m_pauseTable.SetActive(false);

            pauseState = PAUSE_STATE.DISABLED;
            isPaused = false;
            // Unpause Level
            GameManager.ReturnCurrentLevelStage().SetAllConveyorsPaused(false);

            for (int i = 0; i < CustomOnPauseOffActions.Count; i++)
            {
                CustomOnPauseOffActions[i]();
            }
            CustomOnPauseOffActions.Clear();


            // Returning to IDLE lets the DISABLED branch open the menu again.
            GameManager.m_instance.levelState = GameManager.LEVEL_STATE.IDLE;
            // Moves the highlight back to the first button, the resume button, so the next pause
            // starts there.
            ButtonSelection.SelectButtonFromGroupByIndex(m_pauseSections, 0, selectedItem);
            selectedItem = 0;

        }

        if(GameManager.m_instance != null)
        {
            for(int i = 0; i < PlayerManager.ReturnPlayers().Length; i ++)
            {
                // Speed 0 freezes each player's animation while paused; 1 restores normal speed.
                PlayerManager.ReturnPlayers()[i].GetAnimator().speed = _pause ? 0 : 1;
            } 
        }

        // The input hint line follows the pause state, and its back hint stays off on the main
        // list.
        m_inputLine.TryToSetActive(_pause);
        m_inputLine.BackBtnSetActive(false);
    }


    public void StopMusic()
    {
        musicEmitter.Stop();
        // Clears the paused flag so a later Play does not start on a paused instance.
        musicEmitter.EventInstance.setPaused(false);
    }

    /// <summary>
    /// Reached from the settings button and from the controls screen's back button; the main table
    /// is hidden while the settings screen is shown.
    /// </summary>
    public void SetSettingsTableActive()
    {
        if (inputMgr != null)
        {
            // The back button is shown only for controller input.
            if (inputMgr.inputType == GameSettings.InputType.Controller)
                m_backBtn.gameObject.SetActive(true);
        }
        m_pauseText.enabled = false;
        m_inputLine.BackBtnSetActive(true);

        m_pauseTable.SetActive(false);

        // isPaused stays true on the sub-screens, even though pauseState leaves INTERACTABLE.
        isPaused = true;

        pauseState = PAUSE_STATE.SETTINGS;

        // Return method for back button
        m_backBtn.GetBtn().onClick.RemoveAllListeners();
        m_backBtn.GetBtn().onClick.AddListener(()=> {
            ReturnToPauseFromSettings();
        });

        m_settingsScreen.SetActive(true);
        m_controlsScreen.SetActive(false);
    }

    public static PauseScreen GetInstance()
    {
        return instance;
    }

    // Added as the controls screen exists, which makes the return method odd to handle
    public void SetControlsTableActive()
    {
        // Back from controls calls SetSettingsTableActive, which rewires back again to return to
        // the pause list, forming a two-step chain.
        m_inputLine.BackBtnSetActive(true);

        // Make the Controls Structure
        pauseState = PAUSE_STATE.CONTROLS;

        isPaused = true;

        m_pauseText.enabled = false;

        // Return method for back button
        m_backBtn.GetBtn().onClick.RemoveAllListeners();
        m_backBtn.GetBtn().onClick.AddListener(()=> {
            SetSettingsTableActive();
        });

        m_settingsScreen.SetActive(false);
        m_controlsScreen.SetActive(true);
    }

    public void SelectButtonSelectedByIndex(int _index)
    {
        // Updates the highlight and selectedItem together so stick navigation continues from the
        // chosen button.
        ButtonSelection.SelectButtonFromGroupByIndex(m_pauseSections, _index, selectedItem);
        selectedItem = _index;
    }

    private void ReturnToPauseFromSettings()
    {
        // SetupPause resets pauseState to DISABLED, so pauseState must be set to INTERACTABLE at
        // the end of this method and not before.
        SetupPause();

        SettingsScreen.SetSettingsSelection();

        m_pauseText.enabled = true;
        m_pauseTable.SetActive(true);
        m_inputLine.BackBtnSetActive(false);

        m_backBtn.gameObject.SetActive(false);

        m_settingsScreen.SetActive(false);
        m_controlsScreen.SetActive(false);

        pauseState = PAUSE_STATE.INTERACTABLE;
    }
    /// <summary>
    /// Rebuilds the player input list and each button's label and click action from the language
    /// arrays; calling it again replaces the earlier setup.
    /// </summary>
    private void SetupPause()
    {
        pauseState = PAUSE_STATE.DISABLED;



        // Get a list of all the inputs from all of the players
        this.inputs = new InputManager[PlayerManager.ReturnPlayers().Length];
        for(int i = 0; i < PlayerManager.ReturnPlayers().Length; i++)
        {
            this.inputs[i] = PlayerManager.ReturnPlayers()[i].inputManager;
        }

        m_pauseText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[0];

        m_pauseSections[0].SetupButton(()=>
        {
            SetGamePauseState(false);
        }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[1]);


        m_pauseSections[1].SetupButton(()=>
        {
            SetSettingsTableActive();
        }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[2]);


        m_pauseSections[2].SetupButton(()=>
        {
            // The restart and exit buttons open a confirmation popup, and Update ignores all input
            // while a popup is active.
            m_twoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.RESTART);
        }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[3]);


        m_pauseSections[3].SetupButton(()=>
        {
            m_twoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.RESTART_CHECKPOINT);
        }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[8]);



        m_pauseSections[4].SetupButton(()=>
        {
            m_twoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.EXIT);
        }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[4]);

    }

    private void SelectNextElement(int _direction)
    {
        // Clamps without wrapping, e.g. selectedItem 4 with direction +1 gives 5, which clamps
        // back to 4.
        int index = Mathf.Clamp(selectedItem + _direction, 0, m_pauseSections.Length - 1);
        ButtonSelection.SelectButtonFromGroupByIndex(m_pauseSections, index, selectedItem);
        selectedItem = index;
    }

    private void Update()
    {
        if(inputMgr == null || inputs == null)
            return;

        // No pause handling while players move to the next stage or the win screen is showing.
        if ((LevelStage.playersInTransitNextStage) || (WinScreenUI.instance != null && WinScreenUI.instance.isWinActive))
            return;

        // Each frame of the cooldown returns early, until at least 0.2 s has added up.
        if(isOnActionCooldown)
        {
            actionCooldownDelta += Time.deltaTime;
            if (actionCooldownDelta >= ACTION_COOLDOWN_TIME)
            {
                actionCooldownDelta = 0.0f;
                isOnActionCooldown = false;
            }
            return;
        }

        if (TwoOptionPopUp.isActive)
        {
            return;
        }

        switch (pauseState)
        {
            // If the game is playying
            case PAUSE_STATE.DISABLED:
                
                // The menu opens only with no dialog showing and the level IDLE; the first player
                // found pressing PAUSE opens it.
                if(!isOnActionCooldown && !Dialog.isDialogEnabled && GameManager.m_instance.levelState == GameManager.LEVEL_STATE.IDLE)
                {
                    for (int i = 0; i < inputs.Length; i++)
                    {
                        if(inputs[i].ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
                        {
                            SetGamePauseState(true);
                            break;
                        }
                    }
                }
                break;

            case PAUSE_STATE.INTERACTABLE:
                int dir = 0;

                for(int i = 0; i < inputs.Length; i ++)
                {
                    // Sums the vertical axes of all players, ROTATE truncated and MOVE rounded, so
                    // one player pushing up and another pushing down cancel to 0.
                    dir += (int)inputs[i].GetAxis(InputManager.PLAYER_ACTION.ROTATE).y + (int)Mathf.RoundToInt(inputs[i].GetAxis(InputManager.PLAYER_ACTION.MOVE).y);
                }


                if (!canClick)
                {
                    inputCD += Time.deltaTime;
                    // Until the throttle releases, the early return also skips the click handling
                    // below.
                    if (inputCD > 0.1f && dir == 0)
                        canClick = true;
                    else
                        return;
                }

                if (canClick)
                {
                    if (dir != 0)
                    {
                        ButtonSelection.DeselectCurrentMousePointer();

                        // Clamped to ±1 and negated below, because pushing up (positive y) moves
                        // to a lower index: dir 1 selects selectedItem - 1.
                        dir = (int)Mathf.Clamp(dir, -1, 1);


                        // Movement for next/prev
                        SelectNextElement(-dir);

                        canClick = false;
                        inputCD = 0;
                    }
                }

                for(int i = 0; i < inputs.Length; i ++)
                {
                    // INTERACTION runs the highlighted button's click and starts the cooldown,
                    // while PAUSE or CANCEL closes the menu.
                    if(inputs[i].ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
                    {
                        m_pauseSections[selectedItem].GetBtn().onClick.Invoke();
                        isOnActionCooldown = true;
                        break;
                    }
                    else if(inputs[i].ListenForClick(InputManager.PLAYER_ACTION.PAUSE) || inputs[i].ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
                    {
                        SetGamePauseState(false);
                        break;
                    }
                }

                break;
            default:
                // An open dropdown takes PAUSE and CANCEL, so they do not leave the sub-screen.
                if (DropdownMenu.isActive)
                {
                    break;
                }

                for (int i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i].ListenForClick(InputManager.PLAYER_ACTION.PAUSE) || inputs[i].ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
                    {
                        // Steps back one level through the listener set by the current sub-screen.
                        m_backBtn.GetBtn().onClick.Invoke();
                        break;
                    }
                }
                
                break;
        }
    }
}
