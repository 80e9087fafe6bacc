/*
 * Shows a world-space progress indicator. SetActive drives the animator's Enabled flag, and
 * UpdateFillValue sets fill amount, gradient colour and animation speed from one value. SetButton
 * or ClearButtonIcon choose between a keybind label, a controller button sprite or an exclamation
 * sprite. While the indicator is active, Update copies the camera's x rotation so it tilts with
 * the view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class ConveyorActionIndicator : MonoBehaviour
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private Image m_fill;
    [SerializeField] private Gradient m_colorFill;
    [SerializeField] private TextMeshProUGUI m_keybindText;
    [SerializeField] private Image m_keybindImage;
    [SerializeField] private Sprite m_exclamationSprite;
    private bool isActive;
    public void SetActive(bool _state)
    {
        // A call with the current state is skipped, so Enabled is only set on a real change.
        if (isActive == _state)
        {
            return;
        }
        isActive = _state;
        m_animator.SetBool("Enabled", _state);
    }
    public void UpdateFillValue(float _value)
    {
        if(isActive == false)
        {
            return;
        }
        // _value is used on a 0 to 1 scale. A value of 0.5 gives a half fill, the gradient's
        // middle colour and an IndicationSpeed of 0.5.
        m_fill.fillAmount = _value;
        m_fill.color = m_colorFill.Evaluate(_value);
        //animator.setFloat for animation
        m_animator.SetFloat("IndicationSpeed", _value);
    }
    /// <summary>
    /// Switches the active button icon 
    /// </summary>
    /// <param name="_inputType">Type of input either Keybord or Gamepad</param>
    /// <param name="_action">The name of the button</param>
    /// <param name="_controllerType">The controller type</param>
    public void SetButton(GameSettings.InputType _inputType, string _action, GameSettings.CONTROLLER_TYPE _controllerType)
    {
        //Deciding to set keyboard button or gamepad button
        if (_inputType == GameSettings.InputType.Keyboard)
        {
            m_keybindText.enabled = true;
            m_keybindText.text = UISystem.FormKeyboardInputString(_action.ToString());
            m_keybindImage.enabled = false;
        }
        else
        {
            m_keybindImage.enabled = true;
            m_keybindImage.sprite = UISystem.SelectButtonByName(_action.ToString(), _controllerType);
            m_keybindText.enabled = false;
        }
    }
    public void ClearButtonIcon()
    {
        m_keybindImage.enabled = true;
        m_keybindText.enabled = false;
        m_keybindImage.sprite = m_exclamationSprite;
    }
    private void Update()
    {
        if(isActive == false)
        {
            return;
        }
        transform.eulerAngles = new Vector3(CameraController.m_instance.ReturnCamera().transform.eulerAngles.x, 0, 0);
    }
}
