/*
 * Shows a yes/no confirmation that can be driven by the mouse through ButtonSelection or by every
 * player's InputManager. SetPopUp fills in the text and callbacks for a custom pop-up.
 * SetActive(true, type) opens it, optionally rewiring both buttons for a built-in type, and starts
 * a short input cooldown. Pressing yes or no records the choice and closes it. OnUIPopOff then
 * runs Accept or Decline and a one-shot OnDisable. The static isActive stays true from opening
 * until OnUIPopOff runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TwoOptionPopUp : MonoBehaviour
{
    public delegate void Action();
    /// <summary>
    /// OnDisable is cleared after it runs once in OnUIPopOff; OnEnable is kept and runs on every
    /// open.
    /// </summary>
    public Action OnEnable, OnDisable, Accept, Decline;

    public enum POP_UP_TYPE
    {
        RESTART,
        EXIT,
        RESTART_CHECKPOINT,
        CUSTOM,
        DEV_MODE,
        SKIP_STAGE
    }

    /// <summary>
    /// Input is ignored for this many seconds after opening, so the press that opened the pop-up
    /// does not also answer it.
    /// </summary>
    private const float ACTION_COOLDOWN_TIME = 0.2f;

    /// <summary>
    /// Static, so it is shared by every pop-up instance and readable without a reference.
    /// </summary>
    public static bool isActive = false;

    [SerializeField] ButtonSelection[] m_OptionActionBtns;
    [SerializeField] Animator m_Animator;
    [SerializeField] TextMeshProUGUI m_Text;
    /// <summary>
    /// When left empty, Start fills it with the input managers of all players from PlayerManager.
    /// </summary>
    [SerializeField, Header("ASIGN ONLY IN MAIN_MENU")] InputManager[] inputManager;

    bool isEnabled = false;

    int currentOptionSelected = 0;

    bool isOnActionCooldown;
    float actionCooldownDelta;

    bool canJoystickClick = false;

    /// <summary>
    /// Reset to false on every open, so closing through pause or cancel counts as a decline.
    /// </summary>
    bool isClickPositive;
    
    void Start()
    {
        if(inputManager == null || inputManager.Length == 0)
        {
            inputManager = new InputManager[PlayerManager.ReturnPlayers().Length];

            for (int i = 0; i < PlayerManager.ReturnPlayers().Length; i++)
            {
                inputManager[i] = PlayerManager.ReturnPlayers()[i].inputManager;
            }
        }
    }

    public void SetPopUp(string _title, Action _accept, Action _cancel = null)
    {
        m_Text.text = _title;
        Decline = _cancel;
        Accept = _accept;

        // Index 0 is the yes button and index 1 the no button; both only record the answer and
        // close.
        m_OptionActionBtns[0].SetupButton(() => { isClickPositive = true; SetActive(false); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);
        m_OptionActionBtns[1].SetupButton(() => { isClickPositive = false; SetActive(false); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[1]);
    }

    /// <summary>
    /// Clears the shared flag before the callbacks, so a callback may open another pop-up.
    /// </summary>
    public void OnUIPopOff()
    {
        isActive = false;
        
        if (isClickPositive)
        {
            if (Accept != null) Accept();
        }
        else
        {
            if (Decline != null) Decline();
        }

        if (OnDisable != null)
        {
            OnDisable();
            OnDisable = null;
        }
    }

    /// <summary>
    /// Closing only updates isEnabled and the animator, which is enough to stop input in Update;
    /// isActive stays set until OnUIPopOff.
    /// </summary>
    public void SetActive(bool _state = true, POP_UP_TYPE _type = POP_UP_TYPE.CUSTOM)
    {
        isEnabled = _state;

        if (_state)
        {
            isActive = _state;
            isClickPositive = false;

            isOnActionCooldown = true;
            actionCooldownDelta = 0;

            if (OnEnable != null) OnEnable();

            if (_type != POP_UP_TYPE.CUSTOM)
                SetByType(_type);

            // Every open preselects "no" (index 1); the following SelectNextElement(0) changes
            // nothing because the option is unchanged.
            ButtonSelection.SelectButtonFromGroupByIndex(m_OptionActionBtns, 1);
            currentOptionSelected = 1;

            SelectNextElement(0);
        }

        if (!gameObject.activeInHierarchy) gameObject.SetActive(true);

        m_Animator.SetBool("Enabled", _state);
    }

    public void SelectButtonSelectedByIndex(int _index)
    {
        ButtonSelection.SelectButtonFromGroupByIndex(m_OptionActionBtns, _index, currentOptionSelected);
        currentOptionSelected = _index;
    }
    

    /// <summary>
    /// Except for DEV_MODE and SKIP_STAGE, "no" just closes the pop-up. The EXIT and RESTART yes
    /// actions go to level selection without closing it first.
    /// </summary>
    void SetByType(POP_UP_TYPE _areYouSure)
    {
        // Typed pop-ups act through their own buttons, so a custom pop-up's callbacks are dropped.
        Accept = null;
        Decline = null;

        if (_areYouSure != POP_UP_TYPE.DEV_MODE && _areYouSure != POP_UP_TYPE.SKIP_STAGE)
            m_OptionActionBtns[1].SetupButton(() => { SetActive(false, POP_UP_TYPE.CUSTOM); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[1]);

        switch (_areYouSure)
        {
            case POP_UP_TYPE.EXIT:
                m_Text.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[5];
                m_OptionActionBtns[0].SetupButton(() => { GameManager.m_instance.ReturnToLevelSelection(false); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);

                break;
            case POP_UP_TYPE.RESTART:
                m_Text.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[6];
                m_OptionActionBtns[0].SetupButton(() => { GameManager.restartFromCheckpoint = false; GameManager.m_instance.ReturnToLevelSelection(true); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);

                break;
            case POP_UP_TYPE.RESTART_CHECKPOINT:
                m_Text.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.PAUSE_SCREEN)[7];
                m_OptionActionBtns[0].SetupButton(() => { GameManager.restartFromCheckpoint = true; GameManager.m_instance.ReturnToLevelSelection(true); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);

                break;
            case POP_UP_TYPE.DEV_MODE:
                m_Text.text = "ENABLE DEVELOPER MODE?";
                m_OptionActionBtns[0].SetupButton(() => { GameSettings.developmentMode = true; SetActive(false, POP_UP_TYPE.CUSTOM); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);
                m_OptionActionBtns[1].SetupButton(() => { GameSettings.developmentMode = false; SetActive(false, POP_UP_TYPE.CUSTOM); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[1]);

                break;
            case POP_UP_TYPE.SKIP_STAGE:
                m_Text.text = "SKIP STAGE?";
                m_OptionActionBtns[0].SetupButton(() => { GameManager.ReturnCurrentLevelStage().Complete(); SetActive(false, POP_UP_TYPE.CUSTOM); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[0]);
                m_OptionActionBtns[1].SetupButton(() => { SetActive(false, POP_UP_TYPE.CUSTOM); }, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.YES_NO)[1]);

                break;
        }
    }

    private void SelectNextElement(int _direction)
    {
        // Movement is clamped to the button range, e.g. pushing left from index 0 stays at 0 and
        // changes nothing.
        int newOption = Mathf.Clamp(currentOptionSelected + _direction, 0, m_OptionActionBtns.Length - 1);

        if (currentOptionSelected != newOption)
        {
            ButtonSelection.SelectButtonFromGroupByIndex(m_OptionActionBtns, newOption, currentOptionSelected);
            currentOptionSelected = newOption;
        }
    }

    /// <summary>
    /// Input is read only while this pop-up is open and the shared flag is set, and not before the
    /// cooldown ends.
    /// </summary>
    void Update()
    {
        if (!isEnabled || !isActive) return;

        if (isOnActionCooldown)
        {
            actionCooldownDelta += Time.deltaTime;
            if (actionCooldownDelta < ACTION_COOLDOWN_TIME) return;

            isOnActionCooldown = false;
            actionCooldownDelta = 0;
        }

        if (inputManager == null) return;

        for (int i = 0; i < inputManager.Length; i++)
        {
            if (inputManager[i] == null) return;

            if (inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.PAUSE) || inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.CANCEL)) SetActive(false);

            // Adds both horizontal axes, truncates toward zero, negates and clamps, so a push to
            // the right gives -1 and moves toward index 0.
            int direction = -(int)(inputManager[i].GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x + inputManager[i].GetAxisRaw(InputManager.PLAYER_ACTION.MOVE).x);
            direction = Mathf.Clamp(direction, -1, 1);

            // One step per push: canJoystickClick is re-armed only on a frame with no direction
            // and no confirm press.
            if (direction != 0 && canJoystickClick)
            {
                ButtonSelection.DeselectCurrentMousePointer();
                SelectNextElement(direction);
                canJoystickClick = false;
            }
            
            
            // Confirming invokes the selected button's own click handler; returning skips the
            // remaining players in that frame.
            if (inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.INTERACTION) || inputManager[i].ListenForClick(InputManager.PLAYER_ACTION.CLICK))
            {
                m_OptionActionBtns[currentOptionSelected].GetBtn().onClick.Invoke();
                return;
            }
            else if (direction == 0) canJoystickClick = true;
        }
    }
}
