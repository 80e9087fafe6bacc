/*
 * Shows a per-player rotation hint panel that has a keyboard layout and a controller layout. Init
 * loads and parents one instance per player, then SetRotationUIParameters lets the layout matching
 * the player's input type bind itself into the shared fields m_currentRotationUI,
 * m_currentRotationUIAnimator and rotationCont. Those fields must be set before
 * SetRotationUIActive, Update or Init's final hide run. Showing and hiding drive the animator's
 * "state" bool, and Update deactivates the panel 0.25 s after it is hidden. When the hints setting
 * is 0, every public entry point and Update return early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RotationUI : MonoBehaviour {

    /// <summary>
    /// Shared by all instances and created lazily by the first Init, so ReturnRotationUIByPlayer
    /// returns null until some Init has run.
    /// </summary>
    static List<RotationUI> m_rotationUIs;

    /// <summary>
    /// Used only to convert a world position into a screen position when the panel is shown at a
    /// controller.
    /// </summary>
    public Camera cameraCurrent { get; set; }


    [SerializeField]
    private ControllerRotationUI controllerRotationUI = null;

    [SerializeField]
    private KeyboardRotationUI keyboardRotationUI = null;

    // Common variables
    private GameObject rotationCont = null;
    /// <summary>
    /// Points into whichever layout last ran SetRotationUI, so the methods below work the same way
    /// for keyboard and controller.
    /// </summary>
    GameObject m_currentRotationUI = null;
    Animator m_currentRotationUIAnimator = null;

    private Player m_playerBinded;
    /// <summary>
    /// Seconds accumulated by Update since the panel was hidden; it is reset only when the panel
    /// goes from inactive to active.
    /// </summary>
    private float disableTimer = 0;
    /// <summary>
    /// The last state requested through SetRotationUIActive; Update counts down only while this is
    /// false.
    /// </summary>
    bool isActive = false;

    public static void Init(Transform _parent, Player _playerBinded) {

        if(m_rotationUIs == null)
        {
            m_rotationUIs = new List<RotationUI>();
        }

        RotationUI rotationUIView = Instantiate(Resources.Load("LoadableObjects/RotationUI", typeof(RotationUI))) as RotationUI;


        rotationUIView.m_playerBinded = _playerBinded;
        rotationUIView.cameraCurrent = _playerBinded.currentCamera;

        // Passing false keeps the prefab's local layout relative to the new parent instead of
        // preserving its world position.
        rotationUIView.transform.SetParent(_parent, false);

        rotationUIView.SetRotationUIParameters();

        // Subscribes the instance so label text follows language changes, until it is destroyed.
        GameLanguage.OnLangChange += rotationUIView.SetLanguage;

        UISystem.AddObjectsToIgnoreDisable(rotationUIView.gameObject);

        // Starts hidden; with isActive still false and the object inactive, Update does nothing
        // until the panel is shown.
        rotationUIView.m_currentRotationUI.SetActive(false);
    }

    public void SetRotationUIParameters()
    {


        // An input type other than the two handled leaves the shared fields unset.
        switch (this.m_playerBinded.inputManager.inputType)
        {
            case GameSettings.InputType.Keyboard:
                keyboardRotationUI.SetRotationUI(this.m_playerBinded.inputManager, this);
                break;
            case GameSettings.InputType.Controller:
                controllerRotationUI.SetRotationUI(this.m_playerBinded.inputManager, this);
                break;
        }
        

        // Each call appends this instance again; the lookup returns the first match, so a
        // duplicate does not change which instance is found.
        m_rotationUIs.Add(this);
    }



    public static RotationUI ReturnRotationUIByPlayer(Player _player)
    {
        if(m_rotationUIs == null)
        {
            return null;
        }

        // Linear search comparing the bound player with ==, returning the first instance
        // registered for that player.
        for(int i = 0; i < m_rotationUIs.Count; i++)
        {
            if(m_rotationUIs[i].m_playerBinded == _player)
            {
                return m_rotationUIs[i];
            }
        }

        return null;
            
    }

    /// <summary>
    /// The default _controllerPosition is Vector3.zero, which the last check treats as "keep the
    /// current position".
    /// </summary>
    public void SetRotationUIActive(bool _isActive = true, bool _rotationContIsActive = true, Vector3 _controllerPosition = new Vector3())
    {
        if(GameSettingData.instance.hints == 0)
        {
            // With hints off, the panel is hidden at once with no animation and isActive is left
            // unchanged.
            m_currentRotationUI.SetActive(false);
            return;
        }

        if(_isActive == false)
        {
            // Hiding the panel also hides the power meter on both layouts.
            SetPowerMeterActive(false);
        }

        // Already hidden and asked to hide: returning here avoids setting the animator and
        // isActive again.
        if(m_currentRotationUI.activeInHierarchy == false && _isActive == false)
        {
            return;
        }

        if(m_currentRotationUI.activeInHierarchy == false && _isActive == true)
        {
            // The object must be active before the animator bool is set below, otherwise the show
            // transition cannot play.
            m_currentRotationUI.SetActive(true);
            disableTimer = 0;
        }

        isActive = _isActive;

        if(isActive)
        {
            rotationCont.SetActive(_rotationContIsActive);
            // Fonts are refreshed on every show, so a language change made while the panel was
            // hidden still takes effect.
            SetLanguageFontAsset();
        }

        // Hiding only flips the animator; the object stays active until Update's 0.25 s delay
        // deactivates it.
        m_currentRotationUIAnimator.SetBool("state", _isActive);

        if(_controllerPosition != Vector3.zero && _isActive == true)
        {

            m_currentRotationUI.transform.position = UISystem.ConvertToScreenPos(_controllerPosition, cameraCurrent);
        }
    }


    public void SetPowerMeterActive(bool _isActive = true)
    {
        if (GameSettingData.instance.hints == 0)
        {
            return;
        }

        // Both layouts are toggled regardless of input type, so the hidden layout's meter stays in
        // step if the input type switches.
        keyboardRotationUI.m_powerUI.SetActive(_isActive);
        controllerRotationUI.m_powerUI.SetActive(_isActive);
    }

    public void SetPowerMeterValue(float _value)
    {
        if (GameSettingData.instance.hints == 0)
        {
            return;
        }

        switch (this.m_playerBinded.inputManager.inputType)
        {
            case GameSettings.InputType.Keyboard:
                // Image.fillAmount is clamped to 0..1, so for example 1.5 shows as a full bar.
                keyboardRotationUI.m_PowerfillImage.fillAmount = _value;
                break;
            case GameSettings.InputType.Controller:
                controllerRotationUI.m_PowerfillImage.fillAmount = _value;
                break;
        }
    }

    // Change language
    void SetLanguageFontAsset()
    {
        // Both layouts get the current font, not just the visible one.
        controllerRotationUI.rotateText.font = GameSettings.GetCurrentFontAsset();
        controllerRotationUI.interactText.font = GameSettings.GetCurrentFontAsset();
        controllerRotationUI.cancelText.font = GameSettings.GetCurrentFontAsset();

        keyboardRotationUI.rotateText.font = GameSettings.GetCurrentFontAsset();
        keyboardRotationUI.installText.font = GameSettings.GetCurrentFontAsset();
        keyboardRotationUI.cancelText.font = GameSettings.GetCurrentFontAsset();
    }

    void SetLanguage()
    {

        // Index 0 is the rotate label, 1 the interact or install label and 2 the cancel label; the
        // array needs at least three entries.
        controllerRotationUI.rotateText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[0];
        controllerRotationUI.interactText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[1];
        controllerRotationUI.cancelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[2];

        keyboardRotationUI.rotateText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[0];
        keyboardRotationUI.installText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[1];
        keyboardRotationUI.cancelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[2];
    }

    void OnDestroy()
    {
        // Unsubscribes the handler Init added, so language changes stop reaching a destroyed
        // instance.
        GameLanguage.OnLangChange -= SetLanguage;
    }

    void Update()
    {
        if (GameSettingData.instance.hints == 0)
        {
            return;
        }

        if (isActive == false)
        {
            if (m_currentRotationUI.activeInHierarchy)
            {
                // Counts up only while the hidden panel is still active; at 60 fps about 15 frames
                // pass before it is deactivated.
                disableTimer += Time.deltaTime;

                if (disableTimer >= 0.25f)
                {
                    m_currentRotationUI.SetActive(false);

                }
            }
        }
    }


    [System.Serializable]
    public class ControllerRotationUI
    {
        public GameObject rotationUIgameObject = null;
        public Image rotationImageComponent = null;
        public Image interactionImageComponent = null;
        public Image cancelImageComponent = null;
        public TextMeshProUGUI rotateText = null;
        public TextMeshProUGUI interactText = null;
        public TextMeshProUGUI cancelText = null;
        public Image m_PowerfillImage = null;
        public GameObject m_powerUI = null;
        public Image m_lowPowerImage = null;
        public Image m_highPowerImage = null;
        public GameObject rotationCont = null;

        /// <summary>
        /// Makes this controller layout the current one and fills its button sprites and labels
        /// from the player's bindings and controller type.
        /// </summary>
        public void SetRotationUI(InputManager _input, RotationUI _rotUI)
        {

            if(_rotUI.m_currentRotationUI != null)
            {
                // When switching layouts while the panel is visible, the keyboard panel is hidden
                // and this one appears at the same spot already in its shown state.
                if (_rotUI.m_currentRotationUI.activeInHierarchy)
                {
                    _rotUI.keyboardRotationUI.rotationUIgameObject.gameObject.SetActive(false);

                    rotationUIgameObject.transform.position = _rotUI.keyboardRotationUI.rotationUIgameObject.transform.position;

                    rotationUIgameObject.gameObject.SetActive(true);

                    rotationUIgameObject.GetComponent<Animator>().SetBool("state", true);
                }
            }


            // These assignments redirect the shared fields, so later show, hide and timer logic
            // acts on this layout.
            _rotUI.rotationCont = rotationCont;
            _rotUI.m_currentRotationUI = rotationUIgameObject;
            _rotUI.m_currentRotationUIAnimator = rotationUIgameObject.GetComponent<Animator>();

            rotationImageComponent.sprite = UISystem.SelectButtonByName(_input.GetAction(InputManager.PLAYER_ACTION.ROTATE), _input.controllerType);
            interactionImageComponent.sprite = UISystem.SelectButtonByName(_input.GetAction(InputManager.PLAYER_ACTION.INTERACTION), _input.controllerType);
            cancelImageComponent.sprite = UISystem.SelectButtonByName(_input.GetAction(InputManager.PLAYER_ACTION.CANCEL), _input.controllerType);

            rotateText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[0];
            interactText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[1];
            cancelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[2];



            // The up and down action sprites go on the high and low power markers.
            m_highPowerImage.sprite = UISystem.SelectButtonByName(_input.GetAction(InputManager.PLAYER_ACTION.UP_ACTION), _input.controllerType);
            m_lowPowerImage.sprite = UISystem.SelectButtonByName(_input.GetAction(InputManager.PLAYER_ACTION.DOWN_ACTION), _input.controllerType);
        }

    }

    [System.Serializable]
    public class KeyboardRotationUI
    {
        public GameObject rotationUIgameObject = null;

        public TextMeshProUGUI keybindingTextInteract = null;
        public TextMeshProUGUI keybindingTextCancel = null;
        public TextMeshProUGUI rotateText = null;
        public TextMeshProUGUI installText = null;
        public TextMeshProUGUI cancelText = null;
        public Image m_PowerfillImage = null;
        public GameObject m_powerUI = null;
        public TextMeshProUGUI m_lowPowerInput = null;
        public TextMeshProUGUI m_upPowerInput = null;
        public Sprite wasd = null;
        public Sprite arrows = null;
        public Image m_rotateBtn = null;
        public GameObject rotationCont = null;

        /// <summary>
        /// Keyboard counterpart of the controller setup: it takes over the shared fields and fills
        /// labels and key names.
        /// </summary>
        public void SetRotationUI(InputManager _input, RotationUI _rotUI)
        {
            if (_rotUI.m_currentRotationUI != null)
            {
                if (_rotUI.m_currentRotationUI.activeInHierarchy)
                {
                    // Mirrors the controller case: it hides the controller panel and takes its
                    // position while the panel is shown.
                    _rotUI.controllerRotationUI.rotationUIgameObject.gameObject.SetActive(false);

                    rotationUIgameObject.gameObject.SetActive(true);

                    rotationUIgameObject.transform.position = _rotUI.controllerRotationUI.rotationUIgameObject.transform.position;

                    rotationUIgameObject.GetComponent<Animator>().SetBool("state", true);
                }
            }



            _rotUI.rotationCont = rotationCont;
            _rotUI.m_currentRotationUI = rotationUIgameObject;
            _rotUI.m_currentRotationUIAnimator = rotationUIgameObject.GetComponent<Animator>();

            rotateText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[0];
            installText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[1];
            cancelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.ROTATION_BUTTONS)[2];

            // The "Keyboard&Mouse" control scheme gets the WASD rotate sprite; any other scheme
            // gets the arrows sprite.
            if (_input.inputScheme.currentControlScheme == "Keyboard&Mouse") {
                m_rotateBtn.sprite = wasd;
            }
            else {
                m_rotateBtn.sprite = arrows;
            }

            // Slot 0 stays null so the indices line up with the ROTATION_BUTTONS labels; only the
            // interact (1) and cancel (2) slots are shown.
            string[] keyBinding = {
                null,
                UISystem.FormKeyboardInputString(_input.GetAction(InputManager.PLAYER_ACTION.INTERACTION)).ToUpper(),
                UISystem.FormKeyboardInputString(_input.GetAction(InputManager.PLAYER_ACTION.CANCEL)).ToUpper()
            };

            keybindingTextInteract.text = keyBinding[1];
            keybindingTextCancel.text = keyBinding[2];

            // Key names are upper-cased, as in the binding array above.
            m_lowPowerInput.text = UISystem.FormKeyboardInputString(_input.GetAction(InputManager.PLAYER_ACTION.DOWN_ACTION)).ToUpper();
            m_upPowerInput.text = UISystem.FormKeyboardInputString(_input.GetAction(InputManager.PLAYER_ACTION.UP_ACTION)).ToUpper();


        }
    }
}
