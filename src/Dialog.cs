using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using FMODUnity;
using Unity.Services.Analytics;
/// <summary>
/// A singleton dialog box loaded from Resources that steps through objective lines or custom lines
/// and animates the speaker's face.
/// </summary>
public class Dialog : MonoBehaviour
{
    #region variables
    // Amount of time to wait before doing newly enabled dialog actions
    private const float DIALOG_DELAY = 0.5f;

    // Event name for audio
    private const string POP_SOUND = "popSound";

    // The dialog text which appears inside the UI GameObject
    public TextMeshProUGUI m_dialogText;

    // The text above the dialog text box
    public TextMeshProUGUI m_proceedText_preffix;

    // The text above the dialog text box
    public TextMeshProUGUI m_proceedText_suffix;

    // Keybind text associated with skipping dialog
    public GameObject clickTextCont;

    // Image associated with skipping dialog
    public Image m_proceedImage;

    // Celine Model continer
    public GameObject clickCont;

    // Animator associated with the character facial animations
    public Animator m_speakerAnimator;

    // Interface action associated with dialog mechanism
    [SerializeField] private InputActionAsset inputActions;

    // A public flag to make sure that the player knows to not move while speaking
    public static bool isDialogEnabled;

    // Cached instance of "this"
    private static Dialog m_instance = null;

    // Flag to first time popup
    private bool firstPopup;

    // The final target to animate the face to
    private float dialogAnimatorTarget;

    // The starting point where the face should "transition" from
    private float dialogAnimatorStart;

    // The current target of the dialog animator which determines the face to be animated to
    private float currentDialogAnimatorTarget;

    // A timer which times the animation to modify the current face animation to the new animation target 
    private float currentDialogAnimatorTimer;

    // Flag indicating whether currently showing dialogs are custom
    private bool isCustomDialog;

    // If custom dialogs currently used this integer is used to index the dialogs
    private int customDialogIndex;

    // If game objective does not point to valid dialog then custom dialog is used instead
    private string[] customDialog;

    // The action to be called when the dialog ends
    private OnDialogEndAction OnDialogEnd;

    // Cached instance of the gameobject holding this script
    private GameObject m_gameObject;

    // Animator associated with dialog upon popup
    private Animator m_dialogUI;

    // A delay action to be casted after the delay in enabled
    private DelayAction DelayActionCallback;

    // List of gameobjects which should be enabled to stay and not be disabled when dialog disables gameobjects
    private GameObject[] m_objectsNotToDisable;

    // The local storage of player input
    private InputManager[] inputMgr = null;

    // Timer keeping track of the delay that passed
    private float dialogDelayDelta;

    // Boolean giving a delay before enabling the dialog
    private bool dialogDelay;
    
    // The string that this dialog should be displaying
    private string textToShow;
    #endregion
    #region delegates
    private delegate void DelayAction();
    public delegate void OnDialogEndAction();
    #endregion
    /// <summary>
    /// Initializes the dialog GameObject
    /// </summary>
    /// <param name="_parent">Transform designating where the dialog should be instantiated</param>
    public static void Init(Transform _parent)
    {
        // Its return value is discarded, so only whatever the call does itself remains.
        GameLanguage.HasObjectiveText(GameManager.level);
        m_instance = Instantiate(Resources.Load("LoadableObjects/dialogUI", typeof(Dialog)), _parent) as Dialog;
        
        // A null inputMgr makes the first SetDialogUI call run SetupDialog.
        m_instance.inputMgr = null;
    }

    /// <summary>
    /// Sets the language font assets based on the Current game langauge of the Dialog.
    /// Dialog bubble fonts and subtitles may be different.
    /// </summary>
    private void SetLanguageFontAsset()
    {
        TMP_FontAsset currentLanguageSubtitleFontAsset = GameSettings.GetCurrentSubtitleFontAsset();
        TMP_FontAsset currentLanguageFontAsset = GameSettings.GetCurrentFontAsset();

        //Sets all of the sset fonts
        m_dialogText.font = currentLanguageSubtitleFontAsset;
        m_proceedText_preffix.font = currentLanguageFontAsset;
        m_proceedText_suffix.font = currentLanguageFontAsset;

        //Updates the font with the given font asset for advanced uses
        m_dialogText.UpdateFontAsset();
        m_proceedText_preffix.UpdateFontAsset();
        m_proceedText_suffix.UpdateFontAsset();

    }
    /// <summary>
    /// A list of object names which will not be disabled as they are persistent beyond dialogs
    /// </summary>
    private void SetNonDisableObjects()
    {
        if (m_objectsNotToDisable != null)
        {
            return;
        }

        // Slot order is fixed: 0 is the dialog, 1 the progress bar (may stay null), 2 the timer, 3
        // the pause screen. The list is built once and reused.
        m_instance.m_objectsNotToDisable = new GameObject[4];
        m_instance.m_objectsNotToDisable[0] = m_instance.gameObject;

        if (LevelProgressBar.instance != null)
        {
            m_instance.m_objectsNotToDisable[1] = LevelProgressBar.instance.gameObject;
        }
        
        m_instance.m_objectsNotToDisable[2] = TimerUI.instance.gameObject;
        m_instance.m_objectsNotToDisable[3] = PauseScreen.GetInstance().gameObject;
    }
    // Sets up the UI for the dialog window
    private void SetupDialog()
    {
        m_dialogUI = GetComponent<Animator>();
        inputMgr = null;
        RefreshDialogClick();
        m_gameObject = m_dialogUI.gameObject;
        firstPopup = true;
        isDialogEnabled = false;
    }
    /// <summary>
    /// Refreshes the dialog inputs to initialise the required player inputs
    /// </summary>
    public void RefreshDialogClick()
    {
        // Keeps one InputManager per current player; call this again when players join or leave.
        inputMgr = new InputManager[PlayerManager.ReturnPlayers().Length];
        for (int i = 0; i < inputMgr.Length; i++)
        {
            inputMgr[i] = PlayerManager.ReturnPlayers()[i].inputManager;
        }
        if (inputMgr != null)
        {
            SetLanguageClicks();
        }
    }
    /// <summary>
    /// Should be called to open the dialog with custom text or not
    /// </summary>
    /// <param name="_state">Whether the dialog should now be enabled</param>
    /// <param name="_customDialog">Custom dialog lines to show instead of the objective dialog</param>
    /// <param name="_onEnd">Method that should be called upon dialog closure</param>
    public static void SetDialogUI(bool _state, string[] _customDialog = null, OnDialogEndAction _onEnd = null)
    {
        if (m_instance == null)
        {
            Init(UISystem.ReturnCanvas()); // Load from Resources
        }

        // inputMgr being null is used as the sign that setup has not run yet.
        if (m_instance.inputMgr == null)
        {
            m_instance.SetupDialog();
        }

        m_instance.SetLanguageClicks();
        m_instance.SetLanguageFontAsset();
        // Every call, opening or closing, restarts the DIALOG_DELAY wait before clicks are handled
        // again.
        m_instance.dialogDelayDelta = 0.0f;

        m_instance.dialogDelay = true;

        // A null _onEnd keeps any earlier callback, so closing without one still runs the callback
        // set when the dialog opened.
        if (_onEnd != null)
        {
            m_instance.OnDialogEnd = _onEnd;
        }

        //Disable the dialog here
        if (_state == false)
        {
            m_instance.SetDialogEnabledAfterDelay(_state);
            m_instance.SetPopupsActive(true);
            // isDialogEnabled stays true for DIALOG_DELAY seconds after closing, so other code
            // still sees a dialog open during the close animation.
            GameManager.m_instance.InvokeActionAfterTime(DIALOG_DELAY, delegate { isDialogEnabled= _state; });
            return;
        }
        //Deactivate splitscreen imminently
        CameraController.m_instance.SetSplitscreenActive(false);
        //Deactivate the popups
        m_instance.SetPopupsActive(false);
        //Deactivates the levels progress bar and hud timer
        LevelProgressBar.SetLevelStageUIVisible(!_state);
        TimerUI.instance.SetTimerVisible(!_state);

        //Retrieves the objects that should not be disabled after closing dialog and disables objects that should not be there
        m_instance.SetNonDisableObjects();
        UISystem.DisableObjectsExcept(m_instance.m_objectsNotToDisable);
        // Opening is deferred: Update runs this callback once DIALOG_DELAY has passed.
        m_instance.DelayActionCallback = delegate { m_instance.SetDialogEnabledAfterDelay(_state); };
        isDialogEnabled = _state;
        m_instance.gameObject.SetActive(_state);
        m_instance.customDialog = _customDialog;
    }

    /// <summary>
    /// Evaluates what language is in use and sets the dialog clicks accordingly
    /// </summary>
    private void SetLanguageClicks()
    {
        // English shows the whole skip prompt in the suffix; other languages split it around the
        // key image using entries 0 and 1.
        if (GameSettingData.instance.langaugageSelected == (int)GameSettings.LANGUAGE.ENGLISH)
        {
            m_proceedText_preffix.enabled = false;
            m_proceedText_suffix.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[0] +
                GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[1];
        }
        else
        {
            m_proceedText_preffix.enabled = true;
            m_proceedText_preffix.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[0];
            m_proceedText_suffix.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[1];
        }
        // Only player 1's device decides whether the prompt shows a key label or a button sprite.
        if(inputMgr[0].inputType == GameSettings.InputType.Keyboard)
        {
            m_proceedText_preffix.margin = new Vector4(0, 0, -10, 0);
            clickTextCont.SetActive(true);
            clickCont.SetActive(false);
            m_proceedImage.enabled = false;
        }
        else
        {
            clickTextCont.SetActive(false);
            clickCont.SetActive(true);
            m_proceedImage.sprite = UISystem.SelectButtonByName("interaction",inputMgr[0].controllerType);
        }
    }
    private void SetDialogEnabledAfterDelay(bool _state)
    {
        // Closing only runs when the dialog is still active in the hierarchy, so the end callback
        // fires at most once per opening.
        if(_state == false && m_instance.m_gameObject.activeInHierarchy == true)
        {
            if (OnDialogEnd != null)
            {
                OnDialogEnd();
                OnDialogEnd = null;
            }
            m_instance.m_dialogUI.SetBool("Enabled", false);
            LevelProgressBar.SetLevelStageUIVisible(true);
            TimerUI.instance.SetTimerVisible(true);
        }

        if(_state == true)
        {
            if(m_dialogUI == null)
            {
                SetupDialog();
            }
            DelayActionCallback = null;
            m_instance.m_dialogUI.SetBool("Enabled", true);
            m_instance.m_speakerAnimator.SetTrigger("Speak");
            if (m_instance.firstPopup)
            {
                // The first opening starts the face from index 0.
                m_instance.m_speakerAnimator.SetFloat("TalkIndex", 0);
            }
            //The text to show, if it's custom or not
            if (customDialog == null)
            {
                m_instance.isCustomDialog = false;
                m_instance.textToShow = GameLanguage.ReturnCurrentLevelObjectiveDialog().ReturnCurrentObjectiveString();
            }
            else
            {
                m_instance.customDialogIndex = 0;
                m_instance.customDialog = customDialog;
                m_instance.isCustomDialog = true;
                m_instance.textToShow = customDialog[0];
            }
            m_instance.m_dialogText.text = m_instance.textToShow;
        }
        
        // Drawn last so it sits above the other canvas children.
        m_instance.m_dialogUI.transform.SetAsLastSibling(); 
        if (GameManager.enablePlayerInput == _state)
        {
            // Player movement is always the opposite of the dialog state.
            GameManager.enablePlayerInput = !_state;
        }
    }
    private void ReturnCorrectString()
    {
        m_instance.m_speakerAnimator.SetTrigger("Speak");
        // The int overload of Random.Range excludes the upper bound, so the face target is 1 to 4.
        dialogAnimatorTarget = Random.Range(1, 5);
        currentDialogAnimatorTimer = 0;
        customDialogIndex++;
        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.NEXT_DIALOG_LINE, null));
        dialogAnimatorStart = currentDialogAnimatorTarget;
        //Depending whether the dialog is custom or not select the string to show accordingly
        if (isCustomDialog == false)
        {
            textToShow = GameLanguage.ReturnCurrentLevelObjectiveDialog().ReturnCurrentObjectiveString();
        }
        else
        {
            if (customDialogIndex < customDialog.Length)
            {
                textToShow = customDialog[customDialogIndex];
            }
            else
            {
                textToShow = null;
            }
        }
        // A line that starts with '-' marks the end of the objective dialog. It is checked only
        // when the text is not null, and an empty string would throw here.
        if (textToShow != null && textToShow[0] != '-')
        {
            m_dialogText.text = textToShow;
        }
        else
        {
            if(isCustomDialog == true)
            {
                isCustomDialog = false;
                m_instance.customDialog = null;
                SetDialogUI(false, null);
            }
            else
            {
                m_dialogText.text = "";
                EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.FINISH_SPEAKING, null));
                // The dialog stays open when the current objective is completed by advancing the
                // dialog itself; with no objective left it closes.
                if (Mission.m_itself.GetCurrentObjective()?.m_completionEvent[0].ReturnEventType()
                    != EventTracker.GameEvent.EVENT_TYPE.NEXT_DIALOG_LINE)
                {
                    SetDialogUI(false);
                }
            }
        }
    }
    private void SetPopupsActive(bool _state)
    {
        // With hints off, the popups are neither hidden nor restored.
        if (GameSettingData.instance.hints == 0) //If they're turned off, return
        {
            return;
        }
        Player[] players = PlayerManager.ReturnPlayers();
        for (int i = 0; i < players.Length; i++)
        {
            RotationUI.ReturnRotationUIByPlayer(players[i]).gameObject.SetActive(_state);
            if (_state == false)
            {
                // Keybind popups are only hidden here; showing them again is left to their own
                // update.
                players[i].m_keybindPopUp.SetActiveAndUpdate(_state);
                players[i].m_keybindPopUpExtra.SetActiveAndUpdate(_state);
            }
        }
    }
    private void Update()
    {
        // Performs the action responsible for dialog until dialog is no longer active
        if (isDialogEnabled)
        {
            // Checks whether dialog needs a delay and delays the action until enough time has passed
            if (dialogDelay)
            {
                dialogDelayDelta += Time.deltaTime;
                if (dialogDelayDelta < DIALOG_DELAY)
                {
                    return;
                }
                dialogDelay = false;
                dialogDelayDelta = 0; // Reset dialog delay time
                // Invoke the delayed action if exists
                if (DelayActionCallback != null)
                {
                    DelayActionCallback();
                }
            }
            // Animation of the face is handled here
            if (currentDialogAnimatorTimer <= 1)
            {
                // The face blends from the previous value to the new target over one second; for
                // example, from 2 to 4 it reaches 3 after 0.5 s.
                currentDialogAnimatorTimer = Mathf.Clamp01(currentDialogAnimatorTimer + Time.deltaTime);
                currentDialogAnimatorTarget = Mathf.Lerp(dialogAnimatorStart, dialogAnimatorTarget, currentDialogAnimatorTimer);
                m_instance.m_speakerAnimator.SetFloat("TalkIndex", currentDialogAnimatorTarget);
            }
            if(inputMgr == null)
            {
                return;
            }
            for(int i = 0; i < inputMgr.Length;i++)
            {
                // A second keyboard player is ignored, probably because both players share the
                // same keyboard, so one key press is not counted twice.
                if (inputMgr[i].playerIndex == Player.PLAYER_INDEX.PLAYER_1 || inputMgr[i].inputType != GameSettings.InputType.Keyboard)
                { 
                    if (inputMgr[i].ListenForClick(InputManager.PLAYER_ACTION.CLICK))
                    {
                        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + POP_SOUND);
                        ReturnCorrectString();
                        m_dialogUI.SetTrigger("Refresh");
                        // Each advance waits DIALOG_DELAY before the next click, so a held or
                        // double press skips only one line.
                        dialogDelay = true;
                    }
                }
            }
        }
    }
}
