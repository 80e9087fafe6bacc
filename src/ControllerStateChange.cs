using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
/// <summary>
/// A single persistent popup that shows the name and change type of a gamepad for SHOW_DURATION
/// seconds, then plays its exit animation.
/// </summary>
public class ControllerStateChange : MonoBehaviour
{
    private const float SHOW_DURATION = 2; //The duration this info box will be shown
    private const float DISABLE_DELAY = 0.5f;
    private static ControllerStateChange instance;
    [SerializeField] private Animator m_popUpAnimator;
    [SerializeField] private TextMeshProUGUI deviceNameText; // Text holding the name of the input device
    [SerializeField] private TextMeshProUGUI deviceState; // Text holding the state of the device change
    private float popupDeltaTime;
    private bool isDisabling;
    private bool isShowing;
    private void Start()
    {
        // The instance lives across scene loads and stays subscribed to device changes, so it must
        // not be destroyed.
        DontDestroyOnLoad(gameObject);
        instance = this;
        // Stays hidden until a device change sets it active again.
        gameObject.SetActive(false);
        InputSystem.onDeviceChange += PopControllerInfoChange;
    }
    private void SetOffAnimation()
    {
        isShowing = false;
        instance.isDisabling = true;
        popupDeltaTime = 0;
        instance.m_popUpAnimator.SetTrigger("PopOff"); //Dispose off the current state and Popup
    }
        /// <summary>
        /// Core function when the input system changes state of connectivity ie.
        /// When a device is added, removed disconnected or re-connected
        /// </summary>
        /// <param name="_device"> The device that was changed</param>
        /// <param name="_change">The change type that occured</param>
        public static void PopControllerInfoChange(InputDevice _device, InputDeviceChange _change)
    {
        // Setting hints to 0 turns this popup off as well as the other hints.
        if (GameSettingData.instance != null)
        {
            if (GameSettingData.instance.hints == 0)
            {
                return;
            }
        }
        // Keyboards, mice and other non-gamepad devices never trigger the popup.
        if (_device is Gamepad == false)
        {
            return;
        }
        // A new change cancels any fade-out in progress and restarts the show timer from zero.
        instance.isDisabling = false;
        instance.isShowing = true;
        instance.popupDeltaTime = 0;
        instance.gameObject.SetActive(true);
        
        //Change text correspondingly to the state
        instance.deviceNameText.text = _device.displayName;
        instance.deviceState.text = _change.ToString();

        instance.m_popUpAnimator.SetTrigger("PopUp");
    }
    private void Update()
    {
        // Waits DISABLE_DELAY so the PopOff animation can play before the object is deactivated.
        if(isDisabling)
        {
            popupDeltaTime += Time.deltaTime;
            if (popupDeltaTime > DISABLE_DELAY)
            {
                isDisabling = false;
                gameObject.SetActive(false);
            }
        }
        // Both phases share popupDeltaTime, and SetOffAnimation resets it to zero so the hide
        // phase starts counting fresh.
        if(isShowing == false)
        {
            return;
        }
        popupDeltaTime += Time.deltaTime;
        if(popupDeltaTime > SHOW_DURATION)
        {
            SetOffAnimation();
        }
    }
}
