/*
 * Drives a forklift that one player boards and controls, with a fork that lifts boxes. Update runs
 * Idle to pick a nearby player, seat them, read fork and exit input, and drive the fork sounds.
 * FixedUpdate steers and applies wheel torque only once the player is seated. Sound instances are
 * created on the first boarding, and pause callbacks freeze and restore the rigidbody. Trigger and
 * collision callbacks grab boxes and play hit effects and rumble.
 */
using UnityEngine;

using FMODUnity;
using FMOD.Studio;

public class ForkliftController : MonoBehaviour
{
    private const string FORK_UP = "event:/Sound Effects/Forklift/forkliftDown";
    private const string FORK_DOWN = "event:/Sound Effects/Forklift/forkliftUp";
    private const string REVERSE = "event:/Sound Effects/Forklift/forkliftReverse";
    private const string HIT_SOUND = "boxHit";
    private const string BIG_HIT = "heavyItemHit";
    private const string ACCELERATION = "bigCraneTransition";
    /// <summary>
    /// Steering limit in degrees: full stick sideways turns the wheels toward plus or minus 20.
    /// </summary>
    private float wheelRotationRange = 20;
    /// <summary>
    /// Compared with transform.up.y, so a tilt of about 14 degrees or more from level counts as an
    /// incline.
    /// </summary>
    private const float INCLINE_TRESHOLD = 0.97f;
    private const float INCLINE_SPEED = 0.22f;
    private const float INITIAL_ACCELERATION_VOL = 0.3f;
    private const float IDLE_ENGINE_VOL = 0.15f;
    private const float DRIVING_SPEED = 0.15f;
    /// <summary>
    /// Compared with a squared distance, so a player must be within about 1.41 units of a seat to
    /// interact.
    /// </summary>
    private const float INTERACTION_DISTANCE = 2;
    /// <summary>
    /// Fork height limits used by SetForkPosition's clamp, in the fork's local Y.
    /// </summary>
    private const float FORK_HEIGHT_MAX = 3;
    private const float FORK_HEIGHT_MIN = -0.15f;
    [SerializeField] private WheelCollider m_steeringCollider;
    [SerializeField] private WheelCollider m_frontWheelL;
    [SerializeField] private WheelCollider m_frontWheelR;
    [Header("0 - LEFT, 1 - RIGHT")]
    [SerializeField] private Transform[] m_sitPlaceholders;
    [SerializeField] private Transform m_steeringController;
    [SerializeField] private Transform m_fork;
    [SerializeField] private MeshCollider m_forkCollider;
    [SerializeField] private LayerMask forkLayerMask;
    [SerializeField] private Transform m_grabCheck;
    [SerializeField] private ParticleSystem strongHit;
    [SerializeField] private ParticleSystem simpleHit;
    [SerializeField] private Animator[] obstructionAvailability;
    [SerializeField] private LayerMask obstructionLayerMask;
    /// <summary>
    /// Brake curve has lower extremum and asymptote values than the drive curve, and the two are
    /// swapped onto the front wheels by SetDrivingForces.
    /// </summary>
    WheelFrictionCurve wheelFrictionBrake;
    WheelFrictionCurve wheelFrictionDrive;
    /// <summary>
    /// Seat chosen by CheckDistanceBetweenPlayer, and later used for boarding, seating and the
    /// climb-off check.
    /// </summary>
    Transform currentSitPlaceholder;
    Collider m_forkWallCollider;
    /// <summary>
    /// Candidate driver who is currently shown the interact prompt but has not yet boarded.
    /// </summary>
    Player playerInInteractionRange;
    float currentForkPositionY;
    float currentForkAcceleration;
    Transform m_frontWheelLTransform;
    Transform m_backWheelTransform;
    Transform m_frontWheelRTransform;
    /// <summary>
    /// Set as soon as the interact click happens, before the sit animation finishes; isSitting
    /// tracks whether the player is actually seated.
    /// </summary>
    Player m_playerDriving;
    Rigidbody m_rigidbody;
    /// <summary>
    /// Box (or its parent) held on the fork; while set, the fork wall collider stays disabled.
    /// </summary>
    Transform m_grabbedObject;
    Vector3 startEulerAngles;
    Vector3 startPos;
    float wheelRotation;
    float currentAccelSound;
    bool isSitting;
    bool isLiftingUp;
    bool isLiftingDown;
    EventInstance forkUpInstance;
    EventInstance forkDownInstance;
    EventInstance bigHit;
    EventInstance reverse;
    EventInstance acceleration;
    SITTING_SIDE sittingSide;
    /// <summary>
    /// Velocity saved when the game pauses and put back when it resumes.
    /// </summary>
    Vector3 initialVelocity;

    /// <summary>
    /// Uses Unity's object-to-bool conversion, so it is true whenever a driver is assigned,
    /// including while they are still sitting down.
    /// </summary>
    public bool IsDriving => m_playerDriving; 
    private enum SITTING_SIDE
    {
        LEFT = 0,
        RIGHT = 1
    }
    #region Ini methods
    void Start()
    {
        // The fork starts at 0.35, which is above ReturnForkCollision's 0.2 cutoff.
        currentForkPositionY = 0.35f;
        SetForkPosition();
        m_frontWheelLTransform = m_frontWheelL.transform.GetChild(0);
        m_frontWheelRTransform = m_frontWheelR.transform.GetChild(0);
        // Child 0 of each wheel collider is the visible wheel that SetDrivingForces moves to the
        // collider pose.
        m_backWheelTransform = m_steeringCollider.transform.GetChild(0);
        m_forkWallCollider = m_fork.GetComponent<Collider>();
        m_rigidbody = GetComponent<Rigidbody>();
        // Lowering the centre of mass to -0.5 in Y resists tipping, and the grab and release code
        // set the same value again.
        m_rigidbody.centerOfMass = new Vector3(0, -0.5f, 0);
        startPos = transform.position;
        startEulerAngles = transform.eulerAngles;
        // Registers the freeze and restore callbacks for pausing.
        PauseScreen.AddEventToGamePause(SetInitialKinematic);
        PauseScreen.AddEventToGamePauseOff(ResetKinematic);


        wheelFrictionBrake.extremumValue = 2;
        wheelFrictionBrake.asymptoteValue = 4f;
        wheelFrictionBrake.extremumSlip = 0.4f;
        wheelFrictionBrake.asymptoteSlip = 0.8f;
        wheelFrictionBrake.stiffness = 1;

        wheelFrictionDrive.extremumValue = 3f;
        wheelFrictionDrive.asymptoteValue = 6f;
        wheelFrictionDrive.extremumSlip = 0.4f;
        wheelFrictionDrive.asymptoteSlip = 0.8f;
        wheelFrictionDrive.stiffness = 1;

    }

    void SetInitialKinematic()
    {
        // Velocity is saved before making the body kinematic, so ResetKinematic can restore
        // motion.
        initialVelocity = m_rigidbody.velocity;
        forkUpInstance.setPaused(true);
        forkDownInstance.setPaused(true);
        // The engine loop is silenced by volume, not paused, and SetDrivingSound raises it again
        // on the next driving frame.
        acceleration.setVolume(0);
        reverse.setPaused(true);
        m_rigidbody.isKinematic = true;
    }

    void ResetKinematic()
    {
        m_rigidbody.isKinematic = false;
        m_rigidbody.velocity = initialVelocity;
    }

    void SetSoundInstances()
	{
        // A valid fork-up instance means every instance already exists, so they are created only
        // once, on the first StartDrive.
        if (forkUpInstance.isValid())
        {
            return;
        }
        forkUpInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(FORK_UP));
        forkDownInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(FORK_DOWN));
        reverse = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(REVERSE));
        bigHit = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + BIG_HIT));
        acceleration = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + ACCELERATION));

        RuntimeManager.AttachInstanceToGameObject(forkUpInstance, transform, false);
        RuntimeManager.AttachInstanceToGameObject(forkDownInstance, transform, false);
        RuntimeManager.AttachInstanceToGameObject(bigHit, transform, false);
        RuntimeManager.AttachInstanceToGameObject(reverse, transform, false);
        RuntimeManager.AttachInstanceToGameObject(acceleration, transform, false);

        // Fork loops are started and then paused right away, so HandleForkSounds only has to
        // toggle pause.
        forkUpInstance.start();
        forkDownInstance.start();
        forkUpInstance.setPaused(true);
        forkDownInstance.setPaused(true);

        bigHit.setVolume(0.5f);        
        acceleration.setVolume(IDLE_ENGINE_VOL);
        reverse.setVolume(0.4f);

        reverse.setPaused(true);
        // The engine starts silent, which overrides the idle volume set above; SetDrivingSound
        // sets the real level each physics step.
        acceleration.setVolume(0);

        // Adds every instance to GameManager's shared list.
        GameManager.soundEventInstances.Add(acceleration);
        GameManager.soundEventInstances.Add(reverse);
        GameManager.soundEventInstances.Add(bigHit);
        GameManager.soundEventInstances.Add(forkUpInstance);
        GameManager.soundEventInstances.Add(forkDownInstance);

    }

    public void ResetToStart()
	{
        if(m_playerDriving != null)
		{
            m_playerDriving.transform.SetParent(null);
            m_playerDriving.SetTrigger("StandUp");
            m_playerDriving.inputManager.SetHapticsActive(false);
            // A player still seated at reset is unparented, made to stand, has haptics switched
            // off and is then killed.
            m_playerDriving.Die();
            m_playerDriving = null;
        }

        acceleration.stop(STOP_MODE.ALLOWFADEOUT);
        reverse.stop(STOP_MODE.ALLOWFADEOUT);
        forkUpInstance.setPaused(true);
        forkDownInstance.setPaused(true);
        // Holds all wheels with 1000 brake torque and zero motor torque so the forklift stays put
        // at its start pose.
        m_steeringCollider.brakeTorque = m_frontWheelL.brakeTorque = m_frontWheelR.brakeTorque = 1000;
        m_steeringCollider.motorTorque = m_frontWheelL.motorTorque = m_frontWheelR.motorTorque = 0;
        m_rigidbody.velocity = Vector3.zero;
        m_rigidbody.angularVelocity = Vector3.zero;
        transform.eulerAngles = startEulerAngles;
        transform.position = startPos;
        isSitting = false;
        ReleaseCurrentTarget();
    }

    #endregion

    public bool IsForkHalfWayUp()
    {
        // True once the fork is above 1.5, half of FORK_HEIGHT_MAX.
        return currentForkPositionY > 1.5f;
    }

    /// <summary>
    /// Runs as the SitDown animation callback; only after this does FixedUpdate drive and Idle
    /// accept fork and exit input.
    /// </summary>
    void SetIsSitting()
	{
        isSitting = true;
        m_playerDriving.inputManager.SetHapticsActive(true);
    }
    void StartDrive(Player _player)
    {
        m_playerDriving = _player;
        // Snaps the player to the seat in X and Z, keeps their height, and turns them to face
        // opposite the seat's right axis with only yaw kept.
        m_playerDriving.transform.position = new Vector3(currentSitPlaceholder.position.x, m_playerDriving.transform.position.y, currentSitPlaceholder.position.z);
        m_playerDriving.transform.forward = -currentSitPlaceholder.right;
        m_playerDriving.transform.rotation = Quaternion.Euler(0, m_playerDriving.transform.eulerAngles.y, 0);
        m_steeringCollider.brakeTorque = m_frontWheelL.brakeTorque = m_frontWheelR.brakeTorque = 0;
        m_steeringCollider.motorTorque = m_frontWheelL.motorTorque = m_frontWheelR.motorTorque = 0;
        // Parenting to the seat makes the player move with the forklift.
        m_playerDriving.transform.SetParent(currentSitPlaceholder);
        m_playerDriving.enablePlayerMovement = true;
        m_playerDriving.ChangeState(Player.PLAYER_STATE.Driving);
        m_playerDriving.SetTrigger("SitDown", SetIsSitting);
        SetSoundInstances();
        acceleration.start();
        reverse.start();
        AchievementConveyorsDayOff.wasAnyEquipmentUsed = true;
    }

    void SetForkPosition()
    {
        currentForkPositionY = Mathf.Clamp(currentForkPositionY, FORK_HEIGHT_MIN, FORK_HEIGHT_MAX);
        m_fork.transform.localPosition = new Vector3(0, currentForkPositionY, -2.2f);
    }

    bool IsAvailableToClimbOff()
    {
        // Climbing off is blocked when anything on the obstruction mask lies between the forklift
        // origin and a point 0.4 above the seat.
        if(Physics.Linecast(transform.position, currentSitPlaceholder.position + Vector3.up * 0.4f, obstructionLayerMask))
        {
            return false;
        }
        return true;
    }

    bool CheckDistanceBetweenPlayer(Player _player)
    {
        // Checks seats in array order, so the left seat (0) wins when both are in range. As a side
        // effect it stores the matched seat and side for boarding.
        for(int i = 0; i < m_sitPlaceholders.Length; i++)
		{
            if (Vector3.SqrMagnitude(_player.ReturnPosition() - m_sitPlaceholders[i].position) < INTERACTION_DISTANCE)
            {
                currentSitPlaceholder = m_sitPlaceholders[i];
                sittingSide = (SITTING_SIDE)i;
                return true;
            }
        }

        return false;
    }

    void Idle()
    {
        if(m_playerDriving == null)
        {
            // A candidate with a box in range is left as is, and the prompt is not touched, so box
            // grabbing takes priority.
            if(playerInInteractionRange != null && playerInInteractionRange.GetGrabBehaviour().currentBoxInRange != null)
            {
                return;
            }
            if (playerInInteractionRange != null)
            {
                // Drops the candidate once they move out of seat range, become engaged with
                // another interaction or can no longer interact.
                if(!CheckDistanceBetweenPlayer(playerInInteractionRange) || playerInInteractionRange.playerInRangeOfInteraction != null || !playerInInteractionRange.canPlayerInteract)
                {
                    playerInInteractionRange.m_keybindPopUp.SetActiveAndUpdate(false);
                    playerInInteractionRange = null;
                }
            }
            Player[] players = PlayerManager.ReturnPlayers();
            for(int i = 0; i < players.Length; i++)
            {
                // Picks the first eligible player; CheckDistanceBetweenPlayer also records the
                // seat they would take.
                if(playerInInteractionRange == null && players[i].canPlayerInteract && players[i].GetPlayerState() != Player.PLAYER_STATE.Dead && players[i].playerInRangeOfInteraction == null && CheckDistanceBetweenPlayer(players[i]))
                {
                    playerInInteractionRange = players[i];
                    break;
                }
            }
            if(playerInInteractionRange == null || !playerInInteractionRange.canPlayerInteract)
            {
                return;
            }
            playerInInteractionRange.m_keybindPopUp.SetPopUpFlipped(false);
            playerInInteractionRange.m_keybindPopUp.SetActiveAndUpdate(true, transform);
            playerInInteractionRange.m_keybindPopUp.ChangeTargetAndIcon(transform, KeyBindPopup.ACTION.INTERACT, 0);
            playerInInteractionRange.m_keybindPopUp.ChangeButton(playerInInteractionRange.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), playerInInteractionRange.inputManager.controllerType);
            if (playerInInteractionRange.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                m_playerDriving = playerInInteractionRange;
                // SittingSide takes 0 for left and 1 for right, from the seat matched above.
                m_playerDriving.GetAnimator().SetFloat("SittingSide", (float)sittingSide);
                playerInInteractionRange.m_keybindPopUp.SetActiveAndUpdate(false, transform);
                // The player walks to the seat first, and StartDrive runs only when they arrive.
                playerInInteractionRange.SetMovingItself(new Vector3(currentSitPlaceholder.position.x, m_playerDriving.ReturnPosition().y, currentSitPlaceholder.position.z), currentSitPlaceholder.forward, () => { StartDrive(m_playerDriving); });
                playerInInteractionRange = null;
                return;
            }

        }

        if (!isSitting)
        {
            return;
        }

        // Cancel exits only when the same input is not also read as pause.
        if (m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) && !m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            if(!IsAvailableToClimbOff())
			{
                // Plays the obstruction animation for the current side and keeps the player
                // seated.
                obstructionAvailability[(int)sittingSide].SetTrigger("Obstruction");
                return;
            }

            // Front wheels get 10000 brake torque so the empty forklift stops; StartDrive clears
            // it on the next boarding.
            m_frontWheelL.brakeTorque = m_frontWheelR.brakeTorque = 10000;
            m_playerDriving.SetTrigger("StandUp");
            
            m_playerDriving.transform.SetParent(null);
            acceleration.stop(STOP_MODE.ALLOWFADEOUT);
            reverse.stop(STOP_MODE.ALLOWFADEOUT);
            forkUpInstance.setPaused(true);
            forkDownInstance.setPaused(true);

            m_playerDriving.inputManager.SetHapticsActive(false);

            isSitting = false;
            m_playerDriving = null;
        }
        // Exit clears the driver in this same call, so the fork handling below is skipped.
        if(m_playerDriving == null)
		{
            return;
        }
        if (m_playerDriving.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.UP_ACTION))
        {
            // Lift speed ramps up. Acceleration rises to 1 over 0.5 s, and the fork moves at
            // acceleration times 2 units per second, so it reaches 2 units per second after half a
            // second. Releasing the button resets the ramp.
            currentForkAcceleration = Mathf.Clamp01(currentForkAcceleration + Time.deltaTime * 2);
            currentForkPositionY += currentForkAcceleration * Time.deltaTime * 2;
            isLiftingUp = true;
        }
        else {
            isLiftingUp = false;
            if (currentForkAcceleration != 0)
            {
                currentForkAcceleration = 0;
            }
        }
        bool isForkTouchingGround = ReturnForkCollision();
        if (m_playerDriving.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.DOWN_ACTION))
        {
            // Lowering runs at a constant 2 units per second but stops while the fork rests on
            // something.
            if(!isForkTouchingGround)
			{
                currentForkPositionY -= Time.deltaTime * 2;
                isLiftingDown = true;
            }
            // Drops the held box when the fork touches down or comes within 0.1 of the -0.15
            // floor.
            if (isForkTouchingGround || Mathf.Abs(currentForkPositionY - FORK_HEIGHT_MIN) < 0.1f)
			{
                ReleaseCurrentTarget();
            }
        }
        else {
            isLiftingDown = false;
        }

        HandleForkSounds();
        // The clamp in SetForkPosition keeps the fork inside its limits whatever the input did
        // this frame.
        SetForkPosition();
    }

    bool ReturnForkCollision()
    {
        // Below 0.2 the fork never counts as touching, so it can lower all the way to its minimum.
        if(currentForkPositionY < 0.2f)
        {
            return false;
        }
        // Four sphere casts of radius 0.2 and length 0.05 point down along the fork. They sit 0.75
        // to each side of the fork centre and at 0 or 1 unit behind it along the forklift's
        // forward axis.
        for (int i = -1; i < 1; i++)
        {
            for (int j = -1; j < 1; j++)
            {
                if (Physics.SphereCast(new Ray
                {
                    origin = m_forkCollider.transform.position + (i + 0.5f) * m_forkCollider.transform.right * 1.5f + j * transform.forward,
                    direction = -m_forkCollider.transform.up
                }, 0.2f, 0.05f, forkLayerMask))
                {
                    return true;
                }
            }
        }
        return false;
    }

    void HandleForkSounds()
	{
        if (m_playerDriving != null)
        {
            if(m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.UP_ACTION) || m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.DOWN_ACTION))
			{
                RuntimeManager.PlayOneShot(SoundSystem.CLICK_SOUND);
            }
        }
        // Both lift directions held, or neither held, pauses both loops.
        if (isLiftingDown && isLiftingUp || (!isLiftingDown && !isLiftingUp))
		{
            forkUpInstance.setPaused(true);
            forkDownInstance.setPaused(true);
            return;
        }
        if(isLiftingUp)
		{
            forkUpInstance.setPaused(false);
        }
        if (!isLiftingUp)
        {
            forkUpInstance.setPaused(true);
        }
        if (isLiftingDown)
        {
            forkDownInstance.setPaused(false);
        }
        if (!isLiftingDown)
        {
            forkDownInstance.setPaused(true);
        }
    }

    void ReleaseCurrentTarget()
    {
        if (m_grabbedObject == null)
            return;

        // Undoes the grab, re-enabling the fork wall collider that OnTriggerStay turned off.
        m_rigidbody.centerOfMass = new Vector3(0, -0.5f, 0);
        m_forkWallCollider.enabled = true;
        m_grabbedObject = null;
    }

    void SetDrivingForces()
    {
        m_frontWheelR.GetWorldPose(out Vector3 pos, out Quaternion quat);
        m_frontWheelRTransform.position = pos;
        m_frontWheelRTransform.rotation = quat;

        m_frontWheelL.GetWorldPose(out pos, out quat);
        m_frontWheelLTransform.position = pos;
        m_frontWheelLTransform.rotation = quat;

        m_steeringCollider.GetWorldPose(out pos, out quat);
        m_backWheelTransform.position = pos;
        m_backWheelTransform.rotation = quat;

        // Copies each collider's world pose, then overwrites the front wheels' yaw with the
        // steering angle and adds a spin of rpm/60 degrees per step around X.
        m_frontWheelRTransform.localEulerAngles = m_frontWheelLTransform.localEulerAngles = new Vector3(m_frontWheelRTransform.localEulerAngles.x, -wheelRotation, 0);
        m_frontWheelRTransform.localEulerAngles += Vector3.right * (m_frontWheelR.rpm / 60);
        m_frontWheelLTransform.localEulerAngles += Vector3.right * (m_frontWheelR.rpm / 60);
        float inputDirection = 0;
        if (m_playerDriving.inputManager.inputType == GameSettings.InputType.Keyboard)
        {
            // Keyboard input is rounded, so the forward axis gives -1, 0 or 1.
            inputDirection = Mathf.RoundToInt(m_playerDriving.m_movementInputSystem.moveAxis.y);
        }
        else {
            // On a gamepad the accelerate trigger minus the decelerate trigger gives a value from
            // -1 to 1.
            inputDirection = m_playerDriving.inputManager.GetAxis(InputManager.PLAYER_ACTION.ACCELERATE).x - m_playerDriving.inputManager.GetAxis(InputManager.PLAYER_ACTION.DECELERATE).x;
        }
        if (m_playerDriving.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.HANDBRAKE))
        {
            // Handbrake brakes the front wheels, cuts every motor and switches to the lower brake
            // friction curve.
            m_frontWheelL.brakeTorque = m_frontWheelR.brakeTorque = 2000;
            m_frontWheelL.motorTorque = m_steeringCollider.motorTorque = m_frontWheelR.motorTorque = 0;
            m_frontWheelL.forwardFriction = m_frontWheelR.forwardFriction = wheelFrictionBrake;
            reverse.setPaused(true);
        }
        else
        {
            m_frontWheelL.brakeTorque = m_frontWheelR.brakeTorque = 0;
            m_frontWheelL.forwardFriction = m_frontWheelR.forwardFriction = wheelFrictionDrive;

            // Speed along transform.forward; above 0.2 the reverse sound plays.
            float velocity = Vector3.Dot(m_rigidbody.velocity, transform.forward);
            if (velocity > .2f)
            {
                reverse.setPaused(false);
            }
            else { reverse.setPaused(true); }
            // The engine sound follows the input value, not the measured speed.
            SetDrivingSound(inputDirection, -velocity);
            float multiplier = 0;
            if (transform.up.y <= INCLINE_TRESHOLD)//going through incline
            {
                multiplier = INCLINE_SPEED * inputDirection;
            }
            else {
                multiplier = DRIVING_SPEED * inputDirection;
            }
            // Torque is multiplier times -5000. With full input that gives -750 on level ground
            // (0.15) and -1100 on an incline (0.22).
            m_frontWheelL.motorTorque = m_steeringCollider.motorTorque = m_frontWheelR.motorTorque = multiplier * -5000;
        }
    }

    void SetDrivingSound(float _torque , float _fVelocity)
	{
        if (!isSitting)
        {
            acceleration.setVolume(0);
            return;
        }
        // With input, the sound level rises to 1 over a third of a second. Without input it falls
        // back to a 0.15 floor. Pitch maps that level onto 0.5 to 1.
        if(Mathf.Abs(_torque) > 0.1f)
		{
            currentAccelSound = Mathf.Clamp01(currentAccelSound + Time.deltaTime * 3);
            acceleration.setPitch(0.5f + currentAccelSound * 0.5f);
        }
        else
        {
            acceleration.setPitch(0.5f + currentAccelSound * 0.5f);
            currentAccelSound = Mathf.Clamp(currentAccelSound - Time.deltaTime * 3, IDLE_ENGINE_VOL, 1);
        }
        // Volume is 0.3 times the level, so a full throttle gives 0.3 and idle gives 0.045.
        acceleration.setVolume(INITIAL_ACCELERATION_VOL * currentAccelSound);
    }

    private void Update()
    {
        // Nothing runs unless the level is in its IDLE state; FixedUpdate uses the same gate.
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }
        Idle();
    }

    private void FixedUpdate()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }
        if (m_playerDriving != null && isSitting)
        {
            // Eases the steering angle toward the stick's target at a rate of 5 times the step
            // time. The rear collider gets the positive angle and the front wheels the negative
            // one.
            wheelRotation = Mathf.Lerp(wheelRotation, -m_playerDriving.m_movementInputSystem.moveAxis.x * wheelRotationRange, Time.deltaTime * 5);
            SetDrivingForces();
            m_steeringController.transform.localEulerAngles = new Vector3(0, -wheelRotation, 0);
            m_steeringCollider.steerAngle = wheelRotation;
            m_frontWheelR.steerAngle = m_frontWheelL.steerAngle = -wheelRotation;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!collision.gameObject.CompareTag("Player"))
        {
            float sqrVel = collision.relativeVelocity.sqrMagnitude;
            // Squared impact speeds between 0.5 and 3 give the light hit, 6 or more give the
            // strong hit, and anything between 3 and 6 gives no effect.
            if (sqrVel < 3 && sqrVel > 0.5f)
            {
                simpleHit.transform.position = collision.contacts[0].point;
                simpleHit.Play();
                if (m_playerDriving != null)
                {
                    m_playerDriving.inputManager.Rumble(true, 0.1f, 0.263f, 0.134f);
                    m_playerDriving.inputManager.SetHapticHit(0.2f , true);
                }
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + HIT_SOUND);
            }
            else if (sqrVel >= 6)
            {
                if (m_playerDriving != null)
                {
                    // Rumble grows with impact. For example, a squared speed of 10 gives force 2,
                    // so the strengths are 0.246 and 0.468.
                    float force = sqrVel / 5;
                    m_playerDriving.inputManager.Rumble(true, 0.2f, force * 0.123f, force * 0.234f);
                    m_playerDriving.inputManager.SetHapticHit(1, true);
                }
                strongHit.transform.position = collision.contacts[0].point;
                strongHit.Play();
                bigHit.start();
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (m_grabbedObject != null)
            return;

        // Grabs only Box-layer objects above the grab check point, and only while the fork is
        // ramping upward. The object's parent is taken when it has one.
        if (other.gameObject.layer == LayerMask.NameToLayer("Box") && m_grabCheck.transform.position.y < other.transform.position.y && currentForkAcceleration > 0)
        {
            if (other.transform.parent != null)
            {
                m_grabbedObject = other.transform.parent;
            }
            else m_grabbedObject = other.transform;
            m_rigidbody.centerOfMass = new Vector3(0, -0.5f, 0);
            m_forkWallCollider.enabled = false;
        }
    }
}
