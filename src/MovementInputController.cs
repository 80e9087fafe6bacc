using UnityEngine;

/// <summary>
/// Turns the bound player's stick or keys into an angle, a magnitude of 0 or 1, and a CLICKED or
/// NOT_USED state each frame.
/// </summary>
public class MovementInputController
{
    /// <summary>
    /// CLICKED -> We have clicked some input
    /// NOT_USED -> We have not performed any input
    /// </summary>
    public enum State
    {
        CLICKED,
        NOT_USED
    }
    /// <summary>
    /// Current state of input
    /// </summary>
    public State state
    {
        get; protected set;

    }

    private Player m_playerBinded;

    /// <summary>
    /// Angle of the vector in degrees
    /// This can be used to know what rotation so send to the player if we are using Gamepad
    /// </summary>
    public float angle
    {
        get;
        protected set;
    }

    /// <summary>
    /// Magnitude of the vector. It is either 0 or 1.
    /// </summary>
    public float magnitude
    {
        get;
        protected set;
    }
    public Vector2 moveAxis
    {
        get;
        protected set;
    }
    public Vector2 rightAxis
    {
        get;
        protected set;
    }

    public MovementInputController(Player _player = null)
    {
        m_playerBinded = _player;
        state = State.NOT_USED;
    }

    /// <summary>
    /// Called every frame to read the movement and right axis input of the bound player
    /// </summary>
    public void InputUpdate()
    {        
        // Zeroes output while input is off or the player's movement is off; the axes are not read
        // then. m_playerBinded is used below without a null check, so InputUpdate needs a bound
        // player.
        if(!GameManager.enablePlayerInput || (m_playerBinded != null && !m_playerBinded.enablePlayerMovement))
        {
            magnitude = 0;
            state = State.NOT_USED;
            return;
        }

        moveAxis = m_playerBinded.inputManager.GetAxis(InputManager.PLAYER_ACTION.MOVE);

        // Keyboard players have no second stick, so the move axis also serves as the right axis.
        if (m_playerBinded.inputManager.inputType == GameSettings.InputType.Keyboard)
            rightAxis = m_playerBinded.inputManager.GetAxis(InputManager.PLAYER_ACTION.MOVE);
        else
            rightAxis = m_playerBinded.inputManager.GetAxis(InputManager.PLAYER_ACTION.RIGHT_AXIS);

        if (Mathf.Abs(moveAxis.x) > 0 || Mathf.Abs(moveAxis.y) > 0)
        {
            if (m_playerBinded != null)
            {
                if (m_playerBinded.GetPlayerState() == Player.PLAYER_STATE.Pushing)
                {
                    // While pushing, angle is not in degrees: it is a value clamped to -1..1 that
                    // compares the input to the push direction, with the z term scaled by 100.
                    angle = Mathf.Clamp(moveAxis.x * -m_playerBinded.pushingVector.x + moveAxis.y * -m_playerBinded.pushingVector.z * 100, -1, 1);
                }
                else
                {
                    angle = Mathf.Atan2(moveAxis.x, moveAxis.y) * Mathf.Rad2Deg; 
                }
            }
            else
            {
                angle = Mathf.Atan2(moveAxis.x, moveAxis.y) * Mathf.Rad2Deg;
            }
            magnitude = 1;
            state = State.CLICKED;
        }
        else
        {
            // Magnitude is not reset here, so it keeps its last value of 1 after the input stops.
            state = State.NOT_USED;
        }
    }

    void SwitchControls()
    {
        Vector2 axis = SwitchInputManager.instance.GetStickAxis(m_playerBinded.playerIndex, SwitchInput.ANALOG_STICK.LEFT);
        moveAxis = (axis);

        if (SwitchInputManager.instance.GetInputByPlayerIndex(m_playerBinded.playerIndex).isHorizontal)
        {
            rightAxis = axis;
        }
        else
            rightAxis = SwitchInputManager.instance.GetStickAxis(m_playerBinded.playerIndex, SwitchInput.ANALOG_STICK.RIGHT);
    }
}
