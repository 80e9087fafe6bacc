/*
 * Runs the main menu scene. It sets up both players' input managers and the settings and save
 * data, starts or resumes the menu music, and shows the screen named by currentScreenAtStart.
 * Screens change through SetMenuScreen, which hides the current MenuUIObject and shows the next
 * one from that hide's callback. Meanwhile FixedUpdate eases the camera between the screens'
 * camera points along m_cameraLerpCurve. On the main menu screen, Update turns player 1's vertical
 * input into steps through m_menuButtons, skipping hidden ones, and presses the selected button on
 * interaction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FMODUnity;
using Steamworks;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class MainMenuUIController : MonoBehaviour {
    private const float CONVEYER_MOVEMENT_SPEED = -10f;
    /// <summary>
    /// Rate per second at which cameraDeltaLerp climbs from 0 to 1 in FixedUpdate, so a camera move
    /// takes about a third of a second.
    /// </summary>
    private const float CAMERA_LERP_SPEED = 3f;
    private const float MENU_SECTION_CONT_YPOS_NO_EXIT = 15f;
    /// <summary>
    /// Local Y positions for m_menuSectionsCont: RefreshMenuButtons uses 100 when no save slot is
    /// occupied, and 50 when exactly one is or when both first buttons are restored.
    /// </summary>
    private const float MENU_SECTION_CONT_YPOS_WITH_EXIT = 50f;
    private const float MENU_SECTION_CONT_YPOS_FIRSTTIME = 100f;

    /// <summary>
    /// Upper bound on the extra steps SelectNextElement takes past hidden buttons before it gives
    /// up on a move.
    /// </summary>
    private const int MAX_MENU_ITERATIONS = 3;
    public enum MENU_TYPE {
        MAIN_MENU,
        CHARACTER_SELECTION,
        SETTINGS,
        SAVE_SLOT,
        BUG_REPORT,
        CONTROLS,
        PLAY_MODE
    }

    /// <summary>
    /// Inspector pairing of a screen type with its camera point and UI panel; SetMenuScreen looks
    /// entries up by type.
    /// </summary>
    [System.Serializable]
    public class MenuScreen {
        [SerializeField] private MENU_TYPE screen;
        [SerializeField] private Transform m_cameraPoint;
        [SerializeField] private MenuUIObject m_menuUI;

        public Transform GetCameraPoint(){
            return m_cameraPoint;
        }

        public MENU_TYPE GetMenuScreen() {
            return screen;
        }
        public MenuUIObject GetMenuUI() {
            return m_menuUI;
        }
        /// <summary>
        /// Linear search that returns the first entry whose type matches, or null when none does;
        /// SetMenuScreen returns early on that null.
        /// </summary>
        public static MenuScreen GetByType(MenuScreen[] _array, MENU_TYPE _type) {
            for (int i = 0; i < _array.Length; i++) {
                if (_array[i].screen == _type) {
                    return _array[i];
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Awake always reassigns this, so it points to the newest controller; SaveSlotTab reaches the
    /// menu through it.
    /// </summary>
    public static MainMenuUIController instance;
    [SerializeField] private AudioFadeOutController fadeOutController;
    [SerializeField] private Transform m_menuSectionsCont;
    [SerializeField] private Transform m_mainConveyorTrackCont;
    [SerializeField]  private Material m_conveyerTrackMaterial;
    [SerializeField] private MenuScreen[] m_menuScreens;

    [SerializeField] private List<ButtonSelection> m_menuButtons;
    [SerializeField] private Transform m_cameraTransform;
    [SerializeField] private AnimationCurve m_cameraLerpCurve;
    /// <summary>
    /// Progress from 0 to 1 of the current camera move; FixedUpdate stops moving the camera once it
    /// reaches exactly 1.
    /// </summary>
    float cameraDeltaLerp;
    private Transform m_cameraStartTransform;
    /// <summary>
    /// The start of a new move is the previous target, so the next move begins from where the last
    /// move was headed, not from the camera's current pose.
    /// </summary>
    private Transform m_cameraTargetTransform;

    [SerializeField] private Button m_backButton;
    [SerializeField] private Transform m_mainCanvas;

    [SerializeField] private TextMeshProUGUI m_continueBtnText;
    [SerializeField] private TextMeshProUGUI m_newGameBtnText;
    [SerializeField] private TextMeshProUGUI m_loadGameBtnText;
    [SerializeField] private TextMeshProUGUI m_settingsBtnText;
    [SerializeField] private TextMeshProUGUI m_creditsBtnText;
    [SerializeField] private TextMeshProUGUI m_exitBtnText;

    [SerializeField] private InputManager p1Mgr;
    [SerializeField] private InputManager p2Mgr;

    /// <summary>
    /// Original position of the first menu button; Vector3.zero means it has not been moved, and
    /// RefreshMenuButtons restores it only when it has been set.
    /// </summary>
    private Vector3 loadGamePos = Vector3.zero;
    MenuScreen currentMenuScreen;

    public static MenuScreen menuScreenSelected { get; set; }
    /// <summary>
    /// Read in Start to choose the opening screen. Because it is static it outlives scene loads,
    /// and its default is MAIN_MENU, the enum's first value.
    /// </summary>
    public static MENU_TYPE currentScreenAtStart { get; set; }
    /// <summary>
    /// Index into m_menuButtons of the highlighted button; it is also passed as the previously
    /// selected index when the selection moves.
    /// </summary>
    private int currentMenuSelectedIndex;
    [SerializeField] private CharSelectionManager charSelection;
    [SerializeField] private ControlsUI controls;
    [SerializeField] private MenuScreen settingsConsoles;

    /// <summary>
    /// FMOD parameter name, set to 1 when the settings screen opens and to 0 on returning to the
    /// main menu.
    /// </summary>
    [SerializeField][ParamRef] private string settingsParam;

    //Inputs
    private float inputCD = 0f;
    /// <summary>
    /// Debounce for menu input: it turns false after each step, and Update sets it true only once
    /// input is back at zero and inputCD has passed 0.1 seconds.
    /// </summary>
    private bool canChangeSection = false;

    /// <summary>
    /// Kept as a field so the same delegate instance can later be removed from
    /// InputSystem.onDeviceChange.
    /// </summary>
    private System.Action<InputDevice, InputDeviceChange> OnDeviceChangeAction;

    /// <summary>
    /// Both branches set instance, so the newest controller wins; the data singletons are created
    /// only on the first branch, and only while they are still null.
    /// </summary>
    void Awake() {

        p1Mgr.Init(Player.PLAYER_INDEX.PLAYER_1);
        p2Mgr.Init(Player.PLAYER_INDEX.PLAYER_2);

        if (instance == null) {
            instance = this;

            if (GameSettingData.instance == null) {
                GameSettingData.Init();
                GameSettings.Init();
            }

            if (GameSaveData.instance == null){
                GameSaveData.Init();
            }
        }
        else {
            instance = this;
        }


        TwoOptionPopUp.isActive = false;
        // Plays the half-second transition into the menu over the main canvas, with no completion
        // callback.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, m_mainCanvas, .5f, null);
    }

    /// <summary>
    /// Fills the button labels from the MAIN_MENU text array, with index 7 for the optional credits
    /// label and index 4 for exit; it reruns on every OnLangChange.
    /// </summary>
    private void SetLanguage() {
        m_continueBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[0];
        m_loadGameBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[1];
        m_newGameBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[2];
        m_settingsBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[3];
        if(m_creditsBtnText != null) m_creditsBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[7];
        m_exitBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[4];
    }

    void Start() {

        SetBackgroundConveyorGoing();

        RefreshMenuButtons();

        FMOD.Studio.PLAYBACK_STATE playbackState;
        IntroScreen.introMusic.getPlaybackState(out playbackState);

        // The intro music is reused only while it is valid and playing, by setting its Menu Intro
        // parameter and fading in; otherwise a new main menu event instance is created and
        // started.
        if (!IntroScreen.introMusic.isValid() || playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING) {
            IntroScreen.introMusic = FMODUnity.RuntimeManager.CreateInstance("event:/Menus/Main Menu");
            IntroScreen.introMusic.start();
        }
        else {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Menu Intro", 1f);
            fadeOutController.FadeIn();
        }

        //Sets start screen, by default will be main menu
        if (currentScreenAtStart != MENU_TYPE.MAIN_MENU) {
            // A start screen other than the main menu first hides the first entry of
            // m_menuScreens, before SetMenuScreen shows the requested one.
            SetMenuScreenActive(m_menuScreens[0], false);
        }
        SetMenuScreen(currentScreenAtStart);
        SetBackButtonState(currentScreenAtStart);

        // With saved slots, a zero step reselects the current button so it shows as highlighted;
        // with no saves, RefreshMenuButtons has already made the selection.
        if (GameSaveData.instance.ReturnOcuppiedSlotsCount() != 0) {
            SelectNextElement(0);
        }

        SetLanguage();

        GameSettings.LoadFontAsset();
        GameLanguage.OnLangChange += SetLanguage;

        // Any device being added, removed or changed refreshes both players' inputs and the
        // prompts that depend on them.
        OnDeviceChangeAction += RefreshInputDevices;
        InputSystem.onDeviceChange += OnDeviceChangeAction;

    }

    /// <summary>
    /// Only this method removes the device handler, and Credits calls it before leaving the scene.
    /// </summary>
    public void ClearOnDeviceChange() {
        InputSystem.onDeviceChange -= OnDeviceChangeAction;
    }
    void OnDestroy() {
        GameLanguage.OnLangChange -= SetLanguage;
    }
    /// <summary>
    /// Lays out the first two buttons by occupied slot count. With 0 slots both are hidden, the
    /// container sits at Y 100 and button 2 is selected. With 1 slot, the first button moves onto
    /// the second's position and the second is hidden. With 2 or more, both return only if an
    /// earlier call stored loadGamePos.
    /// </summary>
    public void RefreshMenuButtons() {

        if(GameSaveData.instance.ReturnOcuppiedSlotsCount() == 0) {
            m_menuSectionsCont.localPosition = new Vector3(m_menuSectionsCont.localPosition.x, MENU_SECTION_CONT_YPOS_FIRSTTIME, m_menuSectionsCont.localPosition.z);
            m_menuButtons[0].gameObject.SetActive(false);
            m_menuButtons[1].gameObject.SetActive(false);

            currentMenuSelectedIndex = 2;
            ButtonSelection.SelectButtonFromGroupByIndex(m_menuButtons.ToArray(), currentMenuSelectedIndex, 0);
        }
        else {
            if(GameSaveData.instance.ReturnOcuppiedSlotsCount() < 2) {

                loadGamePos = m_menuButtons[0].transform.localPosition;
                m_menuButtons[0].transform.localPosition = m_menuButtons[1].transform.localPosition;

                m_menuButtons[0].gameObject.SetActive(true);
                m_menuButtons[1].gameObject.SetActive(false);

                RefreshPosCont();
            }
            else {

                if (loadGamePos != Vector3.zero) {
                    m_menuButtons[0].gameObject.SetActive(true);
                    m_menuButtons[1].gameObject.SetActive(true);
                    m_menuButtons[0].transform.localPosition = loadGamePos;
                    RefreshPosCont();
                }
            }
        }
        
    }

    /// <summary>
    /// Moves the selection to _index, passing the old index along, then records the new one.
    /// </summary>
    public void SelectButtonSelectedByIndex(int _index) {
        ButtonSelection.SelectButtonFromGroupByIndex(m_menuButtons.ToArray(), _index, currentMenuSelectedIndex);
        currentMenuSelectedIndex = _index;
    }
    
    private void RefreshPosCont() {
        m_menuSectionsCont.localPosition = new Vector3(m_menuSectionsCont.localPosition.x, MENU_SECTION_CONT_YPOS_WITH_EXIT, m_menuSectionsCont.localPosition.z);
    }

    /// <summary>
    /// Setting DropdownMenu.isActive makes Update return early, so menu input is ignored while the
    /// transition plays and the Credits scene loads.
    /// </summary>
    private void Credits() {
        ClearOnDeviceChange();
        fadeOutController.FadeOut();
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, m_mainCanvas, .5f, () => {
            SceneManager.LoadScene("Credits");
        });

        DropdownMenu.isActive = true;
    }

    /// <summary>
    /// Fades the audio, then quits the application once the half-second transition out finishes.
    /// </summary>
    private void Exit() {
        fadeOutController.FadeOut();
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, m_mainCanvas, .5f, () => {
            Application.Quit();
        });
    }

    private void RefreshInputDevices(InputDevice _i, InputDeviceChange _c) {
        p1Mgr.RefreshInputs();
        p2Mgr.RefreshInputs();
       //Update tutorial input buttons
        ControllerInputLineMainMenu.instance.Reset();

        controls.SetControlType();

        //Update Join P2 UI.
        charSelection.SetP2JoinInputButton();
    }

    public MovementInputController m_p1movementController { get; set; }

    #region ScreenManagement //Deals with setting the current active menu screen.

    /// <summary>
    /// Deals with instantiating the requested screen correcctly.
    /// </summary>
    /// <param name="_screen"></param>
    private void SetMenuScreen(MENU_TYPE _screen) {
        MenuScreen _menu = MenuScreen.GetByType(m_menuScreens, _screen);

        //Incase we are going into settings, we change settings based on if we are on steam deck or not.
        if(_screen == MENU_TYPE.SETTINGS) {
            // The FMOD parameter is set before the null check below, so it changes even when no
            // screen of this type is configured.
            RuntimeManager.StudioSystem.setParameterByName(settingsParam, 1f);

            // On a Steam Deck with Steamworks initialized, the console settings screen replaces
            // the regular one.
            if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck()) {
                _menu = settingsConsoles;
            }
        } else if (_screen == MENU_TYPE.MAIN_MENU) {
            RuntimeManager.StudioSystem.setParameterByName(settingsParam, 0f);
            SettingsScreen.SetSettingsSelection();
        }

        if (_menu == null) {
            return;
        }

        //Ensure we reset the back button action
        m_backButton.onClick.RemoveAllListeners();
        // Runs when the outgoing screen's hide finishes: it shows the new screen and rebinds the
        // back button. The listeners were cleared just before this, so a back press during the
        // hide animation does nothing.
        MenuUIObject.OnAnimationComplete cb = () => { 
            SetMenuScreenActive(_menu, true);
            SetBackButtonState(_screen);
        };

        //If it's the first iteration, just set menu UI with no animation, and update UI based on animation
        if (currentMenuScreen != null) {
            // Asking for the current screen again shows it once more; MenuUIObject stores
            // callbacks only when hiding, so cb does not run here.
            if (currentMenuScreen.GetMenuScreen() == _screen) {
                SetMenuScreenActive(currentMenuScreen, true, cb);
            }
            else {
                // currentMenuScreen switches at once, although the new panel appears only when cb
                // runs after the hide.
                SetMenuScreenActive(currentMenuScreen, false, cb);
                currentMenuScreen = _menu;
            }
        } else {
            // On the first call the screen is shown directly, and the null camera target makes the
            // camera start at this screen's point.
            SetMenuScreenActive(_menu, true, cb);
            currentMenuScreen = _menu;
            currentMenuScreen.GetMenuUI().OnMenuActive.Invoke();
            m_cameraTargetTransform = null;
        }

        if (m_cameraTargetTransform == null) {
            m_cameraStartTransform = currentMenuScreen.GetCameraPoint();
            m_cameraTargetTransform = currentMenuScreen.GetCameraPoint();
            cameraDeltaLerp = 1f;
        }
        else {
            // Example: going from the main menu to settings starts the move at the main menu's
            // camera point and ends it at the settings point.
            m_cameraStartTransform = m_cameraTargetTransform;
            m_cameraTargetTransform = currentMenuScreen.GetCameraPoint();
        }

        // Restarting the progress at 0 makes FixedUpdate run the curve; on the first call start
        // and target are the same point, so the camera simply settles there.
        cameraDeltaLerp = 0f;
    }

    /// <summary>
    /// On the main menu the back button is hidden, gets no listeners, and the highlighted menu
    /// button regains focus. On other screens the button is shown only for non-controller input,
    /// and it leads from Controls back to Settings and from any other screen to the main menu.
    /// </summary>
    private void SetBackButtonState(MENU_TYPE _screen) {
        if(_screen == MENU_TYPE.MAIN_MENU) {
            m_backButton.gameObject.SetActive(false);
            m_menuButtons[currentMenuSelectedIndex].GetBtn().Select();
            return;
        } else {
            if (p1Mgr.inputType != GameSettings.InputType.Controller) {
                m_backButton.gameObject.SetActive(true);
            }
        }

        m_backButton.onClick.RemoveAllListeners();

        if (_screen == MENU_TYPE.CONTROLS) {
            m_backButton.onClick.AddListener(SetSettingsScreen);
        }
        else {
            m_backButton.onClick.AddListener(SetMainMenu);
        }

    }

    /// <summary>
    /// Controls the transition in/out of the menu screen
    /// </summary>
    /// <param name="_menuScreen"></param>
    /// <param name="_state"></param>
    /// <param name="_OnComplete"></param>
    private void SetMenuScreenActive(MenuScreen _menuScreen, bool _state, MenuUIObject.OnAnimationComplete _OnComplete = null) {
        if (_menuScreen == null) {
            return;
        }
        if (_menuScreen.GetMenuUI() == null) {
            return;
        }
        _menuScreen.GetMenuUI().SetActive(_state, _OnComplete);
    }

    #region Sections
    /// <summary>
    /// Parameterless entry points; SaveSlotTab calls SetCharSelection after a slot is chosen.
    /// </summary>
    public void SetMainMenu() { SetMenuScreen(MENU_TYPE.MAIN_MENU); }
    public void SetSettingsScreen() { SetMenuScreen(MENU_TYPE.SETTINGS); }
    public void SetCharSelection() { SetMenuScreen(MENU_TYPE.CHARACTER_SELECTION); }
    public void SetSaveSlot() { SetMenuScreen(MENU_TYPE.SAVE_SLOT); }
    public void SetBugReportScreen() { SetMenuScreen(MENU_TYPE.BUG_REPORT); }
    public void SetControlsScreen() { SetMenuScreen(MENU_TYPE.CONTROLS); }
    public void SetPlayMode() { SetMenuScreen(MENU_TYPE.PLAY_MODE); }
    public void ExitSection() { Exit(); }
    public void CreditsSection() { Credits(); }

    #endregion

    #endregion
    #region Background
    /// <summary>
    /// Copies the track material so its scroll speed can be set without touching the asset, then
    /// gives that single copy to every track renderer and sets each track's force to 0.85.
    /// </summary>
    private void SetBackgroundConveyorGoing() {
        Material materialUsed = new Material(m_conveyerTrackMaterial.shader);
        materialUsed.CopyPropertiesFromMaterial(m_conveyerTrackMaterial);
        materialUsed.SetFloat("_MovementY", CONVEYER_MOVEMENT_SPEED);

        ConveyerTrack[] allConveyerTracks = m_mainConveyorTrackCont.GetComponentsInChildren<ConveyerTrack>();
        for (int i = 0; i < allConveyerTracks.Length; i++) {
            allConveyerTracks[i].SetCustomForce(0.85f);
            Renderer r = allConveyerTracks[i].GetComponent<Renderer>();
            // A track without a Renderer still gets the force; only its material is skipped.
            if (r == null) continue;
            r.sharedMaterial = materialUsed;
        }

    }
    #endregion

    #region Selection
    /// <summary>
    /// Used on menu with multiple elmeents.
    /// Dictates what elment is next based on direction
    /// </summary>
    /// <param name="_direction"></param>
    private void SelectNextElement(int _direction) {
        canChangeSection = false;
        int _menuSelectedIndex = currentMenuSelectedIndex;
        int _nextIndex = Mathf.Clamp(currentMenuSelectedIndex + _direction, 0, m_menuButtons.Count - 1);

        if (_direction != 0) {

            int iterations = 0;

            while (!m_menuButtons[_nextIndex].gameObject.activeInHierarchy) {
                _nextIndex = Mathf.Clamp(_nextIndex + _direction, 0, m_menuButtons.Count - 1);
                iterations++;
                if (iterations >= MAX_MENU_ITERATIONS) break;
            }

            if (!m_menuButtons[_nextIndex].gameObject.activeInHierarchy) {
                return;
            }
        }

        currentMenuSelectedIndex = _nextIndex;

        
       ButtonSelection.SelectButtonFromGroupByIndex(m_menuButtons.ToArray(), currentMenuSelectedIndex, _menuSelectedIndex);
    }
    #endregion
    #region Inputs
    /// <summary>
    /// Only the main menu screen is driven here, and nothing runs while DropdownMenu.isActive is
    /// set.
    /// </summary>
    void Update() {

        if (DropdownMenu.isActive) {
            return;
        }

        if (currentMenuScreen.GetMenuScreen() == MENU_TYPE.MAIN_MENU) {

            // The int cast truncates, so only a full deflection counts, and the negated sign makes
            // pushing up give -1, a lower button index. With a controller the move stick adds in
            // the same way, and the clamp turns double input such as -2 into one step.
            int dirIn = (int) -p1Mgr.GetAxis(InputManager.PLAYER_ACTION.ROTATE).y;

            if(p1Mgr.inputType == GameSettings.InputType.Controller) {
                dirIn -= Mathf.RoundToInt(p1Mgr.GetAxis(InputManager.PLAYER_ACTION.MOVE).y);
            }

            dirIn = Mathf.Clamp(dirIn, -1, 1);

            if (canChangeSection && dirIn != 0) {

                ButtonSelection.DeselectCurrentMousePointer();

                SelectNextElement(dirIn);
                canChangeSection = false;
                inputCD = 0f;
                return;
            }

            // Example: after a step, holding up keeps dirIn at -1, so no further step comes until
            // the input returns to 0 with more than 0.1 s gone.
            if (!canChangeSection) {

                inputCD += Time.deltaTime;
                if (dirIn == 0 && inputCD > .1f) {
                    canChangeSection = true;
                }
            }

            // Interaction presses whichever button is highlighted, through its onClick listeners.
            if (p1Mgr.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION)) {
                m_menuButtons[currentMenuSelectedIndex].GetBtn().onClick.Invoke();
            }
            else if (!TwoOptionPopUp.isActive && p1Mgr.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || p1Mgr.ListenForClick(InputManager.PLAYER_ACTION.PAUSE) && currentMenuScreen.GetMenuScreen() != MENU_TYPE.MAIN_MENU){
                m_backButton.onClick.Invoke();
            }
        }
    }
    #endregion

    /// <summary>
    /// Time.deltaTime reads as the fixed step here; with a 0.02 s step each call adds 0.06, so a
    /// move ends after 17 steps. Position and Euler angles both follow the curve's value.
    /// </summary>
    private void FixedUpdate() {

        if (m_cameraStartTransform == null || m_cameraTargetTransform == null) {
            return;
        }

        if (cameraDeltaLerp != 1f) {

            cameraDeltaLerp = Mathf.Clamp01(cameraDeltaLerp + Time.deltaTime * CAMERA_LERP_SPEED);

            float _evaluateLerpCurve = m_cameraLerpCurve.Evaluate(cameraDeltaLerp);

            m_cameraTransform.position = Vector3.Lerp(m_cameraStartTransform.position, m_cameraTargetTransform.position, _evaluateLerpCurve);
            m_cameraTransform.eulerAngles = Vector3.Lerp(m_cameraStartTransform.eulerAngles, m_cameraTargetTransform.eulerAngles, _evaluateLerpCurve);
        }
    }

}
