/*
 * A scene-level UI hub: the first instance to call Initialize becomes a static singleton, and the
 * static helpers then use its transform as the canvas, along with its sprites and lists.
 * Controller button sprites are loaded from Resources into static arrays and looked up by sprite
 * name for each controller type, and keyboard key names are shortened for display. The out-of-time
 * sequence starts in CreateOutOfTimeImage. Repeated UpdateRunOutOfTimeMaterial calls then fade a
 * saturation value from 1 to 0, and one second later SetOutOfTimeOff hides the overlay and starts
 * the win screen. DisableObjectsExcept deactivates active canvas children, records them and skips
 * registered ones.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using FMODUnity;
using TMPro;


public class UISystem : MonoBehaviour
{
    /// <summary>
    /// Each path names a sprite sheet under a Resources folder. Resources.LoadAll returns every
    /// sub-sprite of the sheet, and SelectButtonByName matches those sub-sprites by name.
    /// </summary>
    private const string XBOX_BTN_PATH = "LoadableObjects/Sprites/buttonsUIXBOX";
    private const string PS4_BTN_PATH = "LoadableObjects/Sprites/buttonsUIPS4";
    private const string PS5_BTN_PATH = "LoadableObjects/Sprites/buttonsUIPS5";
    private const string SWITCH_BTN_PATH = "LoadableObjects/Sprites/buttonsUISWITCH";
    private const string DECK_BTN_PATH = "LoadableObjects/Sprites/buttonsUIDECK";
    private const string DEFAULT_UPDOWN = "LoadableObjects/Sprites/dpadVHighlight";
    private const string BLACK_UPDOWN = "LoadableObjects/Sprites/dpadVHighlightBlack";
    private const string SWITCH_HORIZONTAL_LEFT = "LoadableObjects/Sprites/buttonsUISWITCH-LeftHorizontal";
    private const string SWITCH_HORIZONTAL_RIGHT = "LoadableObjects/Sprites/buttonsUISWITCH-RightHorizontal";
    
    public const float SCREEN_VIEWPORT_SIZE = 0.15f;

    public Material transition;
    [Header("OUT OF TIME UI")]
    [SerializeField]
    private TextMeshProUGUI m_outOfTimeText = null;
    [SerializeField]
    private Animator m_outOfTimeAnimator = null;

    [HideInInspector]
    public Animator rotationUIController, rotationUIKeyboard;

    [SerializeField]
    private Material m_runOutOftimeMaterial = null;
    /// <summary>
    /// Canvas children in this list are never deactivated by DisableObjectsExcept. Initialize
    /// replaces it with a fresh list, so only entries added after Initialize count.
    /// </summary>
    [HideInInspector]
    public List<GameObject> m_objectsIgnoreToDisable = null;

    public List<InteractionBubble> m_interactionBubbles = null;

    private static UISystem m_instance = null;
    private RawImage m_runOutOfTimeRawIMG = null;
    /// <summary>
    /// Saturation fed to the out-of-time material. CreateOutOfTimeImage sets it to 1, it falls
    /// toward 0, and at exactly 0 UpdateRunOutOfTimeMaterial stops touching the material.
    /// </summary>
    private float runOutOfTimeDeltaValue = 0f;
    /// <summary>
    /// These are static so every instance shares them. GetButtonsByControllerIndex loads any that
    /// are still null, so lookups work even for sheets Initialize does not load.
    /// </summary>
    private static Sprite[] buttonsPS4 = null;
    private static Sprite[] buttonsPS5 = null;
    private static Sprite[] buttonsXBOX = null;
    private static Sprite[] buttonsSWITCH = null;
    private static Sprite[] buttonsSWITCHHorizontalLeft = null;
    private static Sprite[] buttonsSWITCHHorizontalRight = null;
    private static Sprite[] buttonsDECK = null;
    private static Sprite upDownDefault = null;
    private static Sprite upDownBlack = null;
    /// <summary>
    /// Filled in Initialize from the uiElements sheet. SelectIconByName reads only the singleton's
    /// copy.
    /// </summary>
    private Sprite[] icons = null;
    /// <summary>
    /// Collects every child turned off by DisableObjectsExcept, and entries accumulate across
    /// calls. Nothing in this class clears or reactivates them.
    /// </summary>
    private List<GameObject> m_disabledObjects = null;


    /// <summary>
    /// Must run before any static member that dereferences m_instance. It registers the singleton,
    /// resets the lists and loads four button sheets plus the icon sheet. It then sets up dialog
    /// and transition on this canvas. The out-of-time text's parent is registered so
    /// DisableObjectsExcept never hides it.
    /// </summary>
    public void Initialize()
    {
        if(m_instance == null)
        {
            m_instance = this;
        }

        m_objectsIgnoreToDisable = new List<GameObject>();

        m_instance.m_disabledObjects = new List<GameObject>();
        m_instance.m_interactionBubbles = new List<InteractionBubble>();

        buttonsPS4 = Resources.LoadAll<Sprite>(PS4_BTN_PATH);
        buttonsPS5 = Resources.LoadAll<Sprite>(PS5_BTN_PATH);
        buttonsXBOX = Resources.LoadAll<Sprite>(XBOX_BTN_PATH);
        buttonsSWITCH = Resources.LoadAll<Sprite>(SWITCH_BTN_PATH);
        icons = Resources.LoadAll<Sprite>("LoadableObjects/Sprites/uiElements");

        // Dialog and TransitionEffect receive ReturnCanvas(), which reads m_instance, so the
        // singleton assignment above has to come first.
        Dialog.Init(ReturnCanvas());
        m_objectsIgnoreToDisable.Add(m_outOfTimeText.transform.parent.gameObject);
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, ReturnCanvas(), 0.5f, null);
        GameSettings.LoadFontAsset();
    }

    /// <summary>
    /// XBOX and PLAYSTATION4 get the default highlight sprite, and every other type, PLAYSTATION5
    /// and Switch included, gets the black one. Each sprite is loaded on its first request and then
    /// cached in a static field.
    /// </summary>
    public static Sprite GetUpDownIconByControllerType(GameSettings.CONTROLLER_TYPE _type)
    {
        if (_type == GameSettings.CONTROLLER_TYPE.XBOX || _type == GameSettings.CONTROLLER_TYPE.PLAYSTATION4)
        {
            if (upDownDefault == null)
            {
                upDownDefault = Resources.Load<Sprite>(DEFAULT_UPDOWN);
            }
        return upDownDefault;
        }

        if (upDownBlack == null)
            upDownBlack = Resources.Load<Sprite>(BLACK_UPDOWN);

        return upDownBlack;

    }

    /// <summary>
    /// Creates the list if needed but still requires m_instance to exist.
    /// AddObjectsToIgnoreDisable, by contrast, silently returns when there is no singleton.
    /// </summary>
    public static void AddInteractionBubble(InteractionBubble _interactionBubble)
    {
        if(m_instance.m_interactionBubbles == null)
        {
            m_instance.m_interactionBubbles = new List<InteractionBubble>();
        }

        m_instance.m_interactionBubbles.Add(_interactionBubble);
    }

    public static void AddObjectsToIgnoreDisable(GameObject _objectToIgnore)
    {
        if(m_instance == null)
        {
            return;
        }
        m_instance.m_objectsIgnoreToDisable.Add(_objectToIgnore);
    }

    /// <summary>
    /// Without a custom camera this uses the CameraController singleton's camera. Per Unity's
    /// WorldToScreenPoint, x and y are pixels and z is the distance from the camera.
    /// </summary>
    public static Vector3 ConvertToScreenPos(Vector3 position, Camera _customCamera = null)
    {

        if(_customCamera != null)
        {
            return _customCamera.WorldToScreenPoint(position);
        }

        position = CameraController.m_instance.ReturnCamera().WorldToScreenPoint(position);

        return position;
    }

    /// <summary>
    /// Inputs of three characters or fewer come back unchanged. Longer ones go through the
    /// substring replacements first and are then matched whole. For example, "KEYPADPLUS" becomes
    /// "PLUS" and then "+", while "NUMPADENTER" becomes "ENT".
    /// </summary>
    public static string FormKeyboardInputString(string _input)
    {
        if (_input.Length > 3)
        {
            _input = _input.Replace("NUMPAD", "");
            _input = _input.Replace("KEYPAD", "");
            _input = _input.Replace("LEFT", "L ");
            _input = _input.Replace("RIGHT", "R ");
            _input = _input.Replace("ENTER", "ENT");

            switch (_input)
            {
                case "PLUS":
                    _input = "+";
                    break;
                case "MINUS":
                    _input = "‑";
                    break;
                case "MULTIPLY":
                    _input = "*";
                    break;
                case "DIVIDE":
                    _input = "/";
                    break;
                case "PERIOD":
                    _input = ".";
                    break;
                case "ESCAPE":
                    _input = "Esc";
                    break;
                case "UP ARROW":
                    _input = "↑";
                    break;
                case "DOWN ARROW":
                    _input = "↓";
                    break;
                case "RIGHT ARROW":
                    _input = "→";
                    break;
                case "LEFT ARROW":
                    _input = "←";
                    break;
                case "DELETE":
                    _input = "DEL";
                    break;
            }
        }

        return _input;
    }
    
    /// <summary>
    /// Scans the sheet for the given controller type linearly and returns the first sprite whose
    /// name equals _action. If no sprite matches, it returns null.
    /// </summary>
    public static Sprite SelectButtonByName(string _action, GameSettings.CONTROLLER_TYPE _playerControllerIndex)
    {
        Sprite returnSprite = null;
        Sprite[] buttons = GetButtonsByControllerIndex(_playerControllerIndex);
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].name == _action)
            {
                return buttons[i];
            }
        }

        return returnSprite;

    }

    /// <summary>
    /// Same linear name match over the singleton's icon sheet. It returns null when no icon has
    /// that name.
    /// </summary>
    public static Sprite SelectIconByName(string _name)
    {
        Sprite returnSprite = null;

        for(int i = 0; i < m_instance.icons.Length; i++)
        {
            if(m_instance.icons[i].name == _name)
            {
                return m_instance.icons[i];
            }
        }

        return returnSprite;
    }

    /// <summary>
    /// Each call lowers the value by twice the frame's delta time, so calling it every frame fades
    /// from 1 to 0 in about half a second. At 60 fps each step is roughly 0.033. Clamp01 makes the
    /// value land on exactly 0, which the early return then treats as finished. It also keeps calls
    /// made before CreateOutOfTimeImage away from the unset RawImage.
    /// </summary>
    public static void UpdateRunOutOfTimeMaterial()
    {
        if (m_instance.runOutOfTimeDeltaValue == 0)
            return;

        m_instance.runOutOfTimeDeltaValue = Mathf.Clamp01(m_instance.runOutOfTimeDeltaValue - Time.deltaTime * 2f);
        m_instance.m_runOutOfTimeRawIMG.material.SetFloat("_Saturation", m_instance.runOutOfTimeDeltaValue);

    }

    /// <summary>
    /// Builds a full-screen RawImage that shows the camera's target texture through the out-of-time
    /// material. As first sibling it draws behind the other canvas children, while the text's
    /// parent is moved last so the text draws on top. It then blocks player input, plays the
    /// level-finish cue and schedules SetOutOfTimeOff one second later.
    /// </summary>
    public static void CreateOutOfTimeImage()
    {
        m_instance.runOutOfTimeDeltaValue = 1f;

        m_instance.m_runOutOfTimeRawIMG = new GameObject("OutOfTimeFX").AddComponent<RawImage>();

        m_instance.m_runOutOfTimeRawIMG.transform.SetParent(ReturnCanvas());
        m_instance.m_runOutOfTimeRawIMG.transform.SetAsFirstSibling();

        m_instance.m_runOutOfTimeRawIMG.texture = CameraController.m_instance.ReturnCameraTargetTexture();

        m_instance.m_runOutOfTimeRawIMG.material = m_instance.m_runOutOftimeMaterial;

        RectTransform _rect = m_instance.m_runOutOfTimeRawIMG.rectTransform;
        // A new RectTransform is anchored at the parent's centre, so a zero position centres the
        // image. The size is set to the screen's pixel dimensions.
        _rect.anchoredPosition = Vector2.zero;
        _rect.sizeDelta = new Vector2(Screen.width, Screen.height);

        m_instance.m_outOfTimeText.transform.parent.SetAsLastSibling();

        string[] _out_of_time = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.OUT_OF_TIME);

        // Random.Range with integers excludes the upper bound, so the index always falls inside
        // the localized line array.
        m_instance.m_outOfTimeText.text = _out_of_time[Random.Range(0, _out_of_time.Length)];
        m_instance.m_outOfTimeText.gameObject.SetActive(true);

        m_instance.m_outOfTimeAnimator.SetTrigger("Pop");

        GameManager.enablePlayerInput = false;
        RuntimeManager.PlayOneShot(GameManager.m_instance.GetLevelFinishCue());

        GameManager.m_instance.InvokeActionAfterTime(1f, delegate()
        {
            SetOutOfTimeOff();
        });
    }

    /// <summary>
    /// Clearing targetTexture sends the camera's output back to the screen. The RawImage is only
    /// disabled, not destroyed.
    /// </summary>
    private static void SetOutOfTimeOff()
    {
        m_instance.m_outOfTimeText.gameObject.SetActive(false);
        m_instance.m_runOutOfTimeRawIMG.enabled = false;
        CameraController.m_instance.ReturnCamera().targetTexture = null;
        WinScreenUI.instance.Init();
        GameTime.SetGameSpeed(GameTime.GAME_SPEED.NORMAL);
    }

    public static Transform ReturnCanvas()
    {
        return m_instance.transform;
    }

    /// <summary>
    /// Walks direct children of the canvas only. Despite its name, _disableObject being true means
    /// the child is listed in _objectsNotToDisable and stays active. Children that are already
    /// inactive or are on the ignore list are left alone, so a second call never records the same
    /// child again. A null array turns off every other active child.
    /// </summary>
    public static void DisableObjectsExcept(GameObject[] _objectsNotToDisable)
    {
        for (int i = 0; i < m_instance.transform.childCount; i++)
        {
            bool _disableObject = false;
            GameObject _childObject = m_instance.transform.GetChild(i).gameObject;
            if (m_instance.m_objectsIgnoreToDisable.Contains(_childObject) == false)
            {
                if(_childObject.activeInHierarchy == true)
                {
                    if (_objectsNotToDisable != null)
                    {
                        for (int j = 0; j < _objectsNotToDisable.Length; j++)
                        {
                            if (_childObject == _objectsNotToDisable[j])
                            {
                                _disableObject = true;
                                break;
                            }
                        }
                    }

                    if (!_disableObject)
                    {
                        m_instance.m_disabledObjects.Add(_childObject);
                        _childObject.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The null check lets this run before any bubble has been registered. Otherwise SetInactive is
    /// called on every registered bubble.
    /// </summary>
    public static void DisableInteractionBubbles()
    {
        if(m_instance.m_interactionBubbles == null)
        {
            return;
        }

        for(int i = 0; i < m_instance.m_interactionBubbles.Count; i++)
        {
            m_instance.m_interactionBubbles[i].SetInactive();
        }
    }

    /// <summary>
    /// On each call it loads any sheet that is still null, so the first call loads all seven,
    /// including the DECK and Joy-Con sheets that only this method loads. A controller type with no
    /// case returns null.
    /// </summary>
    private static Sprite[] GetButtonsByControllerIndex(GameSettings.CONTROLLER_TYPE _controllerType)
    {
        if (buttonsXBOX == null)
            buttonsXBOX = Resources.LoadAll<Sprite>(XBOX_BTN_PATH);

        if (buttonsPS4 == null)
            buttonsPS4 = Resources.LoadAll<Sprite>(PS4_BTN_PATH);

        if (buttonsPS5 == null)
            buttonsPS5 = Resources.LoadAll<Sprite>(PS5_BTN_PATH);

        if (buttonsSWITCH == null)
            buttonsSWITCH = Resources.LoadAll<Sprite>(SWITCH_BTN_PATH);

        if (buttonsDECK == null)
            buttonsDECK = Resources.LoadAll<Sprite>(DECK_BTN_PATH);

        if (buttonsSWITCHHorizontalLeft == null)
            buttonsSWITCHHorizontalLeft = Resources.LoadAll<Sprite>(SWITCH_HORIZONTAL_LEFT);

        if (buttonsSWITCHHorizontalRight == null)
            buttonsSWITCHHorizontalRight = Resources.LoadAll<Sprite>(SWITCH_HORIZONTAL_RIGHT);

        switch (_controllerType)
        {
            case GameSettings.CONTROLLER_TYPE.XBOX:
                return buttonsXBOX;
            case GameSettings.CONTROLLER_TYPE.PLAYSTATION5:
                return buttonsPS5;
            case GameSettings.CONTROLLER_TYPE.PLAYSTATION4:
                return buttonsPS4;
            case GameSettings.CONTROLLER_TYPE.SWITCH:
                return buttonsSWITCH;
            case GameSettings.CONTROLLER_TYPE.DECK:
                return buttonsDECK;
            case GameSettings.CONTROLLER_TYPE.SWITCH_JOYCON_R:
                return buttonsSWITCHHorizontalRight;
            case GameSettings.CONTROLLER_TYPE.SWITCH_JOYCON_L:
                return buttonsSWITCHHorizontalLeft;           
        }
        return null;
    }

}
