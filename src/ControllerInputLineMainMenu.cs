/*
 * Shows the bottom bar of controller hints for select, back, up/down and left/right. It appears
 * only when the watched InputManager uses a controller, and inside a level only while the game is
 * paused. Labels come from the level-selection text array and are set again whenever the language
 * changes. Button icons follow the input manager's bindings and controller type. Every visibility
 * method first checks that controller input is in use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerInputLineMainMenu : MonoBehaviour
{
    #region Variables
    public static ControllerInputLineMainMenu instance;
    /// <summary>
    /// Chooses the left/right label: change level visual on level selection, change character
    /// otherwise.
    /// </summary>
    [SerializeField] private bool isOnLevelSelection;
    [SerializeField] private TextMeshProUGUI m_selectText, m_cancelText, m_upDownText, m_rightLeftText;
    [SerializeField] private TextMeshProUGUI[] versionText;
    [SerializeField] private Image upDown, rightLeft;
    [Space(10), Header("SWITCH ONLY")]
    [SerializeField] private Sprite switchDpadHandheld;
    [SerializeField] private Sprite switchDpadFull, switchDpadJoyVertical, switchDpadJoyHorizontal;
    [SerializeField] private GameObject[] buttonOutlines;
    [SerializeField] private Image backImg, SelectImg;
    /// <summary>
    /// When left empty, the first player's InputManager is used, looked up lazily by Start and
    /// CheckIfValid.
    /// </summary>
    [SerializeField, Space(10), Header("SET ONLY IN MAIN MENU")] private InputManager inputMgr;
    #endregion

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        TryToSetActive(true);
        SetLanguage();
        // Removed first, so a Reset leaves one subscription; OnDestroy removes it.
        GameLanguage.OnLangChange -= SetLanguage;
        GameLanguage.OnLangChange += SetLanguage;

        if (versionText != null)
        {
            for (int i = 0; i < versionText.Length; i++)
            {
                // Every label in versionText gets "v" followed by the application version.
                versionText[i].text = "v" + Application.version;
            }
        }

        if(inputMgr == null)
        {
            inputMgr = PlayerManager.ReturnPlayers()[0].inputManager;
        }

        // Back and select icons come from the CANCEL and INTERACTION bindings. The up/down and
        // left/right images share one icon for the controller type.
        backImg.sprite = UISystem.SelectButtonByName(inputMgr.GetAction(InputManager.PLAYER_ACTION.CANCEL).ToString(), inputMgr.controllerType);
        SelectImg.sprite = UISystem.SelectButtonByName(inputMgr.GetAction(InputManager.PLAYER_ACTION.INTERACTION).ToString(), inputMgr.controllerType);
        rightLeft.sprite = upDown.sprite = UISystem.GetUpDownIconByControllerType(inputMgr.controllerType);

        SetSwitchDpads();
    }

    private void SetLanguage()
    {
        m_selectText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[(int)GameLanguage.LEVEL_SELECTION.SELECT];
        m_cancelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[(int)GameLanguage.LEVEL_SELECTION.RETURN];

        m_upDownText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[(int)GameLanguage.LEVEL_SELECTION.CHANGE_LEVEL];
        if(isOnLevelSelection)
        {
            m_rightLeftText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)
                [(int)GameLanguage.LEVEL_SELECTION.CHANGE_LEVEL_VISUAL];
        }
        else
        {
            m_rightLeftText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)
                [(int)GameLanguage.LEVEL_SELECTION.CHANGE_CHARACTER];
        }
    }

    /// <summary>
    /// Starts the setup again; SetLanguage stays subscribed to OnLangChange once.
    /// </summary>
    public void Reset()
    {
        Start();
        CheckIfValid();
    }

    private void OnDestroy()
    {
        GameLanguage.OnLangChange -= SetLanguage;
    }

    #region Switch
    public void SetSwitchDpads()
    {

    }
    #endregion

    public void TryToSetActive(bool _state)
    {
        // Inside a level that is not paused, the bar is always hidden, whatever _state is.
        if (GameManager.m_instance != null && GameManager.m_instance.levelState != GameManager.LEVEL_STATE.PAUSED){ this.gameObject.SetActive(false); return; }

        // For keyboard input, the bar is hidden and _state is ignored.
        if(!CheckIfValid())
        {
            if(this.gameObject.activeInHierarchy)
                this.gameObject.SetActive(false);
            return;
        }


        this.gameObject.SetActive(_state);
    }

    /// <summary>
    /// The three toggles below do nothing unless the input is a controller; each shows or hides a
    /// single label.
    /// </summary>
    public void BackBtnSetActive(bool _state)
    {
        if (!CheckIfValid()) { return; }
        m_cancelText.gameObject.SetActive(_state);
    }

    public void UpDownSetActive(bool _state)
    {
        if (!CheckIfValid()) { return; }
        m_upDownText.gameObject.SetActive(_state);
    }

    public void LeftRightSetActive(bool _state)
    {
        if (!CheckIfValid()) { return; }
        m_rightLeftText.gameObject.SetActive(_state);
    }

    public void OpenDiscord()
    {
        Application.OpenURL("https://discord.gg/exampleinvite");
    }

    public void OpenYoutube()
    {
        Application.OpenURL("https://www.youtube.com/@examplechannel");
    }

    /// <summary>
    /// Fills inputMgr from the first player when it is unset. Only controller input counts as
    /// valid.
    /// </summary>
    private bool CheckIfValid()
    {
        if(inputMgr == null)
        {
            inputMgr = PlayerManager.ReturnPlayers()[0].inputManager;
        }
        return inputMgr.inputType == GameSettings.InputType.Controller;
    }
}
