/*
 * Runs the character select screen for one or two local players. Each player's skin is chosen
 * here, a preview prefab is spawned under that player's container, the matching grid cell is
 * marked, and the choice is written to the current save slot. Update polls player 1 every frame,
 * then handles player 2 joining or leaving, then player 2 navigation, then start and back. Stick,
 * d-pad or key steps become moves through a four-column grid of CharSelectionCell entries. Player
 * 2 join prompts follow the second InputManager's device. Starting fades the audio, saves, and
 * loads the next scene after a transition.
 */
using FMODUnity;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharSelectionManager : MonoBehaviour
{
    #region Variables
    //Sigleton
    public static CharSelectionManager instance;
    /// <summary>
    /// Previews are rendered at 512x1024, and the grid has 4 columns: one vertical step moves the
    /// index by 4.
    /// </summary>
    private const int RAW_TEXTURE_WIDTH = 512, RAW_TEXTURE_HEIGHT = 1024, COLUMN_COUNT = 4;

    [SerializeField] private Color32 selectedP1;
    [SerializeField] private Color32 selectedP2, notSelected;
    [SerializeField] private MainMenuUIController mainMenuController;
    [SerializeField] private ButtonSelection startBtn;

    [Space(5)]
    [SerializeField] private Camera m_p1Camera;
    [SerializeField] private Camera m_p2Camera;

    [Space(5)]
    [SerializeField] private GameObject m_joinKeyboardInput;
    [SerializeField] private TextMeshProUGUI m_keyboardInputText;
    [SerializeField] private GameObject m_joinControllerInput, m_joinSwitchInput;
    [SerializeField] private Image m_controllerJoinInputImage;

    [Space(5)]
    [SerializeField] private RawImage m_p1Raw;
    [SerializeField] private RawImage m_p2Raw;
    [SerializeField] private Transform m_p1CharCont, m_p2CharCont;
    [SerializeField] private CharSelectionCell[] m_charSelectionCells;

    [Space(5)]
    [SerializeField] private GameObject m_p2JoinedCont;
    [SerializeField] private Image m_p2LeaveImg;
    [SerializeField] private TextMeshProUGUI m_p2LeaveInput;

    [SerializeField] private GameObject m_p2NotJoinedCont;
    [SerializeField] private GameObject nonConnectedCont;
    [SerializeField] private TMP_Text p2ControllerNotDetectedText, p2ControllerReqText;

    [Space(5)]
    [SerializeField] private GameObject m_p2OnlineJoinCont;
    [SerializeField] private TextMeshProUGUI joinCodeText;

    [Space(10)]
    [SerializeField]private InputManager p1InputMgr, p2InputMgr;

    [Space(10)]
    [SerializeField, ParamRef]
    private string globalParam;
    [SerializeField] private AudioFadeOutController audioFadeOutController;

    public Color32 P1Color { get { return selectedP1; } } 

    public Color32 P2Color { get { return selectedP2; } } 
    public Color32 NotSelected { get { return notSelected; } } 

    [SerializeField] private CharacterSelectionLocalize localize;

    /// <summary>
    /// Last grid index per player: x holds player 1's index and y holds player 2's. Start seeds
    /// both from the saved skin IDs.
    /// </summary>
    private Vector2Int currentSelectedIndex;
    private GameObject m_currentCharSelectedP1, m_currentCharSelectedP2;
    private Skin m_p1SkinSelected;
    private Skin m_p2SkinSelected;
    /// <summary>
    /// p1CanClick and p2CanClick gate stick navigation so one push moves one cell.
    /// enablePlayerInput is cleared once the scene transition starts.
    /// </summary>
    private bool p1CanClick, p2CanClick, enablePlayerInput;
    #endregion

    #region Awake n Start
    private void Awake()
    {
        // CharSelectionCell reads the colours and calls SelectSkin through this static.
        instance = this;
        TwoOptionPopUp.isActive = false;
    }

    private void OnEnable()
    {
        // Restores the saved skins on each enable. Player 2's skin is restored only if player 2 is
        // still marked as joined in GameSettings.
        SelectSkin(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID), Player.PLAYER_INDEX.PLAYER_1);        

        if (GameSettings.isP2Joined) { SelectSkin(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID), Player.PLAYER_INDEX.PLAYER_2); }
        SetP2JoinInputButton();

        //Set localization
        localize.UpdateLocale();

        //Audio
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(globalParam, 1);
    }

    /// <summary>
    /// Start runs after the first OnEnable and sets enablePlayerInput; SelectSkin ignores every
    /// call while that flag is false.
    /// </summary>
    private void Start()
    {
        enablePlayerInput = true;

        m_p2JoinedCont.SetActive(false);
        m_p2NotJoinedCont.SetActive(true);

        SetP2JoinInputButton();

        // Destroys the join prompt of another input kind, so the join UI shows only the keyboard
        // and controller prompts.
        Destroy(m_joinSwitchInput.gameObject);
        p1CanClick = p2CanClick = true;

        //Set raw texture for P1 and P2
        m_p1Camera.targetTexture = new RenderTexture(RAW_TEXTURE_WIDTH, RAW_TEXTURE_HEIGHT, 8);
        m_p2Camera.targetTexture = new RenderTexture(RAW_TEXTURE_WIDTH, RAW_TEXTURE_HEIGHT, 8);
        m_p1Raw.texture = m_p1Camera.targetTexture;
        m_p2Raw.texture = m_p2Camera.targetTexture;

        //Set button action
        startBtn.SetupButton(() => { MoveToLevelSelection(); });

        //Player spawns
        currentSelectedIndex = new Vector2Int(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID, GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID);

        SelectSkin(Skin.GetSkinByIndex(currentSelectedIndex.x), Player.PLAYER_INDEX.PLAYER_1);
        if (GameSettings.isP2Joined) 
        { P2Join(); }
    }
    #endregion

    #region Move Scene
    private void MoveToLevelSelection()
    {
        // Turned off first, so SelectSkin and Update ignore further input during the fade.
        enablePlayerInput = false;
        startBtn.GetBtn().interactable = false;
        mainMenuController.ClearOnDeviceChange();
        audioFadeOutController.FadeOut();
        // The scene loads only when the 0.5-second transition-out finishes. The save on the next
        // line runs at once, so the chosen skin IDs are stored before the transition ends.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, transform.parent, 0.5f, () =>
        {
            SceneManager.LoadScene(2);
        });
        GameSaveData.Save();
    }
    #endregion

    #region Join/Leave P2
    /// <summary>
    /// Rebuilds player 2's join area from the second InputManager's device.
    /// </summary>
    public void SetP2JoinInputButton()
    {
        // Runs only when a second InputManager is assigned.
        if(p2InputMgr == null) { return; }

        bool isSteamDeck = false;
        isSteamDeck = SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck();

        bool isJoySticked = p2InputMgr.inputType == GameSettings.InputType.Controller;
        // With no device, or with a keyboard while on a Steam Deck, the "controller required"
        // prompt replaces the join prompt, the start button is hidden, and a joined player 2 is
        // removed.
        if(p2InputMgr.GetDevice() == null || (isSteamDeck && (p2InputMgr.GetDevice() is Keyboard)))
        {
            p2ControllerNotDetectedText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SECONDARY_CONTROLLER_PROMPT)[0];
            p2ControllerReqText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SECONDARY_CONTROLLER_PROMPT)[1];
            nonConnectedCont.SetActive(true);
            m_joinControllerInput.SetActive(false);
            m_p2NotJoinedCont.SetActive(false);
            m_p2LeaveImg.gameObject.SetActive(false);

            startBtn.gameObject.SetActive(false);

            // P2Leave re-shows the not-joined panel, so it is hidden again here to keep only the
            // controller prompt visible.
            if (GameSettings.isP2Joined) { P2Leave(); m_p2NotJoinedCont.SetActive(false); }
        }
        else
        {
            nonConnectedCont.SetActive(false);

            // The not-joined panel is shown only while player 2 is out; a joined player 2 keeps
            // the joined panel.
            if(!GameSettings.isP2Joined)
            {
                m_p2NotJoinedCont.SetActive(true);
            }

            if (isJoySticked)
            {
                // Controller prompts use the button icon for player 2's CANCEL and INTERACTION
                // bindings on that controller type. Keyboard prompts use fixed key names that
                // match the ESC and Space checks in P2WaitForJoinAction.
                m_p2LeaveImg.sprite = UISystem.SelectButtonByName(p2InputMgr.GetAction(InputManager.PLAYER_ACTION.CANCEL), p2InputMgr.controllerType);
                m_controllerJoinInputImage.sprite = UISystem.SelectButtonByName(p2InputMgr.GetAction(InputManager.PLAYER_ACTION.INTERACTION), p2InputMgr.controllerType);
            }
            else
            {
                m_p2LeaveInput.text = "ESC";
                m_keyboardInputText.text = "SPACE";
            }

            // The start button is shown only to a keyboard player 1; a controller player 1 starts
            // with INTERACTION in Update, which needs only the button to be interactable.
            if(p1InputMgr.inputType == GameSettings.InputType.Controller)
            {
                startBtn.gameObject.SetActive(false);
            }
            else
            {
                startBtn.gameObject.SetActive(true);
            }

            // Exactly one join prompt and one leave prompt are visible, chosen by player 2's input
            // type.
            m_joinKeyboardInput.SetActive(!isJoySticked);
            m_joinControllerInput.SetActive(isJoySticked);
            m_p2LeaveImg.gameObject.SetActive(isJoySticked);
            m_p2LeaveInput.gameObject.SetActive(!isJoySticked);
        }
    }

    /// <summary>
    /// Joins player 2 directly and starts it on the skin saved for player 1. This hides both the
    /// not-joined panel and the online join panel.
    /// </summary>
    public void OnlineP2Join()
    {
        GameSettings.isP2Joined = true;
        SelectSkin(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID), Player.PLAYER_INDEX.PLAYER_2);
        m_p2JoinedCont.SetActive(true);
        m_p2NotJoinedCont.SetActive(false);
        m_p2OnlineJoinCont.SetActive(false);
    }
    #endregion

    #region Change Skin
    /// <summary>
    /// Select an available character for the given player
    /// </summary>
    public void SelectSkin(Skin _skin, Player.PLAYER_INDEX _playerIndex)
    {
        if (!enablePlayerInput) { return; }

        // For either player, the steps are the same. The old preview is dropped, the old cell is
        // unmarked, and the new skin is stored and saved by ID. Then its selectionPrefab is
        // spawned at the container's origin, and its cell is marked.
        if (_playerIndex == Player.PLAYER_INDEX.PLAYER_1)
        {
            // If the player reselects the same skin, nothing happens, and the existing preview is
            // kept.
            if (CheckIfCanChange(_skin, m_p1SkinSelected, m_currentCharSelectedP1))
            {
                //Return p1 skin cell to normal color
                if (m_p1SkinSelected != null) { GetCellBySkin(m_p1SkinSelected).SetSelected(Player.PLAYER_INDEX.PLAYER_1, false); }

                //Set new p1 skin data
                m_p1SkinSelected = _skin;
                GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID = m_p1SkinSelected.ID;

                //Set p1 Skin
                m_currentCharSelectedP1 = Instantiate(m_p1SkinSelected.selectionPrefab, m_p1CharCont, false);
                m_currentCharSelectedP1.transform.localPosition = Vector3.zero;

                //Set p1 skin cell to selected color
                GetCellBySkin(m_p1SkinSelected).SetSelected(Player.PLAYER_INDEX.PLAYER_1, true);
            }
        }
        else
        {
            if (CheckIfCanChange(_skin, m_p2SkinSelected, m_currentCharSelectedP2))
            {
                //Return p2 skin cell to normal color
                if (m_p2SkinSelected != null) { GetCellBySkin(m_p2SkinSelected).SetSelected(Player.PLAYER_INDEX.PLAYER_2, false); }

                //Set new p2 skin data
                m_p2SkinSelected = _skin;
                GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID = m_p2SkinSelected.ID;

                //Set p2 Skin
                m_currentCharSelectedP2 = Instantiate(m_p2SkinSelected.selectionPrefab, m_p2CharCont, false);
                m_currentCharSelectedP2.transform.localPosition = Vector3.zero;

                //Set p2 skin cell to selected color
                GetCellBySkin(m_p2SkinSelected).SetSelected(Player.PLAYER_INDEX.PLAYER_2, true);
            }
        }

    }

    public void SelectSkinByIndex(int _skinIndex, Player.PLAYER_INDEX _pIndex)
    {
        // Index runs in the order of m_charSelectionCells, which is also the grid order used by
        // navigation.
        SelectSkin(m_charSelectionCells[_skinIndex].SkinData, _pIndex);
    }

    /// <summary>
    /// Check if player are not selecting the same skin and destory the previouse skin
    /// </summary>
    private bool CheckIfCanChange(Skin _skin, Skin _target, GameObject _targetToDestroy)
    {
        if (_skin == _target) { return false; }
        else
        {
            if (_targetToDestroy != null) { Destroy(_targetToDestroy); }
            return true;
        }
    }

    /// <summary>
    /// Restores player 2 to the last grid index kept in currentSelectedIndex.y.
    /// </summary>
    private void P2Join()
    {
        SelectSkin(Skin.GetSkinByIndex(currentSelectedIndex.y), Player.PLAYER_INDEX.PLAYER_2);
        GameSettings.isP2Joined = true;
        m_p2JoinedCont.SetActive(true);
        m_p2NotJoinedCont.SetActive(false);
    }

    private bool P2WaitForJoinAction()
    {
        if (!GameSettings.isP2Joined)
        {
            // No join while the "controller required" prompt is shown.
            if (!nonConnectedCont.activeSelf && (Input.GetKeyDown(KeyCode.Space) || (p2InputMgr.inputType == GameSettings.InputType.Controller && p2InputMgr.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))))
            {
                P2Join();
                return true;
            }
        }
        else
        {
            // Controller CANCEL or PAUSE counts only for a controller player 2. A keyboard player
            // 2 leaves with Escape.
            bool leaveInput = (p2InputMgr.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || p2InputMgr.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
                && p2InputMgr.inputType == GameSettings.InputType.Controller;
            if ((p2InputMgr.inputType == GameSettings.InputType.Keyboard && Input.GetKeyDown(KeyCode.Escape)) || leaveInput)
            {
                //Leave Game
                P2Leave();
                
                // Refreshed after leaving so the join prompts match player 2's device again.
                SetP2JoinInputButton();
                // True on join or leave, and Update then skips the rest of the frame, so the same
                // press is not also read as a move, start or back.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears player 2's mark and skin. The preview object stays in place until player 2's next
    /// selection, when CheckIfCanChange destroys it.
    /// </summary>
    private void P2Leave()
    {
        if (m_p2SkinSelected != null)
        {
            GetCellBySkin(m_p2SkinSelected).SetSelected(Player.PLAYER_INDEX.PLAYER_2, false);
            m_p2SkinSelected = null;
        }
        m_p2JoinedCont.SetActive(false);
        m_p2NotJoinedCont.SetActive(true);
        GameSettings.isP2Joined = false;
    }
    #endregion

    #region Helper Function
    /// <summary>
    /// Linear search by reference. It returns null when no cell holds the skin, and SelectSkin uses
    /// the result without checking, so every selectable skin needs a cell in m_charSelectionCells.
    /// </summary>
    private CharSelectionCell GetCellBySkin(Skin _targetSkin)
    {
        for (int i = 0; i < m_charSelectionCells.Length; i++)
        {
            if (m_charSelectionCells[i].SkinData == _targetSkin)
            {
                return m_charSelectionCells[i];
            }
        }

        return null;
    }

    /// <param name="_index">Vector2: x as Horizontal, y as Vertical</param>
    private void SelectSkinByIndexChange(Vector2Int _index, Player.PLAYER_INDEX _pIndex)
    {
        // Moves through the flat cell array as a grid. A vertical step takes priority, and +1 (up)
        // subtracts one row. For example, index 5 with y = 1 gives 5 - 4 = 1. Otherwise x moves by
        // one, so index 3 with x = 1 gives 4, the first cell of the next row.
        int index = _pIndex == Player.PLAYER_INDEX.PLAYER_1 ? currentSelectedIndex.x : currentSelectedIndex.y;
        if (_index.y == 1 || _index.y == -1)
        {
            index -= _index.y * COLUMN_COUNT;
        }
        else
        {
            index += _index.x;
        }

        // Clamped rather than wrapped: from index 1, up gives -3, which becomes 0.
        index = Mathf.Clamp(index, 0, m_charSelectionCells.Length - 1);

        if(!GameSettings.developmentMode)
        {
            // A locked target cancels the move, so the stored index stays on the current cell.
            if (m_charSelectionCells[index].SkinData.isLockedFromStart &&
                !GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked.Contains(m_charSelectionCells[index].SkinData.ID))
                return;
        }

        SelectSkin(m_charSelectionCells[index].SkinData, _pIndex);

        if (_pIndex == Player.PLAYER_INDEX.PLAYER_1)
            { p1CanClick = false; currentSelectedIndex = new Vector2Int(index, currentSelectedIndex.y); }
        else { p2CanClick = false; currentSelectedIndex = new Vector2Int(currentSelectedIndex.x, index); }
    }
    #endregion

    #region Controller Skin Selection
    private void SkinSelectionInput(InputManager _pInput)
    {
        // Turns stick or key input into one cell step per push. ROTATE and, for controllers, MOVE
        // are added together and then clamped to -1..1 per axis.
        bool canChange = _pInput.playerIndex == Player.PLAYER_INDEX.PLAYER_1 ? p1CanClick : p2CanClick;
        Vector2Int inputValue = new Vector2Int((int)_pInput.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x
            , (int)_pInput.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).y);

        if(_pInput.inputType == GameSettings.InputType.Controller)
        {
            inputValue += new Vector2Int(Mathf.RoundToInt(_pInput.GetAxis(InputManager.PLAYER_ACTION.MOVE).x),
                                        Mathf.RoundToInt(_pInput.GetAxis(InputManager.PLAYER_ACTION.MOVE).y));
        }

        inputValue = new Vector2Int(Mathf.Clamp(inputValue.x, -1, 1), Mathf.Clamp(inputValue.y, -1, 1));
        // Input back at zero re-arms navigation. A held direction therefore moves one cell and
        // does not repeat.
        if (!canChange && inputValue == Vector2Int.zero)
        {
            //Allow skin change
            SetPlayerClickStateActive(_pInput.playerIndex, true);
            canChange = _pInput.playerIndex == Player.PLAYER_INDEX.PLAYER_1 ? p1CanClick : p2CanClick;
        }

        if (canChange && inputValue != Vector2Int.zero)
        {
            SelectSkinByIndexChange(inputValue, _pInput.playerIndex);
            // Also disarms when the move was cancelled by a locked cell, so holding toward it does
            // not retry each frame.
            SetPlayerClickStateActive(_pInput.playerIndex, false);
        }
    }

    private void SetPlayerClickStateActive(Player.PLAYER_INDEX _index, bool _value)
    {
        if (_index == Player.PLAYER_INDEX.PLAYER_1) { p1CanClick = _value; }
        else { p2CanClick = _value; }
    }
    #endregion
    #region Update
    private void Update()
    {
        if (!enablePlayerInput) { return; }
        // Input is ignored while a two-option popup is open.
        if (TwoOptionPopUp.isActive) { return; }

        // Player 1 always navigates. Player 2 navigates only when joined, and only in a frame
        // where it did not just join or leave.
        SkinSelectionInput(p1InputMgr);
        if (P2WaitForJoinAction()) { return; }
        if (GameSettings.isP2Joined)
        {
            SkinSelectionInput(p2InputMgr);
        }

        // Start takes priority over back in the same frame. PAUSE acts as back only for a keyboard
        // player 1, while CANCEL works for any input type.
        if (p1InputMgr.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION) && startBtn.GetBtn().interactable)
        {
            startBtn.GetBtn().onClick.Invoke();
        }
        else if(p1InputMgr.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) ||
            (p1InputMgr.ListenForClick(InputManager.PLAYER_ACTION.PAUSE) && 
            p1InputMgr.inputType == GameSettings.InputType.Keyboard)) 
        {
            // Returns to the main menu and sets the global audio parameter back to 0, the reverse
            // of the 1 set in OnEnable.
            MainMenuUIController.instance.SetMainMenu();
            //Audio
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(globalParam, 0);
        }
    }
    #endregion
}
