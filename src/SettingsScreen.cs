/*
 * Drives a settings menu whose rows live in allSections and whose layout, console or PC, follows
 * isConsoleSettings. OnEnable collects input managers and restores the music and sound bus volumes
 * and fill bars from GameSettingData. It then calls SetData, which writes every row label and
 * current value and also reruns on language change. Update sums vertical input from all input
 * managers to move the highlight with a cooldown, presses the highlighted row's button on confirm,
 * and feeds horizontal input into the selected volume bar. The static setters act on the
 * last-enabled screen: they close the dropdown, rewrite one row's text, apply the setting and
 * save.
 */
using FMOD.Studio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
	/// <summary>
	/// Assigned in each OnEnable and never cleared here, so the static methods act on the most
	/// recently enabled screen; only SetSettingsSelection checks it for null.
	/// </summary>
	private static SettingsScreen instance;

	/// <summary>
	/// Names which volume bar horizontal input edits; it is paired with currentFillSelected.
	/// </summary>
	private enum HORIZONTAL_OPTION
	{
		MUSIC,
		SOUND
	}

    [SerializeField]
    private bool isConsoleSettings = false;
    /// <summary>
    /// The index literals below depend on row order. Console rows are 0 language, 3 vibrations, 4
    /// hints and 5 inverted crane, reading rows 0 to 6. PC rows are 0 language, 1 screen mode, 2
    /// resolution, 3 graphics, 4 vibrations, 5 hints and 6 inverted crane, reading rows 0 to 9.
    /// </summary>
    [SerializeField]
    private ButtonSelection[] allSections;

    [SerializeField]
    private Image musicValueFill;
    [SerializeField]
    private Image soundValueFill;

    [SerializeField]
    private DropdownMenu dropDown;

    [SerializeField]
    private TextMeshProUGUI settingsTab;

    /// <summary>
    /// When left empty, OnEnable fills it with each player's inputManager from PlayerManager.
    /// </summary>
    [SerializeField][Header("SET REFERENCE ONLY IN MAIN_MENU")]
    private InputManager[] inputMgr;
    /// <summary>
    /// Null means no volume bar is selected, which makes AddCurrentFillValue a no-op.
    /// </summary>
    private Image currentFillSelected;

    private HORIZONTAL_OPTION currentOption;

    private Bus musicBus;
    private Bus volumeBus;

    /// <summary>
    /// Seconds counted while moves are locked; reset to zero after each move.
    /// </summary>
    private float inputCD = 0f;

    /// <summary>
    /// Index into allSections, kept between enables unless SetSettingsSelection resets it.
    /// </summary>
    private int currentSection = 0;
    /// <summary>
    /// Starts false, so even the first vertical move waits for more than 0.1 s of counted time with
    /// neutral input.
    /// </summary>
    private bool canChangeElement = false;

    /// <summary>
    /// True selects the music bar. False clears the selection whichever bar was selected, and
    /// SelectSoundTab behaves the same way.
    /// </summary>
    public void SelectMusicTab(bool _state)
    {
        SetHorizontalOption(_state,  HORIZONTAL_OPTION.MUSIC);
    }

    public void SelectSoundTab(bool _state)
    {
        SetHorizontalOption(_state, HORIZONTAL_OPTION.SOUND);
    }

    /// <summary>
    /// Each of these openers only initialises the shared dropdown with one type and the layout
    /// flag.
    /// </summary>
    public void SetLanguage()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.LANGUAGE, isConsoleSettings);
    }


    public void SetDisplayModeDropdown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.DISPLAY_MODE, isConsoleSettings);
    }

    public void SetVibrationsDropdown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.VIBRATIONS, isConsoleSettings);
    }

    public void SetResolutionDropdown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.RESOLUTION, isConsoleSettings);
    }

    public void SetGraphicsDropdown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.GRAPHICS, isConsoleSettings);
    }

    public void SetHintDropDown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.HINTS, isConsoleSettings);
    }

    public void SetInvertedCraneDropDown()
    {
        dropDown.Init(DropdownMenu.DROPDOWN_TYPE.INVERTED_CRANE, isConsoleSettings);
    }
    /// <summary>
    /// Subscribed here and removed in OnDestroy, so SetData reruns on every language change while
    /// this object exists.
    /// </summary>
    private void Start()
    {
        GameLanguage.OnLangChange += SetData;
    }
    private void OnDestroy()
    {
        GameLanguage.OnLangChange -= SetData;
    }
    private void OnEnable()
    {
        // Set first so the static setters target this screen.
        instance = this;
        // Only an unassigned or empty array is rebuilt, so a serialized list is kept as is.
        if(inputMgr == null || inputMgr.Length == 0)
        {
            inputMgr = new InputManager[(PlayerManager.ReturnPlayers().Length)];
            for(int i= 0; i < PlayerManager.ReturnPlayers().Length;i++) 
            {
                inputMgr[i] = PlayerManager.ReturnPlayers()[i].inputManager;
            }
        } 

        // Update returns early while this shared flag is set, so clearing it restores input
        // handling when the screen opens.
        DropdownMenu.isActive = false;
        // Exit before enter clears and then reapplies the highlight on the row remembered from the
        // last visit.
        allSections[currentSection].OnPointerExit(null);
        allSections[currentSection].OnPointerEnter(null);

        musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music Volume");
        volumeBus = FMODUnity.RuntimeManager.GetBus("bus:/Sound Volume");
        // The buses take the saved volumes, so audio matches the settings each time the screen
        // opens, and the fill bars show the same values.
        musicBus.setVolume(GameSettingData.instance.musicVol);
        volumeBus.setVolume(GameSettingData.instance.soundVol);

        soundValueFill.fillAmount = GameSettingData.instance.soundVol;
        musicValueFill.fillAmount = GameSettingData.instance.musicVol;

        SetData();
    }
    private void OnDisable()
    {
    }
    /// <summary>
    /// Rewrites the tab title, every row label and each current value; the layout flag chooses
    /// which rows exist.
    /// </summary>
    private void SetData()
    {
        settingsTab.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[2];

        if (isConsoleSettings)
        {
            SetSettingsConsole();
        }
        else
        {
            SetSettingsPC();
        }
    }

    private void SetSettingsConsole()
    {
        // A given SETTINGS label index travels with the same setting in both layouts: [3] heads
        // vibrations, [7] hints and [8] inverted crane. Console omits labels [0] to [2], which PC
        // uses for screen mode, resolution and graphics.
        allSections[0].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[9]);

        allSections[1].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[4]);
        allSections[2].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[5]);
        allSections[3].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[3]);
        allSections[4].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[7]);
        allSections[5].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[8]);

        allSections[6].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[6]);

        // A stored 0 shows ON_OFF[0]. Any other value, including the 1 the static setters write
        // for true, shows ON_OFF[1].
        string vibrationsMode = GameSettingData.instance.vibrations == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
            GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        string showHints = GameSettingData.instance.hints == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
            GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        string invertCranemode = GameSettingData.instance.invertedCrane == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
            GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        // A stored -1 falls back to the language GameSettings reports; otherwise the saved index
        // is shown.
        if (GameSettingData.instance.langaugageSelected == -1)
        {
            allSections[0].GetActionText().text = GameLanguage.FormatLangName(GameSettings.GetLanguageSelected());
        }
        else
        {
            allSections[0].GetActionText().text = GameLanguage.FormatLangName(GameSettingData.instance.langaugageSelected);
        }

        allSections[3].GetActionText().text = vibrationsMode;
        allSections[4].GetActionText().text = showHints;
        allSections[5].GetActionText().text = invertCranemode;
    }

    private void SetSettingsPC()
    {
        allSections[0].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[9]);

        allSections[1].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[0]);
        allSections[2].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[1]);
        allSections[3].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[2]);
        allSections[4].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[3]);
        allSections[5].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[7]);
        allSections[6].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[8]);

        allSections[7].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[4]);
        allSections[8].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[5]);
        allSections[9].SetParentText(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SETTINGS)[6]);

        if (GameSettingData.instance.langaugageSelected == -1)
        {
            allSections[0].GetActionText().text = GameLanguage.FormatLangName(GameSettings.GetLanguageSelected());
        }
        else
        {
            allSections[0].GetActionText().text = GameLanguage.FormatLangName(GameSettingData.instance.langaugageSelected);
        }

        // The stored int is a Unity FullScreenMode cast, as written by ChangeScreenMode. Values 0
        // and 1 map to labels 0 and 1, 2 and 3 share label 2, and any other value keeps label 0.
        int screenMode = 0;
        switch (GameSettingData.instance.fullScreenMode)
        {
            case 0:
                screenMode = 0;
                break;
            case 2:
                screenMode = 2;
                break;
            case 3:
                screenMode = 2;
                break;
            case 1:
                screenMode = 1;
                break;
        }

        allSections[1].GetActionText().text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[screenMode];
        // Example: 1920 and 1080 give "1920x1080", the same format ChangeResolution writes.
        allSections[2].GetActionText().text = GameSettingData.instance.screenSizeX.ToString() + "x" + GameSettingData.instance.screenSizeY.ToString();
        // The stored quality level indexes GRAPHICS_MODE directly, so the array needs an entry for
        // each level.
        allSections[3].GetActionText().text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.GRAPHICS_MODE)[GameSettingData.instance.qualityLevel];

        string vibrationsMode = GameSettingData.instance.vibrations == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
            GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        string showHints =  GameSettingData.instance.hints == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
           GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        string invertCranemode = GameSettingData.instance.invertedCrane == 0 ? GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0] :
           GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        allSections[4].GetActionText().text = vibrationsMode;
        allSections[5].GetActionText().text = showHints;
        allSections[6].GetActionText().text = invertCranemode;
    }

    /// <summary>
    /// Run just before a confirmed row's button is invoked, so every row starts unselected.
    /// </summary>
    public void DeselectItems()
    {
		for (int i = 0; i < allSections.Length; i++)
		{
			allSections[i].SelectParent(false);
		}
	}

	/// <summary>
	/// Closes an open dropdown and returns the highlight to row 0. The new row is not entered here;
	/// OnEnable's exit and enter pair highlights it when the screen next enables.
	/// </summary>
	public static void SetSettingsSelection()
	{
        if (instance == null) return;

        if(DropdownMenu.isActive)
        {
            instance.dropDown.SetOffAnimation();
        }

        instance.allSections[instance.currentSection].OnPointerExit(null);
        instance.currentSection = 0;
	}

	/// <summary>
	/// The row index depends on layout, 3 on console and 4 on PC. True is stored as 1 and saved at
	/// once. HintsMode and InvertCraneMode follow the same pattern one and two rows further down.
	/// </summary>
	public static void VibrationsMode(bool _value, string _newValue)
	{
        instance.dropDown.SetOffAnimation();

        if (instance.isConsoleSettings)
        {
            instance.allSections[3].GetActionText().text = _newValue;
        }
        else
        {
            instance.allSections[4].GetActionText().text = _newValue;
        }


        GameSettingData.instance.vibrations = _value ? 1 : 0;
        GameSettingData.Save();

    }

    public static void HintsMode(bool _value, string _newValue)
    {
        instance.dropDown.SetOffAnimation();

        if (instance.isConsoleSettings)
        {
            instance.allSections[4].GetActionText().text = _newValue;
        }
        else
        {
            instance.allSections[5].GetActionText().text = _newValue;
        }



        GameSettingData.instance.hints = _value ? 1 : 0;
        GameSettingData.Save();

    }

    public static void InvertCraneMode(bool _value, string _newValue)
    {
        instance.dropDown.SetOffAnimation();

        if (instance.isConsoleSettings)
        {
            instance.allSections[5].GetActionText().text = _newValue;
        }
        else
        {
            instance.allSections[6].GetActionText().text = _newValue;

        }

        GameSettingData.instance.invertedCrane = _value ? 1 : 0;
        GameSettingData.Save();
    }

    /// <summary>
    /// The int is cast straight to FullScreenMode and stored unchanged, so SetSettingsPC's switch
    /// can map it back to a label.
    /// </summary>
    public static void ChangeScreenMode(int _screenMode, string _newValue)
    {
        instance.dropDown.SetOffAnimation();
        instance.allSections[1].GetActionText().text = _newValue;

        Screen.fullScreenMode = (FullScreenMode)_screenMode;
        GameSettingData.instance.fullScreenMode = (int) _screenMode;
        GameSettingData.Save();
    }

    public static void ChangeLanguage(int _language, string _newValue)
    {
        instance.dropDown.SetOffAnimation();
        instance.allSections[0].GetActionText().text = _newValue;

        // Stored first, so the new index is already in GameSettingData when
        // GameSettings.ChangeLanguage runs.
        GameSettingData.instance.langaugageSelected = _language;
        GameSettings.ChangeLanguage();

        GameSettingData.Save();
    }

    public static void ChangeResolution(int _x, int _y)
    {
        instance.dropDown.SetOffAnimation();
        instance.allSections[2].GetActionText().text = _x.ToString() +"x" + _y.ToString();

        // Keeps the current fullscreen mode; only width and height change.
        Screen.SetResolution(_x, _y, Screen.fullScreenMode);
        GameSettingData.instance.screenSizeX = _x;
        GameSettingData.instance.screenSizeY = _y;
        GameSettingData.Save();
    }

    /// <summary>
    /// Row 3 is the graphics row only in the PC layout. The true argument lets Unity apply
    /// expensive quality changes immediately.
    /// </summary>
    public static void ChangeQualitySettings(int _qualityLevelIndex)
    {
        instance.dropDown.SetOffAnimation();
        instance.allSections[3].GetActionText().text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.GRAPHICS_MODE)[_qualityLevelIndex];

        QualitySettings.SetQualityLevel(_qualityLevelIndex, true);
        GameSettingData.instance.qualityLevel = _qualityLevelIndex;
        GameSettingData.Save();
    }

    /// <summary>
    /// Clamps instead of wrapping: at row 0, direction -1 stays on 0, and the exit and enter both
    /// hit the same row.
    /// </summary>
    private void SelectNextElement(int _direction)
    {
        canChangeElement = false;

        int prevSelectedElement = currentSection;
        currentSection = Mathf.Clamp(currentSection + _direction, 0, allSections.Length - 1);
        allSections[prevSelectedElement].OnPointerExit(null);
        allSections[currentSection].OnPointerEnter(null);
    }

    /// <summary>
    /// A nonzero _val moves the selected bar by _val units per second, clamped to 0..1. At 60 fps,
    /// a _val of 1 adds about 0.0167 per frame and fills the bar in about one second. A zero _val
    /// commits: a changed fill goes to GameSettingData and the matching bus, and Save runs on every
    /// zero call whether or not anything changed.
    /// </summary>
    public void AddCurrentFillValue(float _val)
    {
        if (currentFillSelected == null)
        {
            return;
        }

        if (_val == 0)
        {
            switch (currentOption)
            {
                case HORIZONTAL_OPTION.MUSIC:
                    if (GameSettingData.instance.musicVol != currentFillSelected.fillAmount)
                    {
                        GameSettingData.instance.musicVol = currentFillSelected.fillAmount;
                        musicBus.setVolume(GameSettingData.instance.musicVol);
                    }

                    break;
                case HORIZONTAL_OPTION.SOUND:
                    if (GameSettingData.instance.soundVol != currentFillSelected.fillAmount)
                    {
                        GameSettingData.instance.soundVol = currentFillSelected.fillAmount;
                        volumeBus.setVolume(GameSettingData.instance.soundVol);
                    }
                    break;
            }
            GameSettingData.Save();
        }
        else
        {
            currentFillSelected.fillAmount = Mathf.Clamp01(currentFillSelected.fillAmount + _val * Time.deltaTime);
        }
        
    }

    private void SetHorizontalOption(bool _state,  HORIZONTAL_OPTION _optionType)
    {
        if (!_state)
        {
            currentFillSelected = null;
            return;
        }
        currentOption = _optionType;

        switch (_optionType)
        {
            case HORIZONTAL_OPTION.MUSIC:
                currentFillSelected = musicValueFill;
                break;
            case HORIZONTAL_OPTION.SOUND:
                currentFillSelected = soundValueFill;
                break;
        }
    }
    /// <summary>
    /// Skipped entirely while the dropdown is open.
    /// </summary>
    private void Update()
    {
        if (DropdownMenu.isActive || inputMgr == null)
        {
            return;
        }

        int inputY = 0;
        for(int i =0; i<inputMgr.Length;i++)
        {
            // Subtracting makes upward input step to a lower index. ROTATE y is truncated toward
            // zero and MOVE y is rounded. For example, MOVE y of 0.8 rounds to 1, giving inputY -1
            // and a move to the previous row, while ROTATE y of 0.9 truncates to 0.
            inputY -= (int)inputMgr[i].GetAxis(InputManager.PLAYER_ACTION.ROTATE).y + Mathf.RoundToInt(inputMgr[i].GetAxis(InputManager.PLAYER_ACTION.MOVE).y); 
        }

        // After a move, input stays locked until more than 0.1 s has passed and vertical input
        // reads zero. While locked, the return also skips confirm, cancel and volume handling.
        if (!canChangeElement)
        {
            inputCD += Time.deltaTime;

            if (inputCD > 0.1f && inputY == 0)
            {
                canChangeElement = true;
            }
            else
            {
                return;
            }
        }

        if (inputY != 0 && canChangeElement)
        {
            canChangeElement = false;
            // Several managers pushing the same way can sum past 1; the clamp keeps each move to
            // one row.
            inputY = Mathf.Clamp(inputY, -1, 1);

            SelectNextElement(inputY);
            ButtonSelection.DeselectCurrentMousePointer();
            inputCD = 0f;
        }

        for(int i = 0; i < inputMgr.Length; i++) 
        {
            // The first manager to confirm deselects all rows, presses the highlighted row's
            // button and ends this frame's handling.
            if (inputMgr[i].ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                DeselectItems();
                allSections[currentSection].GetBtn().onClick.Invoke();
                return;
            }
            if (inputMgr[i].ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || inputMgr[i].ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
            {
                // When no MainMenuUIController instance exists, cancel and pause are ignored here.
                if (MainMenuUIController.instance != null)
                {
                    MainMenuUIController.instance.SetMainMenu();
                    dropDown.SetOffAnimation();
                }
            }

            int inputX = 0;
            // With a SwitchInputManager instance present, inputX stays 0, so each frame only
            // commits the selected bar's value.
            if (SwitchInputManager.instance == null)
            {
                inputX = inputMgr[i].GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x;
                if (inputMgr[i].inputType == GameSettings.InputType.Controller)
                {
                    // Only controllers add MOVE x; other input types use ROTATE x alone.
                    inputX += Mathf.RoundToInt(inputMgr[i].GetAxis(InputManager.PLAYER_ACTION.MOVE).x);
                }
            }
            inputX = Mathf.Clamp(inputX, -1, 1);

            // Runs once per manager per frame, so two managers pushing the same way move the bar
            // twice as fast.
            AddCurrentFillValue(inputX);

        }
    }
}
