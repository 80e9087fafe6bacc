/*
 * Drives an emote wheel for the player on this object. While the player is Running, holding the
 * emote input on keyboard, or pushing the rotate stick on controller, opens the wheel and stops
 * movement, and the stick direction picks the emote. Releasing sends that direction to the
 * Animator as EmoteX/EmoteY and enters the Emote state. Movement returns after a 0.5 second
 * cooldown, and any move input during an emote goes back to Running.
 */
using UnityEngine;

using UnityEngine.InputSystem;

public class Emotes : MonoBehaviour
{
    Player m_player;
    Animator m_animatorPlayer;

    bool isCanvasWheelEnabled;
    [SerializeField]
    Animator m_emojiWheelAnimator;

    [SerializeField]
    Transform m_selectionWheel;
    [SerializeField]
    Animator m_selectionWheelAnimator;
    [SerializeField]
    Transform m_canvas;

    float targetSelectionEuler;
    float cooldownToEnableMovement;

    InputManager inputManager;
    Vector2 m_emoteIndex;
    private void Start()
    {
        m_player = GetComponent<Player>();
        inputManager = m_player.inputManager;
        m_animatorPlayer = GetComponent<Animator>();
    }

    // emotes are performed based on how the left stick is hold
    // this function is called in run animation
    public void ResetEmote()
    {
        m_emoteIndex = Vector2.zero;
    }

    void RotateSelectionWheel()
    {
        Vector2 axisValues = inputManager.GetAxis(InputManager.PLAYER_ACTION.ROTATE);
        // The angle is measured from straight up: (0, 1) gives 0 degrees, (1, 0) gives -90 and
        // (-1, 0) gives 90.
        float targetEuler = -Mathf.Atan2(axisValues.x, axisValues.y) * Mathf.Rad2Deg;
        

        // A choice is kept only when the absolute components sum to at most 1. (1, 0) passes with
        // a sum of 1, but a full diagonal (0.71, 0.71) sums to 1.41 and clears the choice. A
        // released stick leaves the wheel at its last angle.
        if (targetSelectionEuler != targetEuler && axisValues != Vector2.zero)
        {
            // check if the button is really clicked or if it is used to return to default position
            if(Mathf.Abs(axisValues.x) + Mathf.Abs(axisValues.y) <= 1)
            {
                m_selectionWheelAnimator.SetBool("Enabled", true);
                m_emoteIndex = new Vector2(axisValues.x, axisValues.y);
                targetSelectionEuler = targetEuler;
            }
            else
            {
                m_emoteIndex = Vector2.zero;
            }
        }

        m_selectionWheel.localEulerAngles = new Vector3(0f, 0f, targetSelectionEuler);
    }

    void SetEmoteAction(bool _enabled)
    {
        // Update calls this on every frame the keyboard emote input is held, so these steps repeat
        // for as long as it is held.
        if (_enabled)
        {
            isCanvasWheelEnabled = true;
            m_player.speed = 0f;
            m_emojiWheelAnimator.SetBool("Enabled", true);
            m_player.enablePlayerMovement = false;
        }
        else
        {
            // Movement stays off even on release; Update switches it back on once this cooldown
            // drops below zero, and no emote input is read while the cooldown runs.
            cooldownToEnableMovement = 0.5f;
            m_emojiWheelAnimator.SetBool("Enabled", false);
            m_player.enablePlayerMovement = false;
            isCanvasWheelEnabled = false;

            if (m_emoteIndex != Vector2.zero)
            {
                m_player.ChangeState(Player.PLAYER_STATE.Emote);
                m_animatorPlayer.SetFloat("EmoteX", m_emoteIndex.x);
                m_animatorPlayer.SetFloat("EmoteY", m_emoteIndex.y);
                m_animatorPlayer.SetTrigger("Emote");
                m_emoteIndex = Vector2.zero;
            }
            else
            {
                m_player.ChangeState(Player.PLAYER_STATE.Running);
                m_player.enablePlayerMovement = true;
            }
        }
    }

    private void Update()
    {
        // update UI canvas rotation
        float angle = Mathf.Atan2(m_canvas.position.y - CameraController.m_instance.ReturnCamera().transform.position.y, m_canvas.position.z - CameraController.m_instance.ReturnCamera().transform.position.z);

        m_canvas.eulerAngles = new Vector3(-angle * Mathf.Rad2Deg, 0f, 0f);

        if (GameManager.enablePlayerInput == false) { return; }

        if (isCanvasWheelEnabled)
        {
            if(m_animatorPlayer.GetFloat("Speed") != 0 )
            {
                // Speed falls by 4 per second, so a value of 1 reaches 0 after 0.25 seconds.
                m_animatorPlayer.SetFloat("Speed", Mathf.Clamp01(m_animatorPlayer.GetFloat("Speed") - Time.deltaTime * 4));
            }

            RotateSelectionWheel();
        }

        if (cooldownToEnableMovement > 0)
        {
            cooldownToEnableMovement -= Time.deltaTime;

            if (cooldownToEnableMovement < 0)
            {
                m_player.enablePlayerMovement = true;
            }
        }
        else if (m_player.GetPlayerState() == Player.PLAYER_STATE.Running)
        {
            Vector2 m_emoteAxis = inputManager.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE);

            switch (inputManager.inputType)
            {
                case GameSettings.InputType.Keyboard:
                    // Any nonzero raw axis read while the key is held replaces the choice, and on
                    // the first frame after release the open wheel closes and plays that choice.
                    if (inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.EMOTE))
                    {
                        SetEmoteAction(true);
                        if(m_emoteAxis != Vector2.zero)
                        {
                            m_emoteIndex = m_emoteAxis;
                        }
                    }
                    else
                    {
                        if (isCanvasWheelEnabled)
                        {
                            SetEmoteAction(false);
                        }
                    }
                    break;
                case GameSettings.InputType.Controller:
                    // The stick alone opens the wheel. The first frame it reads zero while a
                    // choice is stored closes the wheel and plays that choice.
                    if (m_emoteAxis != Vector2.zero || m_emoteIndex != Vector2.zero)
                    {
                        if (m_emoteAxis == Vector2.zero)
                        {
                            SetEmoteAction(false);
                        }
                        else
                        {
                            m_emoteIndex = m_emoteAxis;
                            SetEmoteAction(true);
                        }
                    }
                    break;
            }
        }
        else if (m_player.GetPlayerState() == Player.PLAYER_STATE.Emote)
        {
            if (inputManager.GetAxis(InputManager.PLAYER_ACTION.MOVE) != Vector2.zero)
            {
                m_player.ChangeState(Player.PLAYER_STATE.Running);
                // reset emote direction
                // if player moves
                m_emoteIndex = Vector2.zero;
            }
        }
    }
}
