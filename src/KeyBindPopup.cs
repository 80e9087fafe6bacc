/*
 * Shows a screen-space prompt on the UI canvas with an action icon and the bound key: text for
 * keyboard input, or a button sprite for controllers. It follows a 3D target by converting the
 * target's position to screen space. ChangeTargetAndIcon picks the target, preferring the nearer
 * of competing candidates, and ChangeButton sets the key shown. SetActiveAndUpdate, run every
 * LateUpdate, shows, moves or starts hiding the popup, and SetInactive finishes the hide 0.15 s
 * later. With hints at 0, the flip, target, key and update methods return at once.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class KeyBindPopup {

    public enum ACTION {
        INTERACT,
        ROTATE,
        EDIT,
        REACH,
        CANCEL

    }
    /// <summary>
    /// Lerp progress gained per second; since the lerp stops at 0.9, a move between targets takes
    /// about 0.06 s.
    /// </summary>
    private const float LERP_SPEED = 15f;

    private Animator m_popupAnimator;
    private Transform m_popup;
    private Transform m_target;
    private Image m_icon;
    /// <summary>
    /// Screen position the current lerp starts from; reset to the live target position when a move
    /// settles or the popup appears.
    /// </summary>
    private Vector2 popUpTargetPosition;

    public Camera cameraCurrent { get; set; }

    private Vector3 offset;
    private GameSettings.InputType inputType;

    private TextMeshProUGUI m_keycodeText;
    private Image m_keycodeImage;
    private ACTION actionType;
    private string actionKey;
    private bool isbeingDisabled;
    private RectTransform m_buttonClickCont;
    private float lerpDelta;
    /// <summary>
    /// Distance reported with the current target; 0 means no competing distance, so any new target
    /// is accepted.
    /// </summary>
    private float distanceBetweenInteractable;



    public KeyBindPopup(GameSettings.InputType _inputType) {

        GameObject fx = null;
        Transform canvas = UISystem.ReturnCanvas();
        // Keyboard prompts keep a TextMeshPro label for the key; controller prompts keep the Image
        // found under the first child of the first child.
        if (_inputType == GameSettings.InputType.Keyboard) {
            fx = GameManager.CreateFX("ButtonPopupKeyboard", Vector3.zero, canvas);
            m_keycodeText = fx.GetComponentInChildren<TextMeshProUGUI>();
        }
        else {
            fx = GameManager.CreateFX("ButtonPopUpController", Vector3.zero, canvas);
            m_keycodeImage = fx.transform.GetChild(0).GetChild(0).GetComponent<Image>();
        }

        m_popup = fx.transform;
        m_buttonClickCont = m_popup.GetChild(0).GetComponent<RectTransform>();
        // The action icon is read from the popup's last child.
        m_icon = m_popup.GetChild(m_popup.childCount - 1).GetComponent<Image>();
        m_popupAnimator = fx.GetComponent<Animator>();
        // Starts hidden; SetActiveAndUpdate(true) is what shows it.
        m_popupAnimator.gameObject.SetActive(false);

        inputType = _inputType;
        UISystem.AddObjectsToIgnoreDisable(fx);

        SetInactive();
    }

    /// <summary>
    /// Use if the character this is attached to is facing the opposite direction
    /// </summary>
    /// <param name="_isFlipped"></param>
    public void SetPopUpFlipped(bool _isFlipped) {
        if (GameSettingData.instance.hints == 0) {
            return;
        }
        // The container's Y scale is its size. Passing false mirrors the container on X and
        // mirrors the key label as well, so the two mirrorings cancel and the text still reads
        // forwards.
        float y = m_buttonClickCont.localScale.y;
        if (_isFlipped == false) {
            m_buttonClickCont.localScale = new Vector3(-y, y, y);
            if (m_keycodeText != null) {
                float yPos = m_keycodeText.transform.localScale.y;
                Vector3 scaleFlipped = new Vector3(-yPos, yPos, yPos);
                m_keycodeText.transform.localScale = scaleFlipped;
            }
            if (m_keycodeImage != null) {
                // For a nonzero scale this is always -1, since the X scale's negation is divided
                // by itself, giving the image a scale of (-1, 1, 1).
                float inverse = -m_buttonClickCont.localScale.x / m_buttonClickCont.localScale.x;
                float magnitude = Mathf.Abs(inverse);
                m_keycodeImage.transform.localScale = new Vector3(inverse, magnitude, magnitude);
            }
        }
        else {
            // Passing true restores positive scales, and the key label and image are reset to
            // exactly 1.
            m_buttonClickCont.localScale = new Vector3(y, y, y);
            if (m_keycodeText != null) {
                Vector3 normalScale = new Vector3(1, 1, 1);
                m_keycodeText.transform.localScale = normalScale;
            }
            if (m_keycodeImage != null) {
                m_keycodeImage.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Use to change the target and icon based on requirements, what action it corresponds to and the action key
    /// </summary>
    /// <param name="_newTarget"></param>
    /// <param name="_action"></param>
    /// <param name="_distanceBetween"></param>
    public void ChangeTargetAndIcon(Transform _newTarget, ACTION _action = ACTION.INTERACT, float _distanceBetween = 0) {
        if (GameSettingData.instance.hints == 0) {
            return;
        }

        // The icon sprite is looked up by the lower-cased action name, so ROTATE uses "rotate";
        // this runs only when the action changes, even if the target is rejected below.
        if (_action != actionType) {
            actionType = _action;
            m_icon.sprite = UISystem.SelectIconByName(_action.ToString().ToLower());
        }

        // A null target only resets the stored distance, so the next candidate is accepted
        // whatever its distance; the current target is kept.
        if (_newTarget == null) {
            distanceBetweenInteractable = 0;
            return;
        }

        // The same target only refreshes its distance. A different target is ignored when it is
        // farther away: with a current distance of 2, a new 3 is rejected and a new 1.5 takes
        // over, while a stored 0 accepts any.
        if (_newTarget == m_target) {
            distanceBetweenInteractable = _distanceBetween;
            return;
        }
        else if (_distanceBetween > distanceBetweenInteractable && distanceBetweenInteractable != 0) {
            return;
        }

        distanceBetweenInteractable = _distanceBetween;
        m_target = _newTarget;
        // Restarts the eased move from popUpTargetPosition; if the popup is hidden, it jumps
        // straight to the new target instead.
        lerpDelta = 0;
        if (m_popupAnimator.gameObject.activeInHierarchy == false) {
            m_popup.position = popUpTargetPosition = ReturnTargetPosition();
        }
    }

    /// <summary>
    /// Used to update the key code being displayed
    /// </summary>
    /// <param name="_actionKey"></param>
    public void ChangeButton(string _actionKey, GameSettings.CONTROLLER_TYPE _controllerType, Transform _target = null) {
        if (GameSettingData.instance.hints == 0) {
            return;
        }

        // A key change that names a target applies only to the current target, and a key string
        // equal to the one shown is skipped.
        if (_target != null && _target != m_target) {
            return;
        }


        if (actionKey == _actionKey) {
            return;
        }
        actionKey = _actionKey;
        if (inputType == GameSettings.InputType.Keyboard) {
            m_keycodeText.text = UISystem.FormKeyboardInputString(_actionKey.ToString());
        }
        else {
            m_keycodeImage.sprite = UISystem.SelectButtonByName(_actionKey.ToString(), _controllerType);
        }
    }

    /// <summary>
    /// Used in LateUpdate, must update at LateUpdate in order for the GUI popup to fall behind the 3D model at its current position
    /// </summary>
    /// <param name="_value"></param>
    public void SetActiveAndUpdate(bool _value, Transform _targetThatCloses = null) {
        if (GameSettingData.instance.hints == 0) {
            return;
        }
        // Dialogs and the win screen only fire the Disappear trigger; the object stays active and
        // no delayed hide is queued.
        if (Dialog.isDialogEnabled || WinScreenUI.instance.isWinActive) {
            m_popupAnimator.SetTrigger("Disappear");
            return;
        }

        //If a target has been specified to close the pop up
        if (_targetThatCloses != m_target && _targetThatCloses != null) {
            return;
        }
        bool isActive = m_popup.gameObject.activeInHierarchy;

        // On appearing, the popup snaps to the target without easing.
        if (isActive != _value && _value) {
            m_popupAnimator.gameObject.SetActive(_value);
            m_popupAnimator.SetTrigger("Appear");
            m_popup.position = popUpTargetPosition = ReturnTargetPosition();
        }
        if (_value) {
            UpdatePopup();
            return;
        }

        // The first hide request plays Disappear and schedules SetInactive after 0.15 s; until
        // then the popup keeps tracking the target.
        if (isbeingDisabled == false && m_popup.gameObject.activeInHierarchy) {
            isbeingDisabled = true;
            m_popupAnimator.SetTrigger("Disappear");
            GameManager.m_instance.InvokeActionAfterTime(0.15f, SetInactive);
        }
        else if (m_popup.gameObject.activeInHierarchy) {
            UpdatePopup();
        }
    }

    public void SetInactive() {
        if (GameSettingData.instance.hints == 0) {
            return;
        }
        // If the popup is already inactive, nothing happens and the pending flag and distance keep
        // their values.
        if (m_popup != null && m_popup.gameObject.activeInHierarchy) {

            isbeingDisabled = false;
            distanceBetweenInteractable = 0;
            m_popupAnimator.gameObject.SetActive(false);
        }
    }

    public void Destroy() {
        Object.Destroy(m_popup.gameObject);
    }

    private void UpdatePopup() {
        if (GameSettingData.instance.hints == 0) {
            return;
        }
        // lerpDelta grows by deltaTime × 15 until it is within 0.1 of 1. At 60 fps that is 0.25
        // per frame, reaching 1 on the fourth frame. After that the popup is pinned to the live
        // target and popUpTargetPosition follows it.
        if (Mathf.Abs(1 - lerpDelta) > 0.1f) {
            lerpDelta += Time.deltaTime * LERP_SPEED;
            m_popup.position = Vector2.Lerp(popUpTargetPosition, ReturnTargetPosition(), lerpDelta);
        }
        else {
            if (lerpDelta != 1) {
                lerpDelta = 1f;
            }
            m_popup.position = popUpTargetPosition = ReturnTargetPosition();
        }
    }

    /// <summary>
    /// With no target this returns the screen origin; offset is added in world space before
    /// conversion, and null is passed as the camera when cameraCurrent is unset.
    /// </summary>
    private Vector2 ReturnTargetPosition() {
        if (m_target == null) {
            return Vector2.zero;
        }
        if (cameraCurrent != null) {
            return UISystem.ConvertToScreenPos(m_target.position + offset, (Camera) cameraCurrent);
        }
        return UISystem.ConvertToScreenPos(m_target.position + offset, null);
    }
}
