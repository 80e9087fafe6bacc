/*
 * Builds and drives a pop-up list of choices for one settings option, filling it with buttons
 * whose click actions apply that setting through SettingsScreen. Init clears old items, creates
 * new ones for the requested type, picks the entry that matches the saved setting, sizes the table
 * and starts a scroll toward that entry. Update then polls every known input manager each frame.
 * It moves the highlight with a hold-and-release cooldown, eases the ScrollRect toward the
 * highlighted row, and either clicks the highlighted button or plays the close animation. The
 * static isActive flag gates Update and is shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using TMPro;
using System.Collections;

public class DropdownMenu : MonoBehaviour
{
    /// <summary>
    /// Multiplied by frame time to advance lerpDelta01, so one pass from 0 to 1 takes 1 / 4 = 0.25
    /// seconds when a single input manager drives it.
    /// </summary>
    private const float LERP_SPEED = 4.0f;

    /// <summary>
    /// Scroll animation state: start and end are ScrollRect vertical normalized positions, where 1
    /// is the top and 0 the bottom, and lerpDelta01 is the progress between them.
    /// </summary>
    private float lerpPosStart;
    private float lerpPosEnd;
    private bool isLerping;
    private float lerpDelta01;

    /// <summary>
    /// Row height and gap used to size the table and content; MAX_ELEMENT_COUNT caps how many rows
    /// the table shows before the list must scroll.
    /// </summary>
    private const float ELEMENT_SIZE = 100.0f;
    private const float MARGIN_Y = 15.0f;
    private const int MAX_ELEMENT_COUNT = 6;

    private int currentSection;
    /// <summary>
    /// Either 1 or -1, and multiplied into every move, so the same up input still moves up the
    /// screen when the layout is reversed.
    /// </summary>
    private int selectingDirection;
    private int currentDeltaBetweenElementCount;
    /// <summary>
    /// Cleared after each move and set again in Update only once input has gone neutral after the
    /// cooldown.
    /// </summary>
    private bool canChangeElement;
    private float inputCD;
    private DROPDOWN_TYPE type;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private RectTransform tableTransform;

    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private ButtonSelection dropDownItemPrefab;

    [SerializeField]
    private VerticalLayoutGroup verticalLayout;

    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// When left empty, Init fills this from PlayerManager's players.
    /// </summary>
    [SerializeField, Header("SET ONLY IN MAIN_MENU")]
    private InputManager[] inputManager;

    public static bool isActive;

    private List<ButtonSelection> dropDownItems;
    
    public enum DROPDOWN_TYPE
    {
        NONE = 0,
        DISPLAY_MODE = 1,
        RESOLUTION = 2,
        GRAPHICS = 3,
        VIBRATIONS = 4,
        HINTS = 5,
        INVERTED_CRANE = 6,
        LANGUAGE = 7
    }

#region Init
    /// <summary>
    /// Reopening the type that is already shown does nothing; Disable resets type to NONE so the
    /// same type can be opened again later.
    /// </summary>
    public void Init(DROPDOWN_TYPE _type, bool _isConsole = false)
    {
        if(_type == type)
        {
            return;
        }

        // Another list is already open, so the animator is told to refresh as well as pop in.
        if(isActive)
        {
            m_animator.SetTrigger("Refresh");
        }

        isActive = true;
        type = _type;
        this.gameObject.SetActive(true);

        if(inputManager == null || inputManager.Length == 0)
        {
            inputManager = new InputManager[PlayerManager.ReturnPlayers().Length];

            for(int i = 0; i < PlayerManager.ReturnPlayers().Length; i++)
            {
                this.inputManager[i] = PlayerManager.ReturnPlayers()[i].inputManager;
            }
        }

        if(dropDownItems == null)
        {
            dropDownItems = new List<ButtonSelection>();
        }
        else if(dropDownItems.Count != 0)
        {
            // Destroy removes the objects later in the frame; Clear below drops the list's
            // references at once so new items start at index 0.
            foreach(ButtonSelection item in dropDownItems)
            {
                Destroy(item.gameObject);
            }
        }

        dropDownItems.Clear();

        m_animator.SetTrigger("PopIn");

        // Index 0 of the ON_OFF text array is used as the off label and index 1 as the on label.
        string _off = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[0];
        string _on = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ON_OFF)[1];

        switch(_type)
        {
            case DROPDOWN_TYPE.LANGUAGE:
                selectingDirection = 1;
                verticalLayout.reverseArrangement = false;
                // The saved language number is used directly as the row index, so rows 0 to 12
                // must stay in language-number order.
                currentSection = GameSettingData.instance.langaugageSelected;
                CreateSelection(GameLanguage.FormatLangName(0),() => SettingsScreen.ChangeLanguage(0, GameLanguage.FormatLangName(0)));
                CreateSelection(GameLanguage.FormatLangName(1),() => SettingsScreen.ChangeLanguage(1, GameLanguage.FormatLangName(1)));
                CreateSelection(GameLanguage.FormatLangName(2),() => SettingsScreen.ChangeLanguage(2, GameLanguage.FormatLangName(2)));
                CreateSelection(GameLanguage.FormatLangName(3),() => SettingsScreen.ChangeLanguage(3, GameLanguage.FormatLangName(3)));
                CreateSelection(GameLanguage.FormatLangName(4),() => SettingsScreen.ChangeLanguage(4, GameLanguage.FormatLangName(4)));
                CreateSelection(GameLanguage.FormatLangName(5),() => SettingsScreen.ChangeLanguage(5, GameLanguage.FormatLangName(5)));
                CreateSelection(GameLanguage.FormatLangName(6),() => SettingsScreen.ChangeLanguage(6, GameLanguage.FormatLangName(6)));
                CreateSelection(GameLanguage.FormatLangName(7),() => SettingsScreen.ChangeLanguage(7, GameLanguage.FormatLangName(7)));
                CreateSelection(GameLanguage.FormatLangName(8),() => SettingsScreen.ChangeLanguage(8, GameLanguage.FormatLangName(8)));
                ButtonSelection _kr = CreateSelection(GameLanguage.FormatLangName(9),() => SettingsScreen.ChangeLanguage(9, GameLanguage.FormatLangName(9)));
                ButtonSelection _cn = CreateSelection(GameLanguage.FormatLangName(10),() => SettingsScreen.ChangeLanguage(10, GameLanguage.FormatLangName(10)));
                ButtonSelection _tc = CreateSelection(GameLanguage.FormatLangName(11),() => SettingsScreen.ChangeLanguage(11, GameLanguage.FormatLangName(11)));
                ButtonSelection _jp = CreateSelection(GameLanguage.FormatLangName(12),() => SettingsScreen.ChangeLanguage(12, GameLanguage.FormatLangName(12)));

                // These four entries take the font asset returned for their own language, and
                // SetLanguageFont is skipped for this type so that these fonts stay in place.
                _kr.GetActionText().font = GameSettings.GetFontAssetByLang(GameSettings.LANGUAGE_SHORTENED.KOR);
                _cn.GetActionText().font = GameSettings.GetFontAssetByLang(GameSettings.LANGUAGE_SHORTENED.CNS);
                _tc.GetActionText().font = GameSettings.GetFontAssetByLang(GameSettings.LANGUAGE_SHORTENED.CNT);
                _jp.GetActionText().font = GameSettings.GetFontAssetByLang(GameSettings.LANGUAGE_SHORTENED.JA);

                _kr.GetActionText().UpdateFontAsset();
                _cn.GetActionText().UpdateFontAsset();
                _tc.GetActionText().UpdateFontAsset();
                _jp.GetActionText().UpdateFontAsset();
            break;
            case DROPDOWN_TYPE.DISPLAY_MODE:
                selectingDirection = 1;
                verticalLayout.reverseArrangement = false;
                // On Windows the rows use SCREEN_MODE labels 0, 2, 1 but apply modes 0, 3, 1, so
                // the saved mode maps to rows as 0 to 0, 3 to 1 and 1 to 2.
                if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    CreateSelection(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[0], () => SettingsScreen.ChangeScreenMode(0, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[0]));
                    CreateSelection(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[2], () => SettingsScreen.ChangeScreenMode(3, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[2]));
                    CreateSelection(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[1], () => SettingsScreen.ChangeScreenMode(1, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[1]));
                            
                    switch(GameSettingData.instance.fullScreenMode)
                    {
                        case 0:
                            currentSection = 0;
                        break;
                        case 1:
                            currentSection = 2;
                        break;
                        case 3:
                            currentSection = 1;
                        break;
                    }
                }
                else if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    CreateSelection(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[0], () => SettingsScreen.ChangeScreenMode(1, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[0]));
                    CreateSelection(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[2], () => SettingsScreen.ChangeScreenMode(2, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SCREEN_MODE)[2]));
                    // Two rows apply modes 1 and 2, so a saved mode of 2 gives row 1. The upper
                    // bound of 2 is clamped again to the last row by SelectNextElement.
                    currentSection = Mathf.Clamp(GameSettingData.instance.fullScreenMode - 1, 0, 2);
                }
            break;
            case DROPDOWN_TYPE.RESOLUTION:
                // Resolutions are laid out bottom to top, with row 0 at the bottom, and
                // selectingDirection is flipped to match.
                selectingDirection = -1;
                Vector2Int[] _arr = FilterResolutions();
                verticalLayout.reverseArrangement = true;
                // The saved size is matched as text against each row label. If nothing matches,
                // row 0 stays selected.
                string _res = GameSettingData.instance.screenSizeX.ToString() + "x" + GameSettingData.instance.screenSizeY.ToString();
                currentSection = 0;

                for(int i = 0; i < _arr.Length; i++)
                {
                    string _name = _arr[i].x.ToString() + "x" + _arr[i].y.ToString();
                    // Copies of the loop values captured by the lambda, so each button applies its
                    // own width and height.
                    int _x = _arr[i].x;
                    int _y = _arr[i].y;

                    CreateSelection(_name, () => SettingsScreen.ChangeResolution(_x, _y));

                    if(_res.Equals(_name))
                    {
                        currentSection = i;
                    }
                }
            break;
            case DROPDOWN_TYPE.GRAPHICS:
                currentSection = GameSettingData.instance.qualityLevel;
                selectingDirection = 1;
                verticalLayout.reverseArrangement = false;
                string[] arr = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.GRAPHICS_MODE);

                for(int i = 0; i < arr.Length; i++)
                {
                    // A per-iteration copy, because a lambda capturing the for-loop variable would
                    // see its final value.
                    int index = i;
                    CreateSelection(arr[index].ToUpper(), () => SettingsScreen.ChangeQualitySettings(index));
                }
            break;
            case DROPDOWN_TYPE.VIBRATIONS:
                selectingDirection = 1;
                // ON is row 0 and OFF row 1, so a stored 1 selects row 0 and a stored 0 selects
                // row 1; the same holds for hints and inverted crane.
                currentSection = 1 - GameSettingData.instance.vibrations;
                CreateSelection(_on, () => SettingsScreen.VibrationsMode(true, _on));
                CreateSelection(_off, () => SettingsScreen.VibrationsMode(false, _off));
                verticalLayout.reverseArrangement = false;
            break;
            case DROPDOWN_TYPE.HINTS:
                selectingDirection = 1;
                currentSection = 1 - GameSettingData.instance.hints;
                verticalLayout.reverseArrangement = false;
                CreateSelection(_on, () => SettingsScreen.HintsMode(true, _on));
                CreateSelection(_off, () => SettingsScreen.HintsMode(false, _off));
            break;
            case DROPDOWN_TYPE.INVERTED_CRANE:
                selectingDirection = 1;
                currentSection = 1 - GameSettingData.instance.invertedCrane;
                verticalLayout.reverseArrangement = false;
                CreateSelection(_on, () => SettingsScreen.InvertCraneMode(true, _on));
                CreateSelection(_off, () => SettingsScreen.InvertCraneMode(false, _off));
            break;
        }

        tableTransform.anchoredPosition = new Vector2(tableTransform.anchoredPosition.x, GetYPos(type, _isConsole));

        RecalculateList();
        // A move of 0 only highlights the saved entry and does not start a scroll; SetLerpToPos at
        // the end of Init starts it.
        SelectNextElement(0);
        // After 0.05 seconds this snaps the list to the top, while the lerp started below keeps
        // writing the position on each frame it runs.
        StartCoroutine(RectToTop());

        if(type != DROPDOWN_TYPE.LANGUAGE)
        {
            SetLanguageFont();
        }

        SetLerpToPos();
    }

    /// <summary>
    /// Vertical anchored positions for the table per option type; the console set is used only for
    /// the three on/off types.
    /// </summary>
    private const int DISPLAY_MODE_Y_POS = 273;
    private const int RESOLUTION_Y_POS = 163;
    private const int GRAPHICS_Y_POS = 53;
    private const int VIBRATIONS_Y_POS = 0;
    private const int HINTS_Y_POS = 0;
    private const int CRANE_Y_POS = 0;

    private const int VIBRATIONS_Y_CONSOLE = 60;
    private const int HINTS_Y_CONSOLE = -60;
    private const int CRANE_Y_CONSOLE = -165;

    public void SetOffAnimation()
    {
        m_animator.SetTrigger("PopOff");
        // Clearing the shared flag stops every instance's Update from reading input on later
        // frames.
        isActive = false;
    }

    public void Disable()
    {
        type = DROPDOWN_TYPE.NONE;
        this.gameObject.SetActive(false);
    }

    private void SetLanguageFont()
    {
        TextMeshProUGUI[] _txt = this.gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        
        for(int i = 0; i < _txt.Length; i++)
        {
            _txt[i].font = GameSettings.GetCurrentFontAsset();
            _txt[i].UpdateFontAsset();
        }
    }

    /// <summary>
    /// The prefab is parented under content and its position zeroed, leaving the
    /// VerticalLayoutGroup to place it; the button is added to dropDownItems so its index matches
    /// its row.
    /// </summary>
    private ButtonSelection CreateSelection(string _textToDisplay, ButtonSelection.ClickAction _action)
    {
        ButtonSelection _selection = Instantiate(dropDownItemPrefab, content);
        _selection.transform.localPosition = new Vector2(0.0f, 0.0f);
        _selection.SetupButton(_action, _textToDisplay);
        dropDownItems.Add(_selection);
        return _selection;
    }

    private Vector2Int[] FilterResolutions()
    {
        Resolution[] _currentResolution = Screen.resolutions;
        List<Vector2Int> _allowedResolutions = new List<Vector2Int>();

        for(int i = 0; i < _currentResolution.Length; i++)
        {
            float _aspectRatio = (float)_currentResolution[i].width / (float)_currentResolution[i].height;

            // Keeps ratios from 1.67 to 1.87, around 1.77. For example, 1920 by 1080 gives 1.78
            // and is kept, while 1280 by 1024 gives 1.25 and is dropped.
            if(_aspectRatio + 0.1f >= 1.77f && _aspectRatio - 0.1f <= 1.77f)
            {
                Vector2Int _res = new Vector2Int(_currentResolution[i].width, _currentResolution[i].height);
                
                // Unity can list the same size several times, once per refresh rate, so only the
                // first copy of each width and height is kept.
                if(!_allowedResolutions.Contains(_res))
                {
                    _allowedResolutions.Add(_res);
                }
            }
        }

        return _allowedResolutions.ToArray();
    }
#endregion

    private void RecalculateList()
    {
        // The table shows at most 6 rows: 3 items give a height of 3 * 115 + 15 = 360, and 10
        // items give 6 * 115 + 15 = 705. Content holds all rows, so 10 items give 10 * 115 - 15 =
        // 1135.
        int _max = Mathf.Clamp(dropDownItems.Count, 0, MAX_ELEMENT_COUNT);
        currentDeltaBetweenElementCount = _max;
        tableTransform.sizeDelta = new Vector2(tableTransform.sizeDelta.x, _max * (ELEMENT_SIZE + MARGIN_Y) + MARGIN_Y);
        content.sizeDelta = new Vector2(tableTransform.sizeDelta.x, dropDownItems.Count * (ELEMENT_SIZE + MARGIN_Y) - MARGIN_Y);
    }

    private void SetLerpToPos()
    {
        // Maps the selected index to a normalized scroll value. Unreversed, with 5 rows and row 2
        // selected, the end is 1 - 2/4 = 0.5; reversed, row 0 sits at the bottom and gives 0.
        if(verticalLayout.reverseArrangement)
        {
            lerpPosEnd = (float)currentSection / (float)(dropDownItems.Count - 1);
        }
        else
        {
            lerpPosEnd = 1.0f - (float)currentSection / (float)(dropDownItems.Count - 1);
        }

        // The lerp restarts from wherever the list is now, so a new move during a scroll continues
        // smoothly.
        lerpPosStart = scrollRect.verticalNormalizedPosition;
        lerpDelta01 = 0.0f;
        isLerping = true;
    }

    private void SelectNextElement(int _direction)
    {
        canChangeElement = false;

        int _oldSection = currentSection;
        // The move is scaled by selectingDirection and clamped to the rows, so moving past either
        // end keeps the row at that end.
        currentSection = Mathf.Clamp(currentSection + (_direction * selectingDirection), 0, dropDownItems.Count - 1);

        // The previous row is un-highlighted before the new one is highlighted, using the button's
        // pointer handlers with no event data.
        if(dropDownItems.Count > _oldSection && _oldSection != -1)
        {
            dropDownItems[_oldSection].OnPointerExit(null);
        }

        dropDownItems[currentSection].OnPointerEnter(null);

        if(currentSection == _oldSection)
        {
            return;
        }

        // Written on each move, though this code does not read it anywhere.
        currentDeltaBetweenElementCount = Mathf.Clamp(currentDeltaBetweenElementCount - _direction, 0, MAX_ELEMENT_COUNT);
        
        if(_direction != 0)
        {
            SetLerpToPos();
        }
    }

    /// <summary>
    /// Types without a case, such as LANGUAGE, fall through to the default position of 0.
    /// </summary>
    private int GetYPos(DROPDOWN_TYPE _type, bool _isConsole = false)
    {
        switch(_type)
        {
            case DROPDOWN_TYPE.VIBRATIONS:
                return _isConsole ? VIBRATIONS_Y_CONSOLE : VIBRATIONS_Y_POS;
            case DROPDOWN_TYPE.INVERTED_CRANE:
                return _isConsole ? CRANE_Y_CONSOLE : CRANE_Y_POS;
            case DROPDOWN_TYPE.HINTS:
                return _isConsole ? HINTS_Y_CONSOLE : HINTS_Y_POS;
            case DROPDOWN_TYPE.GRAPHICS:
                return GRAPHICS_Y_POS;
            case DROPDOWN_TYPE.RESOLUTION:
                return RESOLUTION_Y_POS;
            case DROPDOWN_TYPE.DISPLAY_MODE:
                return DISPLAY_MODE_Y_POS;
        }

        return VIBRATIONS_Y_POS;
    }

    private void Update()
    {
        if(inputManager == null || inputManager.Length == 0 || !isActive)
        {
            return;
        }

        for(int i = 0; i < inputManager.Length; i++)
        {
            if(inputManager[i] == null)
            {
                continue;
            }

            // Rotate input contributes an integer y. Controllers also add the rounded move-stick
            // y, and the clamp keeps the sum to one step.
            int _dir = inputManager[i].GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).y;

            if(inputManager[i].inputType == GameSettings.InputType.Controller)
            {
                _dir += Mathf.RoundToInt(inputManager[i].GetAxis(InputManager.PLAYER_ACTION.MOVE).y);
            }

            _dir = Mathf.Clamp(_dir, -1, 1);

            if(canChangeElement && _dir != 0)
            {
                ButtonSelection.DeselectCurrentMousePointer();
                // Up input gives a positive y, and negating it lowers the index, moving toward row
                // 0 at the top of an unreversed list.
                SelectNextElement(-_dir);
                inputCD = 0.0f;
            }

            if(!canChangeElement)
            {
                inputCD += Time.deltaTime;

                // After a move, a further move is allowed only once more than 0.1 seconds have
                // passed and the input has returned to neutral, so holding a direction moves just
                // one row.
                if(inputCD > 0.1f && _dir == 0)
                {
                    canChangeElement = true;
                }
            }

            // This step runs once per non-null input manager within the same frame, so with more
            // managers the scroll finishes sooner.
            if(isLerping)
            {
                lerpDelta01 = Mathf.Clamp01(lerpDelta01 + (Time.deltaTime * LERP_SPEED));

                scrollRect.verticalNormalizedPosition = Mathf.Lerp(lerpPosStart, lerpPosEnd, lerpDelta01);

                if(lerpDelta01 == 1.0f)
                {
                    isLerping = false;
                }
            }

            if(inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                // Confirm fires the highlighted button's onClick listeners, the same as a mouse
                // click, while cancel starts the close animation without applying anything.
                dropDownItems[currentSection].GetBtn().onClick.Invoke();
            }
            else if(inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
            {
                SetOffAnimation();
            }
        }
    }

    private IEnumerator RectToTop()
    {
        // Waits 0.05 seconds, then jumps the list to its top.
        yield return new WaitForSeconds(0.05f);
        scrollRect.verticalNormalizedPosition = 1.0f;
    }
}
