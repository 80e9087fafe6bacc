/*
 * Runs one packaging box through its life with a per-frame state machine over BOX_STATE. Update
 * slides the box onto a conveyor placeholder, waits out the fold and foam-fill delays, lets a
 * nearby player grab it, slides it into a truck slot, or counts down to deletion after it breaks.
 * Trigger callbacks start these steps: an "Interacting" collider under a PushableObject queues the
 * box for folding or filling, and a "Truck" trigger ships it and updates the level counters.
 * Collisions break fast-moving finished boxes or damage the boss. Start registers pause handlers,
 * and both places that destroy the box or this component unregister them first.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class ManufacturingPart : MonoBehaviour
{
    /// <summary>
    /// Update's switch handles every state except GRABBED, so a grabbed box runs no per-frame logic
    /// here until a call such as ReturnToMoving or AddParachute sets another state.
    /// </summary>
    public enum BOX_STATE
    {
        TRANSIT_TO_CONVEYOR_TARGET,
        FOLDING,
        FILLING_FOAM,
        MOVING,
        ENTERING_TRUCK,
        DEAD,
        GRABBED
    }

    /// <summary>
    /// Checked against the truck through CheckIfBoxTypeIsCorrect in CheckIfCorrect.
    /// </summary>
    public enum BOX_TYPE
    {
        STANDARD,
        RED,
        BLUE,
        GREEN,
        MISC
    }
    /// <summary>
    /// Seconds the DEAD state waits before DeleteBox runs.
    /// </summary>
    private const float DEATH_DELAY=2;
    /// <summary>
    /// Grab threshold used while the box is airborne, set by SetInAir. It is compared with a
    /// squared distance, so 3 allows about 1.73 units.
    /// </summary>
    private const float CATCH_DISTANCE = 3;

    /// <summary>
    /// Speed threshold: a MainLevel collision faster than this breaks a breakable, folded, filled
    /// box that has no parachute.
    /// </summary>
    [SerializeField] private float boxStrength=0.3f;
    /// <summary>
    /// Gates both breaking on impact and the fragile-sticker mesh swap.
    /// </summary>
    [SerializeField] private bool isBreakable=true;

    /// <summary>
    /// Key passed to GameManager.GetManufBoxById when DeleteBox needs a replacement prefab.
    /// </summary>
    public int boxID;

    /// <summary>
    /// Swapped in once by AddFragileSticker, which then nulls both references so later calls return
    /// early.
    /// </summary>
    [SerializeField] private Mesh breakableMesh;
    [SerializeField] private Material breakableMaterial;
    [SerializeField] private SkinnedMeshRenderer m_mainBoxRenderer;
    [SerializeField] private Animator m_foldedBoxAnim;

    /// <summary>
    /// Detached and shown when the box breaks on impact.
    /// </summary>
    [SerializeField] private GameObject m_foamParticle;
    [SerializeField] private BOX_TYPE boxType;

    /// <summary>
    /// Starting flags for boxFolded and boxFilled. When both are true, Start adds the fragile
    /// sticker at once.
    /// </summary>
    [SerializeField] private bool isBoxFoldedAtStart;
    [SerializeField] private bool isBoxFilledAtStart;

    /// <summary>
    /// When true, deleting the box counts as a shipment and no replacement box is made.
    /// </summary>
    [SerializeField] private bool objectiveToBreak;

    /// <summary>
    /// Applied in Start only if a BoxParachute component is present.
    /// </summary>
    [SerializeField] private bool parachuteAddedAtStart;
    /// <summary>
    /// Copied to IsWithPenalty in Awake. It gates the progress refresh and respawn in DeleteBox and
    /// the destroyed count for a wrong truck.
    /// </summary>
    [SerializeField] private bool withPenalty=true;

    public bool boxFolded { get; protected set; }
    public bool boxFilled { get; protected set; }

    /// <summary>
    /// False while the box lerps onto a conveyor placeholder, and set true when that lerp reaches
    /// its end.
    /// </summary>
    public bool boxIsReadyForAction { get; protected set; }

    public bool IsWithPenalty { get; protected set; }

    /// <summary>
    /// Set by SetInAir and cleared by any collision.
    /// </summary>
    public bool isInAir;

    public bool isBoxParachuteAdded { get; protected set; }

    /// <summary>
    /// Set on entering a truck or flying away. It silences the break sound and skips the penalty
    /// and respawn in DeleteBox.
    /// </summary>
    public bool isCompleted { get; set; }

    private Animator m_animator;

    private BOX_STATE boxState;

    private Transform m_targetPlaceholder;

    private Collider m_collider;

    public Rigidbody m_rigidbody { get; set; }

    private float deathTimer;

    /// <summary>
    /// The single player currently shown this box's interact prompt, or null.
    /// </summary>
    private Player playerInDistance;

    /// <summary>
    /// Set on a boss hit so that later collisions are ignored.
    /// </summary>
    private bool isDestroyed;

    /// <summary>
    /// Endpoints of the conveyor-placeholder lerp. The two "Euler" fields hold forward vectors, not
    /// angles.
    /// </summary>
    Vector3 foldTarget;
    Vector3 foldEulerTarget;
    Vector3 startFoldTransitionPos;
    Vector3 startFoldEuler;

    PushableObject m_pushable;
    /// <summary>
    /// Seconds spent in FOLDING or FILLING_FOAM, reset by Fold and FillFoam.
    /// </summary>
    float actionDelayDeltaTime;

    /// <summary>
    /// Once true, OnTriggerStay ignores truck contact. RemoveFromTruck clears it.
    /// </summary>
    bool isShipped;

    /// <summary>
    /// Lerp start pose captured in EnterTruck.
    /// </summary>
    Vector3 startPos;
    Quaternion startRot;
    /// <summary>
    /// Progress from 0 to 1 shared by the conveyor and truck lerps, reset at the start of each.
    /// </summary>
    float enteringTransitionDeltaTime;
    Truck m_currentTruckEntered;

    Transform m_targetAproachCont;

    /// <summary>
    /// Velocity saved when the rigidbody is frozen and written back when it is released.
    /// </summary>
    Vector3 initialVelocity;

    /// <summary>
    /// Stop the box from queuing itself again for the same conveyor action. Both are cleared when
    /// the box touches a FoldExit collider.
    /// </summary>
    bool wasTryingToFold;
    bool wasTryingToFill;

    /// <summary>
    /// Last kinematic state requested, recorded even when no rigidbody exists.
    /// </summary>
    bool initialKinematicState = false;
    bool kinematicBeforePause;

    /// <summary>
    /// Grab threshold currently in use, either GRAB_DISTANCE or CATCH_DISTANCE.
    /// </summary>
    float currentGrabDistance;

    /// <summary>
    /// Reused by SetRigidbody so that a rebuilt body keeps the same collision mode.
    /// </summary>
    CollisionDetectionMode collDetection;
    const float GRAB_DISTANCE=1.5f;

    /// <summary>
    /// Runs before any Start, so other components can read IsWithPenalty during their own Start.
    /// </summary>
    private void Awake()
    {
        IsWithPenalty= withPenalty;
    }

    /// <summary>
    /// Requires a Rigidbody on this object or a child, because its mass is read without a null
    /// check.
    /// </summary>
    void Start()
    {
        boxFilled = isBoxFilledAtStart;
        boxFolded = isBoxFoldedAtStart;

        // Respawn pose used by DeleteBox when no conveyor spawned the box.
        spawnPos = transform.position;
        spawnRot = transform.eulerAngles;

        m_animator = GetComponentInChildren<Animator>();
        // Puts the folded-box animator straight into its folded pose, but only when that animator
        // is active.
        if(isBoxFoldedAtStart && m_animator!=null && m_foldedBoxAnim!=null && m_foldedBoxAnim.isActiveAndEnabled)
        {
            m_foldedBoxAnim.SetTrigger("FoldedAtStart");
        }
        m_rigidbody = GetComponentInChildren<Rigidbody>();
        boxParachute = GetComponent<BoxParachute>();

        if(boxParachute!=null)
        {
            isBoxParachuteAdded = parachuteAddedAtStart;
            boxParachute.SetMeshActive(parachuteAddedAtStart);
        }

        // Cached so that SetRigidbody can rebuild a removed body with the same mass.
        initialRBMass = m_rigidbody.mass;

        collDetection = CollisionDetectionMode.ContinuousSpeculative;
        m_rigidbody.collisionDetectionMode = collDetection;
        

        m_collider = GetComponentInChildren<Collider>();

        boxState = BOX_STATE.MOVING;
        currentGrabDistance = GRAB_DISTANCE;

        PauseScreen.OnGamePauseOn d = new PauseScreen.OnGamePauseOn(this.OnGamePauseOn);
        PauseScreen.OnGamePauseOff e = new PauseScreen.OnGamePauseOff(this.OnGamePauseOff);
        PauseScreen.AddEventToGamePause(d);
        PauseScreen.AddEventToGamePauseOff(e);

        // Boxes that start out finished get the sticker here, while the others get it in FillFoam.
        if (isBoxFilledAtStart && isBoxFoldedAtStart)
        {
            AddFragileSticker();
        }
    }

    /// <summary>
    /// Records whether the body was already kinematic, then freezes it. Freezing also stores the
    /// current velocity for the unpause.
    /// </summary>
    private void OnGamePauseOn()
    {
        kinematicBeforePause = m_rigidbody != null && m_rigidbody.isKinematic;
        SetInitialRigidbodyKinematic(true);
    }

    /// <summary>
    /// Passing false writes back the velocity saved at pause time.
    /// </summary>
    private void OnGamePauseOff()
    {
        // A box held or carried kinematic before the pause stays kinematic.
        SetInitialRigidbodyKinematic(kinematicBeforePause);
    }

    /// <summary>
    /// When set, DeleteBox queues the replacement on this conveyor instead of instantiating it at
    /// spawnPos.
    /// </summary>
    Conveyer conveyerSpawned;
    bool isSpawned;
    Vector3 spawnPos;
    Vector3 spawnRot;
    public void SetSpawnedByConveyer(Conveyer _conv)
    {
        isSpawned = true;
        conveyerSpawned = _conv;
    }

    /// <summary>
    /// Ignored during the conveyor lerp. Otherwise the box becomes MOVING and uses CATCH_DISTANCE
    /// until it next hits the MainLevel layer.
    /// </summary>
    public void SetInAir()
    {
        if(boxState==BOX_STATE.TRANSIT_TO_CONVEYOR_TARGET)
        {
            return;
        }

        isInAir = true;
        boxState = BOX_STATE.MOVING;
        currentGrabDistance = CATCH_DISTANCE;
    }

    /// <summary>
    /// Applied by the next SetInitialRigidbodyKinematic(false), unless a freeze overwrites it
    /// first.
    /// </summary>
    public void SetInitialVelocity(Vector3 _initialVelocity)
    {
        initialVelocity = _initialVelocity;
    }

    public LiftableBox GetLiftable()
    {
        return m_liftableBox;
    }

    float initialRBMass;

    /// <summary>
    /// Recreates the body after EnterTruck or FlyAway destroyed it, using the cached mass and
    /// collision mode, and hands it to the LiftableBox. Does nothing if a body already exists.
    /// </summary>
    public void SetRigidbody()
    {
        if (m_rigidbody == null)
        {
            m_rigidbody = gameObject.AddComponent<Rigidbody>();
            m_rigidbody.mass = initialRBMass;
            m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            m_rigidbody.collisionDetectionMode = collDetection;

            if(m_liftableBox!=null)
            {
                m_liftableBox.m_rigidbody = m_rigidbody;
            }
        }
    }

    /// <summary>
    /// Needs a BoxParachute component, since boxParachute is used without a null check. The box
    /// goes back to MOVING and is unfrozen.
    /// </summary>
    public void AddParachute()
    {
        ReturnToMoving();
        isBoxParachuteAdded = true;
        boxParachute.SetMeshActive(true);
        if (m_rigidbody != null)
        {
            m_rigidbody.isKinematic = initialKinematicState = false;
        }
    }

    public BoxParachute boxParachute { get; protected set; }

    /// <summary>
    /// Needs m_pushable with a packing conveyor, normally set by AproachConveyorPartPlaceholder.
    /// Update's FOLDING case finishes the step after 0.6 seconds.
    /// </summary>
    public void Fold()
    {
        if(boxFolded)
        {
            return;
        }
        transform.SetParent(null);
        boxFolded = true;
        boxState = BOX_STATE.FOLDING;
        m_pushable.ReturnPackingConveyor().StartFold();
        m_foldedBoxAnim.SetTrigger("Fold");
        actionDelayDeltaTime = 0;
    }

    /// <summary>
    /// Same flow as Fold, but with the filler conveyor and a 1-second delay, and it also adds the
    /// fragile sticker.
    /// </summary>
    public void FillFoam()
    {
        if (boxFilled)
        {
            return;
        }
        transform.SetParent(null);
        boxFilled = true;

        m_foldedBoxAnim.SetTrigger("Fill");
        boxState = BOX_STATE.FILLING_FOAM;
        m_pushable.ReturnFillerConveyor().StartFilling();
        actionDelayDeltaTime = 0;
        AddFragileSticker();
    }

    /// <summary>
    /// Concatenates four Resources folders in order. A prefab found in several folders is added
    /// once per folder.
    /// </summary>
    public static List<ManufacturingPart> LoadBoxes()
    {
        List<ManufacturingPart>box = new List<ManufacturingPart>();
        box.AddRange(Resources.LoadAll<ManufacturingPart>("Boxes/"));
        box.AddRange(Resources.LoadAll<ManufacturingPart>("BoxesVariants/"));
        box.AddRange(Resources.LoadAll<ManufacturingPart>("Boxes With Penalty/Breakable/"));
        box.AddRange(Resources.LoadAll<ManufacturingPart>("Boxes With Penalty/Unbreakable/"));
        return box;
    }

    public Collider GetCollider()
    {
        return m_collider;
    }

    public BOX_TYPE GetBoxType()
    {
        return boxType;
    }

    public BOX_STATE GetState()
    {
        return boxState;
    }

    public ManufacturingPart GetManufacturingPart()
    {
        return this;
    }

    /// <summary>
    /// Unfreezes the body but does not restore the saved velocity, unlike
    /// SetInitialRigidbodyKinematic(false).
    /// </summary>
    public void ReturnToMoving()
    {
        initialKinematicState = false;

        if (m_rigidbody != null)
        {
            m_rigidbody.isKinematic = initialKinematicState;
        }
        
        boxState = BOX_STATE.MOVING;
    }

    /// <summary>
    /// Appended to SoundSystem.SFX_PATH to form event paths.
    /// </summary>
    const string DIE_SOUND = "boxBreak";
    const string ENTER_VAN_SOUND = "boxInTheVan";
    /// <summary>
    /// Shared by all boxes. OnTriggerStay plays the van sound only while this is below 8. It is
    /// decremented when a truck lerp finishes or a parachute box flies away.
    /// </summary>
    static int VAN_SOUND_COUNT;
    /// <summary>
    /// Sets DEAD so that Update deletes the box after DEATH_DELAY, or deletes it at once when
    /// _isInstant is true.
    /// </summary>
    public void Die(bool _withBreakAnimation, bool _isInstant=false)
    {
        if(!isCompleted)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DIE_SOUND);
        }

        boxState = BOX_STATE.DEAD;

        if (_withBreakAnimation)
        {
            m_animator.SetTrigger("Damage");
            // Random.Range with int arguments excludes its maximum, so HitAnimation is 0, 1, 2 or
            // 3.
            m_animator.SetFloat("HitAnimation", Random.Range(0, 4));

            // Only breaks that play the animation count toward the achievement. The
            // null-conditional covers a missing manager.
            IAchievement achiev = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.BOX_BUSTER);
            if (achiev != null)
            {
                achiev.HandleStats(1);
            }
        }

        if (_isInstant)
        {
            DeleteBox();
        }
    }

    /// <summary>
    /// Freezing saves the current velocity and thawing restores it. For example, a box moving at
    /// (0,0,5) through a pause resumes at (0,0,5).
    /// </summary>
    public void SetInitialRigidbodyKinematic(bool _state)
    {
        if (m_rigidbody != null)
        {
            if(_state)
            {
                initialVelocity = m_rigidbody.velocity;
            }

            m_rigidbody.isKinematic = _state;

            if(!_state)
            {
                m_rigidbody.velocity = initialVelocity;
            }
        }
        initialKinematicState = _state;
    }
    /// <summary>
    /// Freezes the box and records both ends of the lerp. At a rate of 4 per second, Update
    /// finishes the move in about 0.25 seconds.
    /// </summary>
    public void AproachConveyorPartPlaceholder(Transform _partPlaceholder, PushableObject _pushableObject)
    {
        boxIsReadyForAction = false;
        m_pushable = _pushableObject;
        startFoldTransitionPos = transform.position;
        startFoldEuler = transform.forward;
        foldTarget = _partPlaceholder.position;
        foldEulerTarget = _partPlaceholder.forward;
        enteringTransitionDeltaTime = 0;
        boxState = BOX_STATE.TRANSIT_TO_CONVEYOR_TARGET;
   

        if (m_rigidbody != null)
        {
            SetInitialRigidbodyKinematic(true);
        }
    }

    /// <summary>
    /// Undoes the shipment only when the given truck is the one the box entered, and ignores any
    /// other truck.
    /// </summary>
    public void RemoveFromTruck(Truck _truck)
    {
        if(_truck==null)
        {
            return;
        }
        if (isShipped && _truck==m_currentTruckEntered)
        {
            isShipped = false;
            m_currentTruckEntered = null;
        }      
    }

    /// <summary>
    /// After filling, hides the animated folded model and shows the main box renderer.
    /// </summary>
    private void SwapBoxMesh()
    {
        m_foldedBoxAnim.gameObject.SetActive(false);
        m_mainBoxRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Compares the squared distance with the threshold. At GRAB_DISTANCE, a player 1.2 units away
    /// gives 1.44 and passes, while one 1.3 units away gives 1.69 and fails. Always false while the
    /// player's grab delay is active.
    /// </summary>
    private bool CheckDistanceBetweenPlayer(in Player _player)
    {
        if (Vector3.SqrMagnitude(_player.ReturnPosition() - transform.position) < currentGrabDistance && !_player.GetGrabBehaviour().isOnGrabDelay)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the first shared material and adds breakableMaterial as the second slot alongside the
    /// new mesh. The renderer must already have at least one material.
    /// </summary>
    private void AddFragileSticker()
    {
        if (!isBreakable || breakableMesh==null || breakableMaterial==null)
        {
            return;
        }

        m_mainBoxRenderer.sharedMaterials = new Material[]
        {
            m_mainBoxRenderer.sharedMaterials[0],
            breakableMaterial
        };

        m_mainBoxRenderer.sharedMesh = breakableMesh;

        breakableMesh = null;
        breakableMaterial = null;
    }

    [SerializeField] private LiftableBox m_liftableBox;

    /// <summary>
    /// First drops the current player if they left range, are on grab delay or died, and hides
    /// their prompt. Then it picks the first eligible player in array order who has no other box or
    /// interaction in range.
    /// </summary>
    private void GrabBehaviour()
    {
        if(playerInDistance!=null)
        {
            if(!CheckDistanceBetweenPlayer(playerInDistance) || playerInDistance.GetGrabBehaviour().isOnGrabDelay
                || playerInDistance.GetPlayerState()== Player.PLAYER_STATE.Dead)
            {
                playerInDistance.GetGrabBehaviour().currentBoxInRange = null;
                playerInDistance.m_keybindPopUp.SetActiveAndUpdate(false,null);
                if(m_liftableBox!=null)
                {
                    m_liftableBox.SetRendererEnabled(false);        
                }
                
                playerInDistance = null;
            }
        }    

        Player[] players = PlayerManager.ReturnPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            // A player already offered another box or interaction is skipped, so each player sees
            // at most one box prompt.
            if(playerInDistance==null && players[i].GetPlayerState() != Player.PLAYER_STATE.Dead && players[i].canPlayerInteract && 
                players[i].playerInRangeOfInteraction==null && players[i].GetGrabBehaviour().currentBoxInRange==null)
            {
                if (CheckDistanceBetweenPlayer(players[i]))
                {
                    playerInDistance = players[i];
                    break;
                }
            }
        }

        if(playerInDistance==null || !playerInDistance.canPlayerInteract)
        {
            return;
        }

        // An interactable with priority takes precedence over this box for the player.
        if(playerInDistance.m_interactable!=null && playerInDistance.m_interactable.IsWithPriority())
        {
            playerInDistance.GetGrabBehaviour().currentBoxInRange = null;
            return;
        }

        playerInDistance.GetGrabBehaviour().currentBoxInRange = this;
        playerInDistance.m_keybindPopUp.SetPopUpFlipped(false);
        playerInDistance.m_keybindPopUp.SetActiveAndUpdate(true, transform);
        playerInDistance.m_keybindPopUp.ChangeTargetAndIcon(transform,KeyBindPopup.ACTION.INTERACT, 0.0f);
        playerInDistance.m_keybindPopUp.ChangeButton(playerInDistance.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), playerInDistance.inputManager.controllerType);

        // The liftable outline is shown only for filled boxes.
        if (m_liftableBox != null)
        {
            if (boxFilled)
            {
                m_liftableBox.SetRendererEnabled(true);
            }
        }

        // A click grabs the box. It leaves any rotator and its truck, and the prompt owner is
        // cleared so the next MOVING frame starts fresh.
        if(playerInDistance.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            boxState = BOX_STATE.GRABBED;
            if (m_liftableBox != null)
            {
                m_liftableBox.SetRendererEnabled(false);
                if (m_liftableBox.currentRotator != null)
                {
                    m_liftableBox.currentRotator.ClearBox(gameObject);
                    m_liftableBox.currentRotator = null;
                }
            }

            playerInDistance.GetGrabBehaviour().GrabBox(this);

            if(m_currentTruckEntered!=null)
            {
                m_currentTruckEntered.RemoveBoxFromTruck(this);
            }
            playerInDistance = null;
            return;
        }
    }

    /// <summary>
    /// Under penalty, an unshipped and incomplete box refreshes progress. A box that is neither
    /// complete nor meant to be broken is then replaced, either queued on its conveyor or
    /// instantiated half a unit above its spawn pose.
    /// </summary>
    private void DeleteBox()
    {
        if (withPenalty)
        {
            if (!isShipped && !isCompleted)
            {

                if(LevelProgressBar.instance!=null)
                {
                    LevelProgressBar.instance.Refresh(null);
                }
            }

            if (!objectiveToBreak && !isCompleted)
            {
                if (isSpawned)
                {
                    conveyerSpawned.AddBoxesToSpawn(GameManager.GetManufBoxById(boxID));
                }
                else
                {
                    ManufacturingPart newBox = GameManager.GetManufBoxById(boxID);

                    if (newBox != null)
                    {
                        GameManager.CreateFX("DieParticle", spawnPos, null);
                        newBox = Instantiate(newBox);
                        newBox.transform.position = spawnPos + Vector3.up * 0.5f;
                        newBox.transform.eulerAngles = spawnRot;
                    }
                }
            }
        }
        // Counts as shipped whether or not withPenalty is set.
        if(objectiveToBreak)
        {
            GameManager.ReturnCurrentLevelStage().boxesShipped++;
            LevelProgressBar.instance.Refresh(transform);
        }

        // Removing a new delegate matches on target and method, so this drops the handlers Start
        // added before the object goes.
        PauseScreen.RemoveEventToGamePauseOff(new PauseScreen.OnGamePauseOff(this.OnGamePauseOff));
        PauseScreen.RemoveEventToGamePause(new PauseScreen.OnGamePauseOn(this.OnGamePauseOn));

        Destroy(gameObject);
    }

    /// <summary>
    /// Removes the animator, collider and rigidbody so that a lerp can move the box. If the truck
    /// has no free placeholder, the flags are set but the state stays unchanged.
    /// </summary>
    private void EnterTruck()
    {
        Destroy(m_animator);
        Destroy(m_collider);
        Destroy(m_rigidbody);

        if (m_liftableBox != null)
        {
            m_liftableBox.ReturnOutlineMgr().RemoveOutline();
        }
      
        // Called after OnTriggerStay sets m_currentTruckEntered, which must be non-null here.
        m_targetPlaceholder = m_currentTruckEntered.ReturnCurrentPlaceholderPoint();

        isCompleted = true;
        isShipped = true;

        if (m_targetPlaceholder != null)
        {
            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.BOX_ENTERED_TRUCK));
            enteringTransitionDeltaTime = 0;
            boxState = BOX_STATE.ENTERING_TRUCK;

            startPos = transform.position;
            startRot = transform.rotation;
        }     
    }

    /// <summary>
    /// Marks the box complete. Only a box with an added parachute opens it and drops its physics.
    /// </summary>
    private void FlyAway()
    {
        bool boxHasParachute = boxParachute != null && isBoxParachuteAdded;
        isCompleted = true;
        isShipped = true;

        if (boxHasParachute)
        {
            VAN_SOUND_COUNT--;
            boxParachute.OpenParachute();
            Destroy(m_rigidbody);
            Destroy(m_collider);
        }     
    }

    /// <summary>
    /// Only a correct box is accepted. An incorrect box stays unshipped and is checked again on
    /// every stay callback.
    /// </summary>
    private void EnterField()
    {
        if(CheckIfCorrect())
        {
            isShipped = true;
            m_currentTruckEntered.AddBox(this);
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + ENTER_VAN_SOUND);
        }       
    }

    /// <summary>
    /// Fly-away trucks also require an added parachute. Every truck type requires a matching type
    /// and a folded, filled box.
    /// </summary>
    private bool CheckIfCorrect()
    {
        if(m_currentTruckEntered==null)
        {
            return false;
        }

        if(m_currentTruckEntered.TruckType==Truck.TRUCK_TYPE.FLY_AWAY)
        {
            return m_currentTruckEntered.CheckIfBoxTypeIsCorrect(boxType) && boxFolded && boxFilled && boxParachute!=null && isBoxParachuteAdded;
        }

        return m_currentTruckEntered.CheckIfBoxTypeIsCorrect(boxType) && boxFolded && boxFilled;
    }

    /// <summary>
    /// Box logic runs only while the level state is IDLE.
    /// </summary>
    void Update()
    {
        if(GameManager.m_instance.levelState!=GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        switch (boxState)
        {
            case BOX_STATE.TRANSIT_TO_CONVEYOR_TARGET:
                if (!boxIsReadyForAction)
                {
                    // Clamp01 makes the value reach exactly 1, which the equality test below
                    // relies on.
                    enteringTransitionDeltaTime = Mathf.Clamp01(enteringTransitionDeltaTime + Time.deltaTime * 4);
                    transform.position = Vector3.Lerp(startFoldTransitionPos, foldTarget, enteringTransitionDeltaTime);
                    transform.forward = Vector3.Lerp(startFoldEuler, foldEulerTarget, enteringTransitionDeltaTime);
                }            
                if(!boxIsReadyForAction && enteringTransitionDeltaTime==1)
                {
                    boxIsReadyForAction = true;
                }
                break;
            case BOX_STATE.FOLDING:
                actionDelayDeltaTime += Time.deltaTime;
                // After 0.6 seconds the box is released and the conveyor's exit barrier opens.
                // ReturnToMoving leaves FOLDING, so this runs once.
                if (actionDelayDeltaTime >= 0.6f)
                {
                    ReturnToMoving();
                    if (m_rigidbody != null)
                    {
                        m_rigidbody.isKinematic=initialKinematicState = false;
                    }
                    m_pushable.ReturnDriveableConveyor().OpenExitBarrier(true);    
                }
                break;
            case BOX_STATE.FILLING_FOAM:
                actionDelayDeltaTime += Time.deltaTime;
                if (actionDelayDeltaTime >= 1)
                {
                    ReturnToMoving();
                    SwapBoxMesh();
                    m_pushable.ReturnDriveableConveyor().OpenExitBarrier(true);
                    if (m_rigidbody != null)
                    {
                        m_rigidbody.isKinematic = initialKinematicState = false;
                    }
                }
                break;

            case BOX_STATE.MOVING:
                if(m_rigidbody != null && m_animator != null)
                {
                    // A normalized velocity has magnitude 1 while moving and 0 at rest, so Speed
                    // acts as an on/off value.
                    m_animator.SetFloat("Speed", m_rigidbody.velocity.normalized.magnitude);
                }
                GrabBehaviour();
                break;
            case BOX_STATE.ENTERING_TRUCK:
                if(m_targetPlaceholder==null)
                {
                    break;
                }
                // At 2 per second, the slide into the truck takes about 0.5 seconds.
                enteringTransitionDeltaTime = Mathf.Clamp01(enteringTransitionDeltaTime + Time.deltaTime * 2);

                transform.position = Vector3.Lerp(startPos, m_targetPlaceholder.position,enteringTransitionDeltaTime);
                transform.rotation  = Quaternion.Lerp(startRot, m_targetPlaceholder.rotation,enteringTransitionDeltaTime);

                // On arrival the box is parented to the slot and only this component is destroyed,
                // so the box object stays in the truck.
                if(enteringTransitionDeltaTime==1)
                {
                    VAN_SOUND_COUNT--;
                    transform.SetParent(m_targetPlaceholder);
                    PauseScreen.RemoveEventToGamePauseOff(new PauseScreen.OnGamePauseOff(this.OnGamePauseOff));
                    PauseScreen.RemoveEventToGamePause(new PauseScreen.OnGamePauseOn(this.OnGamePauseOn));
                    Destroy(this);
                }
                break;
            case BOX_STATE.DEAD:
                // Runs each frame until DeleteBox destroys the object.
                deathTimer += Time.deltaTime;
                if(deathTimer >=DEATH_DELAY)
                {
                    DeleteBox();
                }
                break;
        }
    }

    /// <summary>
    /// Fires every physics step while the box is inside the trigger. EnterTruck and FlyAway set
    /// isShipped, so the scoring below runs once per box.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Truck")
        {
            if(isShipped)
            {
                return;
            }

            if (playerInDistance != null)
            {
                playerInDistance.m_keybindPopUp.SetActiveAndUpdate(false,null);
                m_liftableBox.SetRendererEnabled(false);
            }

            m_currentTruckEntered = other.GetComponent<Truck>();

            // Field trucks return early and skip the shared sound and counters, because EnterField
            // handles acceptance itself.
            switch (m_currentTruckEntered.TruckType)
            {
                case Truck.TRUCK_TYPE.ENTER_NORMALLY:
                    EnterTruck();
                    break;
                case Truck.TRUCK_TYPE.FLY_AWAY:
                    FlyAway();
                    break;
                case Truck.TRUCK_TYPE.FIELD_ENTER:
                    EnterField();
                    return;
            }

            // Caps the van sound while the shared count is at 8 or more.
            if(VAN_SOUND_COUNT<8)
            {
                VAN_SOUND_COUNT++;
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + ENTER_VAN_SOUND);
            }         
            
            // A correct box raises boxesShipped. A wrong one raises boxesDestroyed only under
            // penalty.
            if (CheckIfCorrect())
            {
                isShipped = true;
                GameManager.ReturnCurrentLevelStage().boxesShipped++;
                LevelProgressBar.instance.Refresh(transform);
                
                m_currentTruckEntered.AddBox(null);
            }
            else if(withPenalty) 
            {
                GameManager.ReturnCurrentLevelStage().boxesDestroyed++;
                LevelProgressBar.instance.Refresh(null);
            }          
        }
    }

    /// <summary>
    /// Handles boss-miss zones, and conveyor colliders on the "Interacting" layer whose parent
    /// holds a PushableObject.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("BossMiss"))
        {
            BossMissZone bossMiss = other.GetComponent<BossMissZone>();
            if(bossMiss!=null)
            {
                bossMiss.Miss();
            }
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Interacting"))
        {
            if(other.transform.parent==null)
            {
                return;
            }
            PushableObject push = other.transform.parent.GetComponent<PushableObject>();
            if(push==null)
            {
                return;
            }

            // Reaching the fold exit releases the conveyor's target, resets the try flags and
            // reopens the entry barrier if a player is driving the conveyor.
            if(other.gameObject.tag=="FoldExit")
            {
                if (m_pushable == null)
                {
                    m_pushable = push;
                }

                if (m_pushable.ReturnDriveableConveyor() != null)
                {
                    if (m_pushable.ReturnDriveableConveyor().m_playerInteracting != null)
                    {
                        m_pushable.ReturnDriveableConveyor().OpenEntryBarrier(true);
                    }

                    wasTryingToFold = false;
                    wasTryingToFill = false;

                    if (m_pushable.ReturnDriveableConveyor().m_boxTarget == this)
                    {
                        m_pushable.ReturnDriveableConveyor().m_boxTarget = null;
                    }

                    m_pushable = null;
                    return;
                }          
            }

            ManufacturingPart targBox = push.ReturnDriveableConveyor().m_boxTarget;

            // Continues only when the conveyor has no target box at all.
            if (targBox == this || (targBox != null && targBox != this))
            {
                return;
            }

            // An unfolded box needs a packing conveyor and a folded, unfilled box needs a filler
            // conveyor. Finished boxes are left alone.
            if (!boxFolded)
            {
                if(push.ReturnPackingConveyor()==null)
                {
                    return;
                }

                if (!wasTryingToFold && push.ReturnDriveableConveyor().m_boxTarget==null)
                {
                    wasTryingToFold = true;

                    push.ReturnDriveableConveyor().m_indication.SetActive(true);

                    push.ReturnDriveableConveyor().SetCurrentTargetBox(this);
                    m_pushable = push;
                    m_targetAproachCont = other.transform;
                    AproachConveyorPartPlaceholder(m_targetAproachCont, push);
                }
            }
            else if (boxFolded && !boxFilled)
            {
                if (!wasTryingToFill && push.ReturnFillerConveyor() != null && push.ReturnDriveableConveyor().m_boxTarget==null)
                {
                    m_pushable = push;

                    wasTryingToFill = true;
                    m_targetAproachCont = other.transform;
                    push.ReturnDriveableConveyor().m_indication.SetActive(true);

                    push.ReturnDriveableConveyor().SetCurrentTargetBox(this);
                    AproachConveyorPartPlaceholder(m_targetAproachCont, push);
                }
            }
        }
    }


    /// <summary>
    /// Any collision counts as landing. A finished box hitting the boss is deleted and damages the
    /// boss at the first contact point. Unfinished boxes bounce off.
    /// </summary>
    private void OnCollisionEnter( Collision collision)
    {
        isInAir = false;

        if (isDestroyed)
        {
            return;
        }

        if (collision.gameObject.CompareTag("Boss"))
        {
            if (!boxFolded || !boxFilled)
            {
                return;
            }
            isDestroyed = true;
            DeleteBox();

            Boss boss = collision.gameObject.GetComponent<Boss>();
            if (boss != null)
            {
                boss.GetDamage(collision.contacts[0].point);
                return;
            }
        }

        // Level hits matter only in MOVING. They hide the prompt and restore GRAB_DISTANCE after a
        // catchable flight.
        if (collision.gameObject.layer == LayerMask.NameToLayer("MainLevel"))
        {
            if (boxState != BOX_STATE.MOVING)
            {
                return;
            }

            if (playerInDistance != null)
            {
                playerInDistance.m_keybindPopUp.SetActiveAndUpdate(false, null);

                if (m_liftableBox != null)
                {
                    m_liftableBox.SetRendererEnabled(false);
                }
            }

            currentGrabDistance = GRAB_DISTANCE;
            
            if (m_rigidbody == null)
            {
                return;
            }

            // With boxStrength 0.3, a finished box without a parachute landing at 2 units per
            // second breaks. Slower boxes, unfinished boxes and parachute boxes survive.
            if (m_rigidbody.velocity.magnitude > boxStrength && isBreakable ) 
            {
                if (!isBoxParachuteAdded && boxFolded && boxFilled)
                { 
                    m_foamParticle.SetActive(true);
                    m_foamParticle.transform.SetParent(null);
                    Die(true, false);
                    // Random spin on each axis gives the broken box a tumble while the death delay
                    // runs.
                    m_rigidbody.angularVelocity = new Vector3(Random.Range(-65f, 65f), Random.Range(-65f, 65f), Random.Range(-65f, 65f));
                }
            }
        }
    }
}
