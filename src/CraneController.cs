/*
 * Runs a player-operated crane that one player can sit in to turn the body and raise or lower its
 * forks, and that, when it is on rails, a second player can push along the rails. Update runs Idle
 * every frame the level is in the IDLE state: Idle scans nearby players, shows prompts, hands a
 * player the seat or the push role, and applies turning torque. FixedUpdate keeps the body
 * upright, moves a pushed crane and drives the fork joints. Seating is two-step: m_playerDriving
 * is claimed first, and driving input is read only after the sit-down trigger's callback sets
 * isOcuppied.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class CraneController : MonoBehaviour
{
    private const string FORK_UP = "event:/Sound Effects/Forklift/forkliftDown";
    private const string FORK_DOWN = "event:/Sound Effects/Forklift/forkliftUp";
    private const string DRAG_SOUND = "draggingPiece";
    private const float INTERACTION_DISTANCE = 2f;
    /// <summary>
    /// Scale of the steering target: full stick times this times the ramp factor, before the clamp
    /// to Y_ROTATION_MAX_SPEED.
    /// </summary>
    private const float Y_ROTATION_SAMPLE = 6f;
    private const float Y_ROTATION_MAX_SPEED = 2f;

    [SerializeField]
    private Transform m_sitPlaceholder;
    [SerializeField]
    private Transform m_keybindPlaceholder;
    [SerializeField]
    private Transform m_keybindPlaceholderExtra;
    [SerializeField]
    private Rigidbody m_craneBody;
    [SerializeField]
    private Transform[] m_placeholderPush;
    [SerializeField]
    private Transform m_hydraulicFirst;
    [SerializeField]
    private Transform m_hydraulicSecond;
    [SerializeField]
    private LayerMask shadowLayerMask;
    [SerializeField]
    private CranePlierCollider m_cranePlierBehaviour;
    [SerializeField]
    private CraneRopeController craneRopeController;
    [SerializeField]
    private ConfigurableJoint[] m_forkBones;
    [SerializeField]
    private CraneType craneType;
    [SerializeField]
    private CraneRaillingBounds m_railsBinded;
    [SerializeField]
    private bool isWithWire;
    [SerializeField]
    private Transform m_arrowPlacholderCont;
    [SerializeField]
    private bool railsHorizontal;
    [SerializeField]
    private bool isFastRotation;

    /// <summary>
    /// Filled only for ON_RAILS cranes in Start; left null on STATIC ones.
    /// </summary>
    private ParticleSystem[] m_arrows;
    private Animator m_animator;

    /// <summary>
    /// Crane position minus the pusher's position when pushing starts, so the player can be kept at
    /// the same spot relative to the crane while it slides.
    /// </summary>
    private Vector3 movingPlayerOffset;

    /// <summary>
    /// Set only by the sit-down trigger's callback, so a player who has claimed the seat but is
    /// still walking or sitting cannot steer yet.
    /// </summary>
    private bool isOcuppied;
    private bool isMovingCrane;
    private bool arrowState;

    private bool forkChangeClick;

    /// <summary>
    /// Normalised fork height from 0 to 1, mapped to each fork joint between its high limit (0) and
    /// its low limit (1); starts at 1.
    /// </summary>
    private float forkTargetY;

    /// <summary>
    /// Refreshed by Idle each frame with the players inside INTERACTION_DISTANCE.
    /// </summary>
    private Player[] m_playersWithinDistance;
    /// <summary>
    /// Claimed as soon as a player presses interact, before DrivingPlayer is set in StartDrive; a
    /// non-null value blocks other players from taking the seat.
    /// </summary>
    private Player m_playerDriving;
    private Player m_playerMovingCrane;

    private Transform m_pushingPlaceholder;

    /// <summary>
    /// Ramp factor from 0 to 1 that grows while steering and decays toward 0 when the stick is
    /// centred, so turns build up gradually.
    /// </summary>
    private float yRotationAcceleration;
    private float deltaYRotation;

    /// <summary>
    /// pushDelta and rotateDelta are input magnitudes that RotateSoundControl sums to set the drag
    /// sound's volume.
    /// </summary>
    private float pushDelta;
    private float rotateDelta;

    private enum CraneType
    {
        STATIC,
        ON_RAILS
    }

    /// <summary>
    /// Guards SetForkUpInstance so the three sound instances are created once, on the first drive,
    /// and reused afterwards.
    /// </summary>
    private bool isFMODinstanceSet;

    private EventInstance upInstance;
    private EventInstance downInstance;
    private EventInstance rotateInstance;

    public delegate void OnCraneExit();
    /// <summary>
    /// Invoked by JumpOff after the driver has been released.
    /// </summary>
    public OnCraneExit OnExit;

    private Vector3 initialVelocity;

    public Player DrivingPlayer { get; protected set; }
    public CranePlierCollider CraneHookBehavior { get; protected set; }

    private void Awake()
    {
        // Exposes the plier component in Awake so that other components can read it before Start
        // runs.
        CraneHookBehavior = m_cranePlierBehaviour;
    }

    void Start()
    {
        // Start runs ForkControl with nobody driving, so the forks are set once to their low-limit
        // pose (forkTargetY 1) and are left there until someone drives.
        forkTargetY = 1f;

        if (craneType == CraneType.ON_RAILS)
        {
            m_animator = GetComponent<Animator>();
            m_arrows = m_arrowPlacholderCont.GetComponentsInChildren<ParticleSystem>();
        }

        // While the game is paused, the body is made kinematic and its angular velocity is saved;
        // on unpause, both are restored.
        PauseScreen.AddEventToGamePause(SetInitialKinematic);
        PauseScreen.AddEventToGamePauseOff(ResetKinematic);

        ForkControl();
    }

    private void SetInitialKinematic()
    {
        initialVelocity = m_craneBody.angularVelocity;

        m_craneBody.isKinematic = true;

        upInstance.setPaused(true);
        downInstance.setPaused(true);
        rotateInstance.setPaused(true);
    }

    private void ResetKinematic()
    {
        m_craneBody.isKinematic = false;
        m_craneBody.angularVelocity = initialVelocity;
        // The fork loops are unpaused by ForkSoundHandle; the drag loop only here.
        rotateInstance.setPaused(false);
    }

    public LayerMask ReturnCollisionMask()
    {
        return shadowLayerMask;
    }

    public bool ReturnIsOcuppied()
    {
        return isOcuppied;
    }

    public CraneRopeController GetRopeController()
    {
        return craneRopeController;
    }

    private void SetForkUpInstance()
    {
        if (isFMODinstanceSet)
        {
            return;
        }

        // Both fork loops start playing at once; ForkSoundHandle pauses them on the next fixed
        // step whose input is inside the dead zone.
        isFMODinstanceSet = true;

        upInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(FORK_UP));
        downInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(FORK_DOWN));
        rotateInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + DRAG_SOUND));

        RuntimeManager.AttachInstanceToGameObject(upInstance, transform);
        RuntimeManager.AttachInstanceToGameObject(downInstance, transform);
        RuntimeManager.AttachInstanceToGameObject(rotateInstance, transform);

        upInstance.start();
        downInstance.start();

        // Registers the instances with GameManager's shared list of sound event instances.
        GameManager.soundEventInstances.Add(upInstance);
        GameManager.soundEventInstances.Add(downInstance);
        GameManager.soundEventInstances.Add(rotateInstance);
    }

    private void SetOcuppied()
    {
        isOcuppied = true;
        m_cranePlierBehaviour.ReturnTrajectoryObject().SetActive(true);
        // The drag loop starts when the driver is seated; RotateSoundControl then sets its volume
        // from the input.
        rotateInstance.start();
    }

    private void StartDrive(Player _player)
    {
        if(_player == null)
        {
            return;
        }

        SetForkUpInstance();

        m_playerDriving = DrivingPlayer = _player;

        // Places the player over the seat on x and z only, keeps their own height, then parents
        // them to the seat so they turn with the crane.
        m_playerDriving.transform.position = new Vector3(m_sitPlaceholder.position.x, m_playerDriving.transform.position.y, m_sitPlaceholder.position.z);
        m_playerDriving.transform.forward = -m_sitPlaceholder.right;
        m_playerDriving.transform.SetParent(m_sitPlaceholder);

        m_playerDriving.enablePlayerMovement = true;

        m_playerDriving.ChangeState(Player.PLAYER_STATE.Driving);
        // SetOcuppied is passed as the trigger's callback; Idle ignores driving input until it has
        // run.
        m_playerDriving.SetTrigger("SitDownCrane", SetOcuppied);

        AchievementConveyorsDayOff.wasAnyEquipmentUsed = true;
    }

    private void SetKeyBindsInDistance(Player _player)
    {
        // The prompt threshold is 1.75, smaller than the 2 used for the Idle scan, so players
        // between 1.75 and 2 away are scanned but see no prompt.
        bool isInDistance = Vector3.Distance(transform.position, _player.ReturnPosition()) < INTERACTION_DISTANCE - 0.25f;
        if(craneType == CraneType.ON_RAILS)
        {
            // The extra push prompt exists only on rails and is hidden while someone is already
            // pushing.
            _player.m_keybindPopUpExtra.SetActiveAndUpdate(isInDistance && m_playerMovingCrane == null);
            _player.m_keybindPopUpExtra.SetPopUpFlipped(true);
            _player.m_keybindPopUpExtra.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.EDIT), _player.inputManager.controllerType);
            _player.m_keybindPopUpExtra.ChangeTargetAndIcon(m_keybindPlaceholderExtra, KeyBindPopup.ACTION.EDIT);

            SetArrowsActive(isInDistance);
        }

        _player.m_keybindPopUp.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), _player.inputManager.controllerType);
        _player.m_keybindPopUp.ChangeTargetAndIcon(m_keybindPlaceholder, KeyBindPopup.ACTION.INTERACT);
        _player.m_keybindPopUp.SetActiveAndUpdate(isInDistance && m_playerDriving == null);
    }

    private void StartMovingCrane(Player _player)
    {
        _player.ChangeState(Player.PLAYER_STATE.Pushing);
        // The pusher is made kinematic and parented to the crane; SetPlayerPushingPos then sets
        // their position directly each fixed step.
        _player.m_rigidBody.isKinematic = true;
        _player.transform.SetParent(transform, true);
        rotateInstance.start();

        _player.pushingVector = -m_pushingPlaceholder.forward;

        isMovingCrane = true;

        // Captured after the player has walked to the push spot, so the later offset places them
        // back at that spot.
        movingPlayerOffset = transform.position - _player.ReturnPosition();
    }

    private void Idle()
    {
        m_playersWithinDistance = PlayerManager.PlayersWithinRange(transform.position, INTERACTION_DISTANCE);

        for(int i = 0; i < m_playersWithinDistance.Length; i++)
        {
            // A player with a box in grab range is left to the grab prompt; the scan goes on with
            // later players and the pushing and driving logic below.
            if(m_playersWithinDistance[i].GetGrabBehaviour().currentBoxInRange)
            {
                continue;
            }

            SetKeyBindsInDistance(m_playersWithinDistance[i]);

            // On an interact press with the seat free, all interact prompts are hidden and the
            // seat is claimed at once; the player then walks to the seat and StartDrive runs when
            // they arrive.
            if(m_playersWithinDistance[i].inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION) && m_playerDriving == null)
            {
                for (int j = 0; j < m_playersWithinDistance.Length; j++)
                {
                    m_playersWithinDistance[j].m_keybindPopUp.SetActiveAndUpdate(false);
                }

                SetArrowsActive(false);

                m_playerDriving = m_playersWithinDistance[i];
                m_playerDriving.m_keybindPopUpExtra.SetActiveAndUpdate(false);
                m_playerDriving.SetMovingItself(new Vector3(m_sitPlaceholder.position.x, m_playerDriving.ReturnPosition().y, m_sitPlaceholder.position.z), m_sitPlaceholder.forward, () =>
                {
                    StartDrive(m_playerDriving);
                });
                
                // Returning here stops later players in the same scan from claiming a role in this
                // frame.
                return;
            }


            // Pushing works the same way on rails: the nearest push spot is chosen, the player
            // walks there facing the body, and StartMovingCrane runs on arrival.
            if (craneType == CraneType.ON_RAILS && m_playerMovingCrane == null && m_playersWithinDistance[i].inputManager.ListenForClick(InputManager.PLAYER_ACTION.EDIT))
            {
                SetArrowsActive(false);

                for (int j = 0; j < m_playersWithinDistance.Length; j++)
                {
                    m_playersWithinDistance[j].m_keybindPopUpExtra.SetActiveAndUpdate(false);
                }

                m_playerMovingCrane = m_playersWithinDistance[i];
                m_playerMovingCrane.m_keybindPopUp.SetActiveAndUpdate(false);

                m_playerMovingCrane.SetMovingItself(ReturnNearPushPosition(), m_craneBody.position, () =>
                {
                    StartMovingCrane(m_playerMovingCrane);
                });

                return;
            }
        }

        if(m_playerMovingCrane != null && isMovingCrane)
        {
            // Only the forward axis counts; its absolute value drives both the walk animation
            // speed and the drag sound.
            m_animator.SetFloat("Speed", Mathf.Abs(m_playerMovingCrane.m_movementInputSystem.moveAxis.y));
            pushDelta =  Mathf.Abs(m_playerMovingCrane.m_movementInputSystem.moveAxis.y);

            // A press that also counts as pause is ignored, so pausing does not release the crane.
            if(!m_playerMovingCrane.inputManager.ListenForClick(InputManager.PLAYER_ACTION.PAUSE) && m_playerMovingCrane.inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
            {
                pushDelta = 0f;
                // With nobody driving, RotateSoundControl no longer runs, so the drag loop is
                // stopped here.
                if (m_playerDriving == null)
                {
                    rotateInstance.stop(STOP_MODE.ALLOWFADEOUT);
                }
                m_playerMovingCrane.ChangeState(Player.PLAYER_STATE.Running);
                transform.SetParent(null, true);
                m_playerMovingCrane.m_playerTransform.SetParent(null);
                m_playerMovingCrane = null;
                m_pushingPlaceholder = null;
                isMovingCrane = false;
            }
        }

        if (!isOcuppied)
        {
            return;
        }

        if (m_playerDriving == null)
        {
            return;
        }

        if (m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) && !m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            JumpOff();
            return;
        }

        // Grows by Time.deltaTime / 4, so with a stick held steady the ramp goes from 0 to 1 in
        // about four seconds.
        yRotationAcceleration = Mathf.Abs(Mathf.Clamp01(yRotationAcceleration + Time.deltaTime / 4f));

        if (SwitchInputManager.instance == null)
        {
            if (m_playerDriving.m_movementInputSystem.moveAxis.x == 0)
            {
                // With the stick centred the ramp decays toward 0 at rate 3 per second, so the
                // next turn starts slowly again.
                yRotationAcceleration = Mathf.Lerp(yRotationAcceleration, 0, Time.deltaTime * 3);
            }

            rotateDelta = Mathf.Abs(m_playerDriving.m_movementInputSystem.moveAxis.x);
            // Eases the turn rate toward stick × 6 × ramp; for example, full stick with the ramp
            // at 0.5 aims at 3, which the clamp below caps at 2.
            deltaYRotation = Mathf.Lerp(deltaYRotation, m_playerDriving.m_movementInputSystem.moveAxis.x * Y_ROTATION_SAMPLE * yRotationAcceleration, Time.deltaTime * 3f);
        }
        else
        {
            // When a SwitchInputManager instance exists, the left stick is read from it by player
            // index instead of from the movement input system.
            float leftStickX = SwitchInputManager.instance.GetStickAxis(m_playerDriving.playerIndex, SwitchInput.ANALOG_STICK.LEFT).x;
            if (leftStickX == 0)
            {
                yRotationAcceleration = Mathf.Lerp(yRotationAcceleration, 0, Time.deltaTime * 3);
            }

            deltaYRotation = Mathf.Lerp(deltaYRotation, leftStickX * Y_ROTATION_SAMPLE * yRotationAcceleration, Time.deltaTime * 3f);

            rotateDelta = Mathf.Abs(leftStickX);
        }

        // Limits the turn rate to ±2 whatever the stick and ramp give.
        deltaYRotation = Mathf.Clamp(deltaYRotation, -Y_ROTATION_MAX_SPEED, Y_ROTATION_MAX_SPEED);

        if (isFastRotation)
        {
            // The impulse scales with frame time; at full rate and a 0.016 s frame it is 320 here
            // and 192 in the slower branch.
            m_craneBody.AddTorque(new Vector3(0f, deltaYRotation * 10 * 1000 * Time.deltaTime, 0f), ForceMode.Impulse);
        }
        else
        {
            m_craneBody.AddTorque(new Vector3(0f, deltaYRotation * 6 * 1000 * Time.deltaTime, 0f), ForceMode.Impulse);
        }

        // The plier is handled every frame once the driver is seated.
        m_cranePlierBehaviour.PlierControl(m_playerDriving);
    }

    private void JumpOff()
    {
        // The drag loop stops and the fork loops are paused rather than released, so
        // SetForkUpInstance's one-time instances can be used again by the next driver.
        rotateInstance.stop(STOP_MODE.ALLOWFADEOUT);
        upInstance.setPaused(true);
        downInstance.setPaused(true);

        rotateDelta = 0f;

        isOcuppied = false;
        m_cranePlierBehaviour.ReturnTrajectoryObject().SetActive(false);
        // The driver is cleared before OnExit runs, so listeners already see the seat as free.
        m_playerDriving.SetTrigger("StandUp");
        m_playerDriving.transform.SetParent(null);
        m_playerDriving = null;
        DrivingPlayer = null;

        if(OnExit != null)
        {
            OnExit();
        }
    }

    private void SetPlayerPushingPos()
    {
        m_playerMovingCrane.speed = 0f;

        // Rounds the pusher's facing to whole axis steps and drops the sign: forward (0.9, 0,
        // −0.1) becomes (1, 0, 0), while a diagonal such as (0.7, 0, 0.7) becomes (1, 0, 1) and
        // moves on both axes.
        Vector3 newVector = new Vector3(Mathf.Abs(Mathf.RoundToInt(m_playerMovingCrane.m_playerTransform.forward.x)), 0f, Mathf.Abs(Mathf.RoundToInt(m_playerMovingCrane.m_playerTransform.forward.z)));
        if(!railsHorizontal)
        {
            // railsHorizontal chooses which stick axis pushes; with moveAxis.y 1 and a 0.02 s step
            // this gives (−0.04, 0, 0), which the subtraction below turns into +0.04 on x, or 2
            // units per second.
            newVector *= -m_playerMovingCrane.m_movementInputSystem.moveAxis.y * 2 * Time.deltaTime;
        }
        else
        {
            newVector *= -m_playerMovingCrane.m_movementInputSystem.moveAxis.x * 2 * Time.deltaTime;
        }

        // x and z are clamped to the rail bounds collider's box, so pushing stops at either end; y
        // is left alone.
        Vector3 newPos = new Vector3(Mathf.Clamp(transform.position.x - newVector.x, m_railsBinded.ReturnBoundsCollider().bounds.min.x, m_railsBinded.ReturnBoundsCollider().bounds.max.x), transform.position.y, Mathf.Clamp(transform.position.z - newVector.z, m_railsBinded.ReturnBoundsCollider().bounds.min.z, m_railsBinded.ReturnBoundsCollider().bounds.max.z));

        transform.position = newPos;
        // Keeps the pusher at the offset stored in StartMovingCrane.
        m_playerMovingCrane.m_playerTransform.position = transform.position - movingPlayerOffset;
    }

    private void ForkControl()
    {
        if (m_playerDriving != null)
        {
            float yInput = 0f;

            if (SwitchInputManager.instance != null)
            {
                yInput = SwitchInputManager.instance.GetStickAxis(m_playerDriving.playerIndex, SwitchInput.ANALOG_STICK.RIGHT).y;
            }
            else
            {
                yInput = m_playerDriving.m_movementInputSystem.rightAxis.y;
            }


            // The invert setting flips fork direction only; the sound and the height target both
            // use the flipped value.
            if (GameSettingData.instance.invertedCrane == 1)
            {
                yInput = -yInput;
            }

            ForkSoundHandle(yInput);

            // The height moves at 1.5 per second of full stick, so it crosses the whole range in
            // about 0.67 s, and is clamped to 0–1.
            forkTargetY = Mathf.Clamp01(forkTargetY + yInput * Time.deltaTime * 1.5f);
        }

        for (int i = 0; i < m_forkBones.Length; i++)
        {
            // For example, with a high limit of 40, a low limit of −40 and forkTargetY 0.25, the
            // target is 20 degrees about X.
            m_forkBones[i].targetRotation = Quaternion.Euler(new Vector3(Mathf.Lerp(m_forkBones[i].highAngularXLimit.limit, m_forkBones[i].lowAngularXLimit.limit, forkTargetY), 0, 0f));

            if (m_playerDriving != null)
            {
                m_forkBones[i].targetAngularVelocity = new Vector3(forkTargetY, 0, 0f);
            }
                
            
        }

    }

    private void RotateSoundControl()
    {
        if(m_playerDriving == null && m_playerMovingCrane == null)
        {
            return;
        }

        rotateInstance.getVolume(out float volume);
        // Eases the volume toward the sum of push and turn input, capped at 1; for example, 0.8 +
        // 0.8 gives a target of 1, reached over about half a second.
        rotateInstance.setVolume(Mathf.Lerp(volume, Mathf.Clamp01(Mathf.Abs(pushDelta + rotateDelta)), Time.deltaTime * 2f));
    }

    private void ForkSoundHandle(float _yInput)
    {
        // Input under 0.1 counts as centred: both loops pause and the click is re-armed.
        if (Mathf.Abs(_yInput) < 0.1f)
        {
            upInstance.setPaused(true);
            downInstance.setPaused(true);
            forkChangeClick = false;
            return;
        }

        // The click plays only on the first step past the dead zone, because forkChangeClick stays
        // true until the input returns inside it.
        if (_yInput >= 0.1f)
        {
            if(!forkChangeClick)
            {
                RuntimeManager.PlayOneShot(SoundSystem.CLICK_SOUND);
            }
            upInstance.setPaused(false);
            upInstance.setVolume(Mathf.Clamp01(Mathf.Abs(_yInput)));
            forkChangeClick = true;
        }

        if (_yInput <= -0.1f)
        {
            if (!forkChangeClick)
            {
                RuntimeManager.PlayOneShot(SoundSystem.CLICK_SOUND);
            }
            downInstance.setPaused(false);
            downInstance.setVolume(Mathf.Clamp01(Mathf.Abs(_yInput)));
            forkChangeClick = true;
        }
    }

    private void SetArrowsActive(bool _state)
    {
        // Changes nothing when the state is the same. On STATIC cranes arrowState is never set
        // true, so the call made when a player takes the seat returns here before m_arrows, which
        // is left null, is used.
        if(arrowState == _state)
        {
            return;
        }

        arrowState = _state;

        for (int i = 0; i < m_arrows.Length; i++)
        {
            if (arrowState)
            {
                m_arrows[i].Play();
            }
            else
            {
                m_arrows[i].Stop();
            }
        }
    }

    private Vector3 ReturnNearPushPosition()
    {
        // Push spots 25 or more units away are never chosen; if none is nearer, index 0 is used.
        // The array must be non-empty.
        float distance = 25f;
        int index = 0;
        for (int i = 0; i < m_placeholderPush.Length; i++)
        {
            float newDistance = Vector3.Magnitude(m_placeholderPush[i].position - m_playerMovingCrane.ReturnPosition());
            if(newDistance < distance)
            {
                distance = newDistance;
                index = i;
            }
        }
        m_pushingPlaceholder = m_placeholderPush[index];
        return m_placeholderPush[index].position;
    }

    private void SetHydraulicsRotation()
    {
        // Each hydraulic part is turned to face the other, so the pair stays lined up as the arm
        // moves.
        m_hydraulicFirst.LookAt(m_hydraulicSecond, Vector3.up);
        m_hydraulicSecond.LookAt(m_hydraulicFirst, Vector3.up);
    }

    void Update()
    {
        if(GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        // Idle runs first, so the sound and hydraulics use this frame's input and seat state.
        Idle();
        RotateSoundControl();
        SetHydraulicsRotation();
    }

    private void FixedUpdate()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        // Keeps only the body's yaw and zeroes its spin each physics step, so the crane stays
        // upright and turns only through the torque Idle adds.
        m_craneBody.MoveRotation(Quaternion.Euler(new Vector3(0, m_craneBody.transform.eulerAngles.y, 0)));
        m_craneBody.angularVelocity = Vector3.zero;

        if (m_playerMovingCrane != null && isMovingCrane)
        {
            SetPlayerPushingPos();
        }

        if (m_playerDriving != null)
        {
            ForkControl();
        }

    }
}
