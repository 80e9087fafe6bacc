/*
 * Spins a platform while a direction is held and eases it to a quarter-turn on release. Update
 * accelerates m_rotator during a spin; after release it lerps the rotator to the next multiple of
 * 90 degrees over one second, then returns to NONE. Players inside the trigger are tracked in
 * m_playerRotating. They are frozen and parented while the platform moves, freed when they leave
 * its box bounds or it stops, and killed after four seconds of continuous spinning. Interactables
 * and one detected target are parented to m_rotator so they turn with it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField] private Transform m_rotator;
    [SerializeField] private Color32 inactiveColor;
    [SerializeField] private Color32 activeColor;
    [SerializeField] private SpriteRenderer m_leftArrow;
    [SerializeField] private SpriteRenderer m_rightArrow;

    /// <summary>
    /// Speed multiplies 100 degrees per second, so the top rate is 500.
    /// </summary>
    private const int MAX_SPEED = 5;
    private const float ACCELERATION = 2f;
    private const float TIME_PLAYER_CAN_SPIN = 4f;

    private BoxCollider collider;
    /// <summary>
    /// LEFT -1 and RIGHT 1 double as direction signs in angle maths; SLOWING_DOWN 0 and NONE -2 act
    /// only as states.
    /// </summary>
    private enum ROTATE_SIDE {NONE = -2, SLOWING_DOWN = 0, LEFT = -1, RIGHT = 1 }

    private ROTATE_SIDE rotatingSide;

    private float rotationSpeed;
    private float lastRotationSpeed;
    private float currentRotationDeltaTime;

    private Vector3 rotationStart;
    private Vector3 rotationTarget;

    public List<RotatorDetection> m_rotatingInteractables { get; set; }
    /// <summary>
    /// The first static object or box root found in the trigger, kept under m_rotator while
    /// spinning.
    /// </summary>
    private GameObject m_targetRotating;
    private List<Player> m_playerRotating;

    /// <summary>
    /// Seconds of continuous spinning with players tracked; reset when none are tracked or on
    /// release.
    /// </summary>
    private float timePlayerIsSpinning;

    private void Start()
    {
        m_rotatingInteractables = new List<RotatorDetection>();
        rotatingSide = ROTATE_SIDE.NONE;
        m_playerRotating = new List<Player>();
        collider = GetComponent<BoxCollider>();
    }

    public void RotateLeft(bool _state)
    {
        SetLeftArrowActive(_state);

        // A press starts a left spin only from rest or during the ease-out, so a press while
        // spinning right only recolours the arrow. A release acts only while spinning left, or at
        // rest.
        if (rotatingSide == ROTATE_SIDE.NONE || (rotatingSide == ROTATE_SIDE.SLOWING_DOWN & _state) || (rotatingSide == ROTATE_SIDE.LEFT & !_state))
        {
            SetRotation(ROTATE_SIDE.LEFT, _state);
        }
    }

    public void RotateRight(bool _state)
    {
        SetRightArrowActive(_state);

        if (rotatingSide == ROTATE_SIDE.NONE || (rotatingSide == ROTATE_SIDE.SLOWING_DOWN & _state) || (rotatingSide == ROTATE_SIDE.RIGHT & !_state))
        {
            SetRotation(ROTATE_SIDE.RIGHT, _state);
        }
    }

    /// <summary>
    /// Clears the target only when it is this exact object.
    /// </summary>
    public void ClearBox(GameObject _box)
    {
        if(m_targetRotating == _box)
        {
            m_targetRotating = null;
        }
    }

    private void SetLeftArrowActive(bool _state)
    {
        if (_state) m_leftArrow.color = activeColor;
        else m_leftArrow.color = inactiveColor;
    }

    private void SetRightArrowActive(bool _state)
    {
        if (_state) m_rightArrow.color = activeColor;
        else m_rightArrow.color = inactiveColor;
    }

    private void SetRotation(ROTATE_SIDE _side, bool _isRotating)
    {
        if (_isRotating)
        {
            rotatingSide = _side;
            rotationTarget += new Vector3(0, (int)_side * 90, 0);
            rotationSpeed = 1f;

            SetInteractablesSpinning(true);
            SetPlayersSpinning();
        }
        else
        {
            int val = 0;

            // Rounding down for right and up for left, then stepping one quarter in the turning
            // direction, picks the next multiple of 90 ahead. Right at 100 gives 90, then 180;
            // left at 100 gives 180, then 90. An exact multiple such as 90 goes a full quarter
            // further.
            if (_side == ROTATE_SIDE.RIGHT)
            {
                val = Mathf.FloorToInt(transform.eulerAngles.y/ 90) * 90;
            }
            else if (_side == ROTATE_SIDE.LEFT)
            {
                val = Mathf.CeilToInt(transform.eulerAngles.y/ 90) * 90;
            }

            // The current speed is kept so the ease-out can lerp it to zero, and both timers
            // restart.
            lastRotationSpeed = rotationSpeed;
            rotationStart = transform.eulerAngles;
            rotationTarget = new Vector3(0, val + (int)_side * 90, 0);
            rotatingSide = ROTATE_SIDE.SLOWING_DOWN;
            currentRotationDeltaTime = 0;
            timePlayerIsSpinning = 0;
        }
    }

    /// <summary>
    /// Pulls each interactable toward the rotator's local centre in X and Z at one unit per second,
    /// keeping its height.
    /// </summary>
    private void MoveInteractablesToCenter()
    {
        for (int i = 0; i < m_rotatingInteractables.Count; i++)
        {
            Transform type = m_rotatingInteractables[i].GetInteractable().m_transform;

            Vector3 target = new Vector3(0, type.localPosition.y, 0);
            Vector3 calculate = Vector3.MoveTowards(type.localPosition, target, Time.deltaTime);

            type.localPosition = calculate;
        }
    }

    private void SetInteractablesSpinning(bool _state = true)
    {
        for (int i = 0; i < m_rotatingInteractables.Count; i++)
        {
            m_rotatingInteractables[i].GetInteractable().isSpinning = _state;
            // Detection objects are off while spinning and back on when the spin ends.
            m_rotatingInteractables[i].gameObject.SetActive(!_state);

            if (_state)
            {
                // A player holding the interactable is made to let go before it is reparented with
                // its world pose kept.
                Player interactingPlayer = m_rotatingInteractables[i].GetInteractable().ReturnInteractingPlayer();

                if(interactingPlayer != null)
                {
                    interactingPlayer.ReleaseObject();
                }

                m_rotatingInteractables[i].GetInteractable().m_transform.SetParent(m_rotator, true);
            }
        }
    }

    private void SetPlayersSpinning()
    {
        for (int i = 0; i < m_playerRotating.Count; i++)
        {
            if(m_playerRotating[i] == null) 
            {
                continue;
            }
            else if(!collider.bounds.Contains(m_playerRotating[i].ReturnPosition()) && m_playerRotating[i].GetPlayerState() == Player.PLAYER_STATE.Spinning)
            {
                // A Spinning player who has left the collider's bounds is returned to Running and
                // unparented instead of being frozen.
                m_playerRotating[i].canPlayerInteract = true;
                m_playerRotating[i].ChangeState(Player.PLAYER_STATE.Running);
                m_playerRotating[i].enablePlayerMovement = true;
                m_playerRotating[i].transform.SetParent(null);
                continue;
            }

            // A dead player ends the pass, so later players in the list are left unchanged this
            // call.
            if (m_playerRotating[i].GetPlayerState() == Player.PLAYER_STATE.Dead) 
            {
                return;
            }

            m_playerRotating[i].GetGrabBehaviour().ReleaseBox();
            m_playerRotating[i].canPlayerInteract = false;
            m_playerRotating[i].ReleaseObject();
            m_playerRotating[i].m_keybindPopUp.SetActiveAndUpdate(false);
            m_playerRotating[i].m_keybindPopUpExtra.SetActiveAndUpdate(false);


            m_playerRotating[i].ChangeState(Player.PLAYER_STATE.Spinning);
            // Players go under this object, while interactables go under m_rotator.
            m_playerRotating[i].transform.SetParent(transform);
            m_playerRotating[i].enablePlayerMovement = false;

        }
    }

    /// <summary>
    /// Linear search of PlayerManager's players by GameObject; returns null when none matches.
    /// </summary>
    private Player ReturnPlayerByGameObject(GameObject _playerGObj)
    {
        for (int i = 0; i < PlayerManager.ReturnPlayers().Length; i++)
        {
            Player player = PlayerManager.ReturnPlayers()[i];

            if (_playerGObj == player.gameObject)
            {
                return player;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs every frame at rest, returning any player still Spinning to Running with movement and
    /// interaction restored.
    /// </summary>
    private void ClearPlayers()
    {
        if(m_playerRotating == null || m_playerRotating.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_playerRotating.Count; i++)
        {
            if(m_playerRotating[i] == null || m_playerRotating[i].GetPlayerState() != Player.PLAYER_STATE.Spinning)
            {
                continue;
            }

            m_playerRotating[i].canPlayerInteract = true;
            m_playerRotating[i].ChangeState(Player.PLAYER_STATE.Running);
            m_playerRotating[i].enablePlayerMovement = true;
            m_playerRotating[i].transform.SetParent(null);
        }
    }

    void Update()
    {
        switch (rotatingSide)
        {
            case ROTATE_SIDE.NONE:
                ClearPlayers();
                return;

            case ROTATE_SIDE.SLOWING_DOWN:
                // The ease-out ends on the frame after progress reaches exactly 1, when the
                // interactables are released and the rotator rests.
                if (currentRotationDeltaTime == 1)
                {
                    SetInteractablesSpinning(false);
                    rotatingSide = ROTATE_SIDE.NONE;
                    return;
                }
                PlayerDistanceCheck();

                // Progress is clamped to [0, 1] and advances by deltaTime, so the ease-out lasts
                // one second.
                currentRotationDeltaTime = Mathf.Clamp01(currentRotationDeltaTime + Time.deltaTime);
                m_rotator.eulerAngles = Vector3.Lerp(rotationStart, rotationTarget, currentRotationDeltaTime);
                rotationSpeed = Mathf.Lerp(lastRotationSpeed, 0, currentRotationDeltaTime);

                break;

            default:
                PlayerDistanceCheck();

                // At speed 1 this turns 100 degrees per second; an acceleration of 2 per second
                // reaches the cap of 5 after two seconds.
                m_rotator.eulerAngles += new Vector3(0, rotationSpeed * (int)rotatingSide * Time.deltaTime * 100, 0);
                rotationSpeed = Mathf.Clamp(rotationSpeed + Time.deltaTime * ACCELERATION, 0, MAX_SPEED);
                MoveInteractablesToCenter();


                // Reparents the target only when it is not already under m_rotator, keeping its
                // world pose.
                if (m_targetRotating != null && m_targetRotating.transform.parent != m_rotator)
                {
                    m_targetRotating.transform.SetParent(m_rotator, true);
                }

                // With no players tracked the timer resets, so only continuous time with players
                // counts.
                if(m_playerRotating.Count == 0)
                {
                    timePlayerIsSpinning = 0;
                    return;
                }

                timePlayerIsSpinning += Time.deltaTime;

                // After four seconds, each tracked player is unparented and killed, and the list
                // is emptied.
                if (timePlayerIsSpinning >= TIME_PLAYER_CAN_SPIN)
                {
                    for (int i = 0; i < m_playerRotating.Count; i++)
                    {
                        if(m_playerRotating[i] == null)
                        {
                            return;
                        }

                        m_playerRotating[i].m_playerTransform.SetParent(null);
                        m_playerRotating[i].Die();
                        timePlayerIsSpinning = 0;
                    }

                    m_playerRotating.Clear();
                }

                break;
        }

        
    }

    /// <summary>
    /// Frees players who stepped off mid-spin but keeps them in the list, so OnTriggerExit can
    /// still remove them.
    /// </summary>
    private void PlayerDistanceCheck()
    {
        for (int i = 0; i < m_playerRotating.Count; i++)
        {
            if (m_playerRotating[i] == null)
            {
                continue;
            }
            else if (!collider.bounds.Contains(m_playerRotating[i].ReturnPosition()) && m_playerRotating[i].GetPlayerState() == Player.PLAYER_STATE.Spinning)
            {
                m_playerRotating[i].canPlayerInteract = true;
                m_playerRotating[i].ChangeState(Player.PLAYER_STATE.Running);
                m_playerRotating[i].enablePlayerMovement = true;
                m_playerRotating[i].transform.SetParent(null);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // Players are looked up by GameObject and added once; if the platform is turning or
            // easing out, they are pulled into the spin at once.
            Player player = ReturnPlayerByGameObject(other.gameObject);

            if (!m_playerRotating.Contains(player))
            {
                m_playerRotating.Add(player);
            }

            if (rotatingSide != ROTATE_SIDE.NONE)
            {
                SetPlayersSpinning();
            }
        }

        // Only the first target is kept: a static-layer object is targeted itself, while a box is
        // targeted by its root and told which rotator holds it.
        if (m_targetRotating == null)
        {
            var isStaticTarget = other.gameObject.layer == LayerMask.NameToLayer("ExcludeFromCombining") || other.gameObject.layer == LayerMask.NameToLayer("Conveyour");
            var isBox = other.gameObject.layer == LayerMask.NameToLayer("Box");

            if (isStaticTarget)
            {
                m_targetRotating = other.gameObject;
            }
            else if (isBox)
            {
                m_targetRotating = other.transform.root.gameObject;

                LiftableBox.ReturnByGameObject(m_targetRotating).currentRotator = this;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (m_targetRotating != null)
        {
            // Any static-layer object that leaves clears the target, whichever object that is;
            // boxes are cleared through ClearBox instead.
            if ((other.gameObject.layer == LayerMask.NameToLayer("ExcludeFromCombining") || other.gameObject.layer == LayerMask.NameToLayer("Conveyour")))
            {
                m_targetRotating = null;
            }
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Player player = ReturnPlayerByGameObject(other.gameObject);

            if(player == null)
            {
                return;
            }

            // A leaving player is freed if still Spinning, then stops being tracked.
            if (m_playerRotating.Contains(player))
            {
                if(player.GetPlayerState() == Player.PLAYER_STATE.Spinning)
                {
                    player.canPlayerInteract = true;
                    player.ChangeState(Player.PLAYER_STATE.Running);
                    player.enablePlayerMovement = true;
                    player.transform.SetParent(null);
                }

                m_playerRotating.Remove(player);
            }
        }
    }
}
