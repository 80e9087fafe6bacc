/*
 * Counts a conveyor part's running time towards a randomly drawn lifespan and, in the last stretch
 * before it, opens a warning window in which a nearby player can repair it. Update advances
 * breakableDelta only while the track runs, no dialog is open and no repair is underway. Once the
 * window opens, TimeToFix drives the particles, animator and indicator fill each frame and watches
 * for the repair input. A finished repair pushes the counter back and draws a new lifespan.
 * Letting the fill reach 1 calls Break, which swaps the regular part for the broken one and stops
 * all further updates.
 */
using FMODUnity;
using UnityEngine;

public class BreakableConveyor : MonoBehaviour
{
    private const string BREAK_SOUND = "Conveyor/conveyorBreak";
    private const string FIX_SOUND = "Conveyor/conveyorFix";
    
    public const float MIN_TIME_CONVEYOR_BREAK = 15f;
    public const float MAX_TIME_CONVEYOR_BREAK = 25f;
    public const float TIME_TO_FIX_CONVEYOR = 6f;

    /// <summary>
    /// Seconds the player stays in the repair state before the counter is pushed back.
    /// </summary>
    private const float REPAIR_TIME = .67f;
    
    [SerializeField] private GameObject m_regularPart;
    [SerializeField] private GameObject m_breakablePart;
    [SerializeField] private ConveyerTrack m_conveyorTrack;
    [SerializeField] private Placement m_breakablePlacement;
    [SerializeField] private ConveyorActionIndicator m_actionIndicator;
    [SerializeField] private ParticleSystem m_fixParticle;
    [SerializeField] private Transform m_startBreakingParticleCont;

    /// <summary>
    /// Left at zero, the default 15 to 25 second range is used instead; see SetNewLifespan.
    /// </summary>
    [Header("X - min, Y - max")]
    [SerializeField] private Vector2 customBreakingTime;
    /// <summary>
    /// Nonzero makes the part wait this many seconds of running track, then jump straight to the
    /// start of the warning window.
    /// </summary>
    [SerializeField] private float breakingDelayTarget;
    [SerializeField] private float customTimeToFixConveyor;
    /// <summary>
    /// When set and its IsOnTutorial is true, Update does nothing at all.
    /// </summary>
    [SerializeField, Header("Assign if part is installed from start")] private Conveyer conveyerAssigned;
    
    private ParticleSystem[] m_startBreakingParticles = new ParticleSystem[0];
    /// <summary>
    /// Kept parallel to the particle array, so index i belongs to particle i. Writing rateOverTime
    /// through a stored module changes the live system, because Unity's module structs forward to
    /// it.
    /// </summary>
    private ParticleSystem.EmissionModule[] m_startBreakingParticlesEmission = new ParticleSystem.EmissionModule[0];
    
    /// <summary>
    /// Length in seconds of the warning window, which is also how far one repair pushes the counter
    /// back.
    /// </summary>
    private float timeToFixConveyer;
    private Transform trackParent;
    private Animator m_animator;
    private Player m_playerInteracting;
    private PullableObject m_pullableObject;
    
    /// <summary>
    /// Seconds of running time accumulated since the last lifespan was drawn.
    /// </summary>
    private float breakableDelta;
    private float lifespanBeforeBreak;
    private float repairCooldown;
    private bool isBroken;
    private bool isBeingRepaired;
    /// <summary>
    /// Set on the first entry into the warning window and not cleared in this class, so the tracker
    /// event and the track reparenting in Update happen once per instance.
    /// </summary>
    private bool eventCalled;
    private bool isOnBreakingDelay;
    private float breakingDelayCurrent;
    
    private void Start()
    {
        // A nonzero delay target arms the one-off delay handled near the end of Update.
        if (breakingDelayTarget != 0)    isOnBreakingDelay = true;
        if (customTimeToFixConveyor == 0)    timeToFixConveyer = TIME_TO_FIX_CONVEYOR;        
        else    timeToFixConveyer = customTimeToFixConveyor;
        
        // The track's original parent must be stored before SetNewLifespan, which calls
        // ClearColliderParent(false) and reparents the track to it.
        trackParent = m_conveyorTrack.transform.parent;
        SetNewLifespan();
        
        // The serialized reference is replaced by a fresh copy parented here, so later calls act
        // on the copy. It sits 2 units above this object and stays hidden until the warning
        // window.
        m_actionIndicator = Instantiate(m_actionIndicator, transform);
        m_actionIndicator.ClearButtonIcon();
        m_actionIndicator.gameObject.SetActive(false);
        m_actionIndicator.transform.localPosition = Vector3.zero + Vector3.up * 2f;
        m_pullableObject = GetComponent<PullableObject>();
        m_animator = GetComponent<Animator>();
        SetBreakingParticles();
    }

    /// <summary>
    /// true moves the track under this object; false returns it to the parent captured in Start.
    /// </summary>
    private void ClearColliderParent(bool _state)
    {
        if (_state)
        {
            m_conveyorTrack.transform.SetParent(transform);
        }
        else
        {
            m_conveyorTrack.transform.SetParent(trackParent);            
        }
    }        

    public void SetBreakableStopped()
    {
        m_actionIndicator.SetActive(false);
        ClearColliderParent(false);
    }

    /// <summary>
    /// The indicator object is activated when the warning window opens and deactivated after a
    /// successful repair.
    /// </summary>
    public bool CheckIfConveyerIsGoingToBreak() => m_actionIndicator.gameObject.activeInHierarchy;
    
    /// <summary>
    /// With _isActive, starts any stopped particle and sets its emission rate to _value01 * 10 per
    /// second, so a fill of 0.5 gives 5. Otherwise it stops every particle and leaves the rates as
    /// they were.
    /// </summary>
    void SetBreakingParticlesValues(bool _isActive = true, float _value01 = 0)
    {
        for (int i = 0; i < m_startBreakingParticles.Length; i++)
        {
            if (_isActive)
            {
                if (!m_startBreakingParticles[i].isPlaying)
                {
                    m_startBreakingParticles[i].Play();
                }
                m_startBreakingParticlesEmission[i].rateOverTime = _value01 * 10;
            }
            else
            {
                m_startBreakingParticles[i].Stop();
            }
        }
    }
    
    private void SetBreakingParticles()
    {
        // Without a container the particle arrays stay empty, so SetBreakingParticlesValues has no
        // particles to drive.
        if (m_startBreakingParticleCont == null) return;
        m_startBreakingParticles = m_startBreakingParticleCont.GetComponentsInChildren<ParticleSystem>();
        m_startBreakingParticlesEmission = new ParticleSystem.EmissionModule [m_startBreakingParticles.Length];

        for (int i = 0; i < m_startBreakingParticles.Length; i++)
        {
            m_startBreakingParticlesEmission[i] = m_startBreakingParticles[i].emission;                                                                  
            m_startBreakingParticlesEmission[i].rateOverTime = 0;
            m_startBreakingParticles[i].Stop();                
        }
    }
    
    /// <summary>
    /// Random.Range with floats includes both ends, so the default draw lies in [15, 25]. A custom
    /// vector replaces it only when at least one component is nonzero.
    /// </summary>
    private void SetNewLifespan()
    {
        if (customBreakingTime == Vector2.zero)
        {
            lifespanBeforeBreak = Random.Range(MIN_TIME_CONVEYOR_BREAK, MAX_TIME_CONVEYOR_BREAK);
        }
        else
        {
            lifespanBeforeBreak = Random.Range(customBreakingTime.x, customBreakingTime.y);
        }
        ClearColliderParent(false);
    }

    private void Break()
    {
        // A conveyor is detached and stopped only when this part is placed and its placement's
        // conveyor belongs to the current stage; the sound plays once per matching entry.
        if (m_pullableObject != null && m_pullableObject.interactableObject.m_currentPlacement != null)
        {
            foreach (var i in GameManager.ReturnCurrentLevelStage().ReturnStageConveyors())
            {
                if (i == m_pullableObject.interactableObject.m_currentPlacement.GetConveyer())
                {
                    RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BREAK_SOUND);
                    m_pullableObject.ClearPlacement();
                    m_pullableObject.StopConveyer();
                }
            }
        }
        
        ClearColliderParent(false);        
        SetBreakingParticlesValues(false);
        // Moved to the scene root, where local scale equals world scale, so the scale is set to 1
        // explicitly.
        m_breakablePart.transform.SetParent(null);
        m_breakablePart.transform.localScale = Vector3.one;
        // isBroken makes Update return at once from now on.
        isBroken = true;
        m_breakablePart.SetActive(true);
        if (m_breakablePlacement != null)
        {
            m_breakablePlacement.gameObject.SetActive(true);
        }

        Destroy(m_regularPart.gameObject);
    }

    private void TimeToFix()
    {
        m_actionIndicator.gameObject.SetActive(true);
        m_actionIndicator.SetActive(true);

        // Fill runs from 0 at the window start to 1 at the lifespan. With lifespan 20 and fix time
        // 6, a delta of 14 gives 0, 17 gives 0.5 and 20 gives 1.
        float val = 1f - (lifespanBeforeBreak - breakableDelta) / timeToFixConveyer;
        SetBreakingParticlesValues(true, val);
        m_actionIndicator.UpdateFillValue(val);
        m_animator.SetFloat("BreakValue", val);
        
        // Breaks at full fill; the return skips the repair input for this frame.
        if (val >= 1f)
        {
            Break();
            m_actionIndicator.SetActive(false);
            return;
        }

        // The first player found within 1.5 units is claimed when none is. After that only the
        // same player keeps the claim, and once they leave range the claim and the button icon are
        // cleared.
        Player[] playerWithinRange = PlayerManager.PlayersWithinRange(transform.position, 1.5f);
        bool isPlayerWithinRange = false;
        
        for (int i = 0; i < playerWithinRange.Length; i++)
        {
            if (m_playerInteracting == null)
            {
                m_playerInteracting = playerWithinRange[i];
                isPlayerWithinRange = true;
                break;
            }

            if (playerWithinRange[i] == m_playerInteracting)
            {
                isPlayerWithinRange = true;
                break;
            }
        }

        if (!isPlayerWithinRange)
        {
            m_playerInteracting = null;
            m_actionIndicator.ClearButtonIcon();
            return;
        }
        
        m_actionIndicator.SetButton(m_playerInteracting.inputManager.inputType, m_playerInteracting.inputManager.GetAction(InputManager.PLAYER_ACTION.EDIT), m_playerInteracting.inputManager.controllerType);

        // The prompt keeps updating while repairing, but a second press is ignored until Update
        // ends the repair.
        if (isBeingRepaired) return;
        

        if (m_playerInteracting.inputManager.ListenForClick(InputManager.PLAYER_ACTION.EDIT))
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + FIX_SOUND);
            SetBreakingParticlesValues(false, 0);
            m_animator.SetFloat("BreakValue", 0);
            
            // Restarts the REPAIR_TIME countdown that Update runs.
            repairCooldown = 0;
            
            m_fixParticle.Play();
            // Atan2 of the x and z offsets from player to conveyor gives the yaw that turns the
            // player towards it. A conveyor straight along +x from the player gives 90 degrees.
            float targetRotation = Mathf.Atan2
            (
                transform.position.x - m_playerInteracting.transform.position.x,
                transform.position.z - m_playerInteracting.transform.position.z
            ) * Mathf.Rad2Deg;

            m_playerInteracting.transform.eulerAngles = new Vector3(0, targetRotation, 0);
            m_playerInteracting.ChangeState(Player.PLAYER_STATE.Repairing);
            isBeingRepaired = true;
        }
    }

    private void Update()
    {
        if (conveyerAssigned && conveyerAssigned.IsOnTutorial) return;

        if (isBroken) return;
        
        // While repairing, only the countdown runs; after REPAIR_TIME the counter drops by the fix
        // time. A repair can only start inside the window, and the counter does not grow during
        // it. So with a positive fix time one repair always lands below the window start, e.g. 17
        // - 6 = 11 < 14, which closes the window and draws a new lifespan.
        if (isBeingRepaired)
        {
            repairCooldown += Time.deltaTime;

            if (repairCooldown >= REPAIR_TIME && m_playerInteracting != null)
            {
                breakableDelta -= timeToFixConveyer;
                
                if (breakableDelta < lifespanBeforeBreak - timeToFixConveyer)
                {
                    m_actionIndicator.gameObject.SetActive(false);
                    m_actionIndicator.SetActive(false);
                    breakableDelta = 0;
                    SetNewLifespan();
                }

                // Hands control back to the player whether or not the window closed.
                m_playerInteracting.enablePlayerMovement = true;
                m_playerInteracting.ChangeState(Player.PLAYER_STATE.Running);
                isBeingRepaired = false;
            }
            
            return;
        }
        

        // Runs before the track check, so the window is still evaluated on frames where the track
        // is stopped; the branch below then zeroes the particles and break value for that frame.
        if (breakableDelta >= lifespanBeforeBreak - timeToFixConveyer)
        {
            if (!eventCalled)
            {
                EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.STARTED_BREAKING));
                eventCalled = true;
                ClearColliderParent(true);
            }
            TimeToFix();
        }

        // Neither the delay timer nor the counter advances while the track is stopped.
        if (!m_conveyorTrack.IsTrackStarted)
        {
            SetBreakingParticlesValues(false, 0);
            m_animator.SetFloat("BreakValue", 0);
            return;
        }

        // The delay counts only frames with a running track. When it elapses, the counter is set
        // to the window start, so the warning opens next frame with a fill of 0.
        if (isOnBreakingDelay)
        {            
            breakingDelayCurrent += Time.deltaTime;
            if (breakingDelayCurrent >= breakingDelayTarget)
            {
                breakableDelta = lifespanBeforeBreak - timeToFixConveyer;
                isOnBreakingDelay = false;
            }
            else
            {
                return;
            }
        }
        
        // isBeingRepaired is already false here, since that case returned above; an open dialog
        // pauses the countdown.
        if (!isBeingRepaired && !Dialog.isDialogEnabled)
        {
            breakableDelta += Time.deltaTime;
        }
    }
}
