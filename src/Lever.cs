/*
 * A lever that a nearby player toggles between on and off. Each frame, while the lever is
 * available, unlocked, free and the level is idle, Update finds the players in range, shows their
 * key prompts and waits for an interact press. A press claims that player, walks them to the
 * placeholder and calls AnimateLever, which sets the animator triggers for the current state.
 * SetLeverState then flips isActive, fires the matching UnityEvent, sets the cord saturation and
 * releases the player. isActive, IsInteracting and m_currentPlayerInteracting are the state shared
 * by these steps.
 */
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class Lever : MonoBehaviour
{
    public const float INTERACTION_DISTANCE = 1.2f; //range for interaction
    private const string CLICK_SOUND = "buttonClick"; //Sound on interact

    public GameObject m_leverWithBase; //lever with the base
    public Transform m_cordPlaceholder; //cord placeholder
    public Transform m_lever; //lever transform
    public Transform placeholder; //Position where the hand will go on interaction

    public UnityEvent m_customEventOnToggleOn; //Event when activated
    public UnityEvent m_customEventOnToggleOff; //Event when deactivated

    [SerializeField] private bool isAvailable = true; //bool to check if its available
    [SerializeField] private bool isOnTutorial; //bool to check if its on tutorial
    [SerializeField] private bool activeFromStart; //bool to check if its active from start
    [SerializeField] private bool isLocked;
    [SerializeField] private MeshRenderer m_rendLockState; //Renderer state

    private bool isBubbleActive; //Check if bubble is active

    private InteractionBubble m_interactionBubble; //Interaction bubble
    private Material m_cordRenderer; //Cord renderer
    private Animator m_animator; //Lever animator
    private bool isActive; //Bool to check if its active

    /// <summary>
    /// Filled again on every Update that gets past the early returns, so it only holds that frame's
    /// players.
    /// </summary>
    private Player[] m_playersWithinDistance; //Players within distance of interaction

    public bool IsInteracting { get; protected set; } //Check if its beign interacting with

    public bool IsLocked { get { return isLocked; } }

    /// <summary>
    /// Set when a player presses interact and cleared in SetLeverState. While it is set, Update
    /// skips polling, so only one player can use the lever at a time.
    /// </summary>
    public Player m_currentPlayerInteracting { get; set; } //Player that its interacting

    private void Start()
    {
        //Init and variable assigning
        m_animator = GetComponent<Animator>();


        if (m_cordPlaceholder != null && m_cordPlaceholder.gameObject.activeInHierarchy)
        {
            var renderers = m_cordPlaceholder.GetComponentsInChildren<Renderer>();

            if(renderers != null && renderers.Length != 0)
            {
                // After the cord child renderers are combined, the first renderer in the children
                // is taken. Its material is read through Renderer.material, which gives a
                // per-renderer instance, so saturation changes affect only this lever's cords.
                MeshCombiner.CombineMeshFromArray(renderers, "Cords", false, false, 11, m_cordPlaceholder);
                m_cordRenderer = m_cordPlaceholder.GetComponentInChildren<Renderer>().material;
            }
        }

        isActive = false;

        if(m_rendLockState != null)
        {
            // Material slot 1 is the lock indicator: green when the lever is available and
            // unlocked, red otherwise. The renderer needs at least two materials.
            m_rendLockState.materials[1].SetColor("_Color", isAvailable && !isLocked ? new Color32(0, 255, 0, 255) : new Color32(255, 0, 0, 255));
        }


        // isActive was set to false just above, so this toggle turns it to true.
        if (activeFromStart)
        {
            // SetLeverState flips isActive to true and fires the on event; the Enable trigger
            // below moves the visual to match.
            SetLeverState();
            m_animator.SetTrigger("Enable");
        }
    }

    /// <summary>
    /// Can only turn the indicator green. If the lever is still locked, the colour stays as it was.
    /// </summary>
    public void SetAvailable()
    {
        if(isAvailable)
        {
            return;
        }

        isAvailable = true;

        if (isAvailable && !isLocked && m_rendLockState != null)
        {
            m_rendLockState.materials[1].SetColor("_Color", new Color32(0, 255, 0, 255));
        }
    }

    public bool IsActiveFromStart()
    {
        return isActive;
    }

    /// <summary>
    /// Works only on tutorial levers. The bubble is created on first use, and Update keeps
    /// refreshing it while isBubbleActive is true.
    /// </summary>
    public void SetInteractionBubbleActive(bool _state)
    {
        if (!isOnTutorial)
        {
            return;
        }

        if (m_interactionBubble == null)
        {
            m_interactionBubble = new InteractionBubble(transform, 2f, KeyBindPopup.ACTION.INTERACT);
        }

        isBubbleActive = _state;
        m_interactionBubble.SetActiveAndUpdate(_state);
    }

    public void SetLocked(bool _isLocked)
    {
        isLocked = _isLocked;

        if (m_rendLockState != null)
        {
            // Both flags are checked, so unlocking a lever that is still unavailable leaves it
            // red.
            bool _check = (isAvailable && !IsLocked) ? true : false;
            m_rendLockState.materials[1].SetColor("_Color", _check ? new Color32(0, 255, 0, 255) : new Color32(255, 0, 0, 255));
        }
    }

    public void ResetLever()
    {
        // Flips the state without firing either UnityEvent or releasing a player. The cords end at
        // saturation 0, and the lever unlocks one second later.
        isActive = !isActive;

        m_animator.SetTrigger("Reset");

        if (m_cordRenderer != null)
        {
            m_cordRenderer.SetFloat("_Saturation", 1f);
        }

        if (m_cordRenderer != null)
        {
            m_cordRenderer.SetFloat("_Saturation", 0f);
        }

        ActionAfterTime.InitAction(1f, () =>
        {
            SetLocked(false);
        });
    }

    public void SetLeverState()
    {
        // Example: going from off to on fires m_customEventOnToggleOn and sets the cord saturation
        // to 1.
        isActive = !isActive;

        IsInteracting = false;

        if (isActive)
        {
            if (m_customEventOnToggleOn != null)
            {
                m_customEventOnToggleOn.Invoke();
            }

            if(m_cordRenderer != null)
            {
                m_cordRenderer.SetFloat("_Saturation", 1f);
            }
        }
        else
        {
            if (m_customEventOnToggleOff != null)
            {
                m_customEventOnToggleOff.Invoke();
            }

            if (m_cordRenderer != null)
            {
                m_cordRenderer.SetFloat("_Saturation", 0f);
            }
        }

        // Gives the player back movement and interaction, then clears the reference so Update
        // starts polling again.
        if (m_currentPlayerInteracting != null)
        {
            m_currentPlayerInteracting.inputManager.Rumble(true, 0.1f, 0.123f, 0.234f);
            m_currentPlayerInteracting.enablePlayerMovement = true;
            m_currentPlayerInteracting.canPlayerInteract = true;
            m_currentPlayerInteracting.ChangeState(Player.PLAYER_STATE.Running);
            m_currentPlayerInteracting = null;
        }
    }

    private void Update()
    {
        // A locked or unavailable lever does no per-frame work, including the tutorial bubble
        // refresh.
        if (isLocked || !isAvailable)
        {
            return;
        }

        if(GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        if (isOnTutorial && m_interactionBubble != null && isBubbleActive)
        {
            m_interactionBubble.SetActiveAndUpdate(true);
        }

        if (m_currentPlayerInteracting != null || Dialog.isDialogEnabled)
        {
            return;
        }

        m_playersWithinDistance = PlayerManager.PlayersWithinRange(m_lever.position, INTERACTION_DISTANCE);

        if (m_playersWithinDistance == null)
        {
            return;
        }

        for (int _i = 0; _i < m_playersWithinDistance.Length; _i++)
        {
            // IsInteracting stays true from AnimateLever until SetLeverState, and during that time
            // every in-range player's prompt is hidden.
            if (IsInteracting)
            {
                m_playersWithinDistance[_i].m_keybindPopUp.SetActiveAndUpdate(false, m_leverWithBase.transform);

                continue;
            }

            // This returns rather than continues, so the players after this one get no prompt
            // update or input check in this frame.
            if (m_playersWithinDistance[_i].GetGrabBehaviour().currentBoxInRange)
            {
                return;
            }

            float _distance = Vector3.Distance(m_playersWithinDistance[_i].ReturnPosition(), m_lever.position);
            // Example: a player 1.0 away is in range (under 1.2), but the prompt stays hidden
            // because 1.0 is not under 0.95. ListenForClick below is still checked whatever _check
            // is.
            bool _check = _distance < INTERACTION_DISTANCE - 0.25f ? true : false;

            m_playersWithinDistance[_i].m_keybindPopUp.ChangeTargetAndIcon(m_leverWithBase.transform, KeyBindPopup.ACTION.INTERACT, _distance);
            m_playersWithinDistance[_i].m_keybindPopUp.SetActiveAndUpdate(_check, m_leverWithBase.transform);
            m_playersWithinDistance[_i].m_keybindPopUp.ChangeButton(m_playersWithinDistance[_i].inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), m_playersWithinDistance[_i].inputManager.controllerType, m_leverWithBase.transform);

            if (m_playersWithinDistance[_i].inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                //Deactivate popUps
                for (int _j = 0; _j < m_playersWithinDistance.Length; _j++)
                {
                    // Every in-range player's popup is hidden before one player is claimed.
                    m_playersWithinDistance[_j].m_keybindPopUp.SetActiveAndUpdate(false, null);
                }

                //Assign player to variable
                m_currentPlayerInteracting = m_playersWithinDistance[_i];

                //Move player to a specific position for action
                m_currentPlayerInteracting.SetMovingItself(new Vector3(placeholder.position.x, m_currentPlayerInteracting.ReturnPosition().y, placeholder.position.z), 
                    m_lever.position, () =>
                {
                    AnimateLever();
                });

                // Only the first player who presses in a frame takes the lever.
                break;
            }
        }
    }
    public void SoundClick()
    {
        // The click is silent while activeFromStart is true. AnimateLever clears that flag, so
        // clicks sound for every player-made toggle.
        if(!activeFromStart)
        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CLICK_SOUND);
    }

    public void AnimateLever()
    {
        //Plays the animation and calls SetLeverState once animation is finished

        IsInteracting = true;
        // Clearing this flag re-enables the click sound in SoundClick.
        activeFromStart = false;

        string _trigger;

        // isActive is not flipped here. If the lever is on, it gets Disable and the player gets
        // LeverOff; if it is off, it gets Enable and LeverOn.
        if (isActive)
        {
            _trigger = "LeverOff";
            m_animator.SetTrigger("Disable");
        }
        else
        {
            isActive = false;
            _trigger = "LeverOn";
            m_animator.SetTrigger("Enable");
        }

        if (m_currentPlayerInteracting != null)
        {
            m_currentPlayerInteracting.SetTrigger(_trigger);
        }
    }
}
