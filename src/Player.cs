/*
 * Drives one player character: Init must run first, since it wires the input, rigidbody, animator,
 * colliders, camera target, keybind popups and outline material that the frame loop uses. Each
 * physics step, FixedUpdate passes the movement input controller's angle, state and magnitude to
 * Move, which steers the rigidbody according to the current PLAYER_STATE. ChangeState resets
 * per-state speed, rotation, collider, kinematic and animator settings. Update runs the scripted
 * MovingItself walk, sprint updates and delayed animation callbacks. Die hides and freezes the
 * player and arms a death timer whose callback is Respawn. While pushing or pulling, the held
 * m_interactable's mass is switched by downward raycasts that detect sloped ground.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour
{
    /// <summary>
    /// The index, cast to int, selects the spawn point in Respawn; Init gives PLAYER_1 the
    /// p1Outline material and every other index p2Outline.
    /// </summary>
    public enum PLAYER_INDEX
    {
        PLAYER_1, PLAYER_2, PLAYER_3, PLAYER_4
    }

    /// <summary>
    /// ChangeState has cases only for Pulling, Running, MovingItself, Pushing, Driving, Spinning
    /// and Repairing; Move acts only in Pulling, Pushing, Running and Driving, and Die sets Dead
    /// directly.
    /// </summary>
    public enum PLAYER_STATE
    {
        Running, Pulling, Pushing, MovingItself, Interacting, Driving, Dead, Repairing, Emote, Spinning
    }
    //Player Movement Attributes
    const string DRAG_SOUND = "draggingPiece";
    /// <summary>
    /// ChangeState copies one of these speeds into maxSpeed, and Move sets targetSpeed = maxSpeed *
    /// stick magnitude * slowDownSpeed; for example, running at full stick while tired gives 4 * 1
    /// * 0.55 = 2.2.
    /// </summary>
    public const float PUSH_SPEED = 2.0f;
    const float RUN_SPEED = 4.0f;
    const float PULL_SPEED = 2.5f;
    const float RUN_ROTATION = 20.0f;
    const float PULL_ROTATION = 4.0f;
    /// <summary>
    /// Deceleration scales the speed lerp in Move (deltaTime * 4 * deceleration); with a 0.02 s
    /// step, the factor is 0.12 per step normally and 0.16 while pushing.
    /// </summary>
    const float DECELERATION_NORMAL = 1.5f;
    const float DECELERATION_PUSH = 2.0f;
    /// <summary>
    /// In Move's animatorSpeed lerp with a 0.02 s step, 0.02 * 50 * 1 = 1 makes the animator speed
    /// reach its target in one step while input is held, and 0.5 halves the gap after release.
    /// </summary>
    const float ACCELERATION = 50f;
    const float SLOW_DOWN_SPEED = 0.55f;

    [SerializeField]
    Material p1Outline;
    [SerializeField]
    Material p2Outline;
    /// <summary>
    /// Init appends one outline material to the shared material list of each renderer listed here.
    /// </summary>
    [SerializeField]
    Renderer[] rendererToAddOutline;

    [HideInInspector]
    public Rigidbody m_rigidBody;
    [HideInInspector]
    public Transform m_playerTransform;
    [HideInInspector]
    public PLAYER_INDEX playerIndex;

    //Interactable Data
    [HideInInspector]
    public InteractableObject m_interactable;
    [HideInInspector]
    public InteractableObject playerInRangeOfInteraction;

    public ManufacturingPart burgerBoxPrefab;

    [SerializeField]
    private DeathTimer m_deathTimer;
    [SerializeField]
    private SprintBehaviour sprintBehaviour;
    private GrabBoxesBehaviour grabBehaviour;
    //Animation Actions
    public delegate void CheckAnimationAction();
    /// <summary>
    /// Called once by Update when a MovingItself walk reaches its target and faces the look
    /// position, then cleared.
    /// </summary>
    public delegate void MovingItselfFinished();

    /// <summary>
    /// Clip length captured by SetTriggerCallback, and the time counted towards it each frame.
    /// </summary>
    float animationActionTime;
    float currentAnimationActionTime;

    CheckAnimationAction animationAction;

    MovingItselfFinished movingItselfCallback;

    Collider[] m_colliders;
    ColliderCheck colliderCheck;

    bool isDraggingItem;
    //Input Variables
    public Vector3 pushingVector { get; set; }
    public MovementInputController m_movementInputSystem { get; protected set; }
    public bool enablePlayerMovement { get; set; }
    public bool canPlayerInteract { get; set; }
    //Input
    public InputDevice device { get; protected set; }
    public Camera currentCamera { get; set; }

    /// <summary>
    /// Smoothed steering value written to the animator "xAxis" while Driving.
    /// </summary>
    float m_currentxAxis;
    float maxSpeed;
    float animatorSpeed;
    float rotationSpeed;
    /// <summary>
    /// Added to the input angle when rotating; 180 in Pulling and Pushing turns the player to face
    /// away from the stick direction.
    /// </summary>
    int playerMovementAngle;
    float animatorAcceleration;
    float targetSpeed;
    Animator m_animator;
    float rotationMultiplier;
    PLAYER_STATE pState;
    Vector3 startingPos;
    int prefferedInputDevice;

    Vector3 moveItselfTargetPosition;
    Vector3 moveItselfTargetLookPos;

    DeathTimer deathTimerCurrent;
    Emotes m_emote;

    public KeyBindPopup m_keybindPopUp { get; protected set; }
    public KeyBindPopup m_keybindPopUpExtra { get; protected set; }
    bool isOnStairs;
    float deceleration;
    /// <summary>
    /// Sign applied to forward motion; Pulling sets -1, so the player faces away from the input and
    /// backs up in the input direction.
    /// </summary>
    float forwardDirection;

    /// <summary>
    /// Set and cleared with hysteresis in CheckForGroundBelow; while true, extra downward velocity
    /// is added.
    /// </summary>
    bool isFalling;
    /// <summary>
    /// 1 normally, SLOW_DOWN_SPEED while tired; it scales targetSpeed and the animator speed
    /// normalisation.
    /// </summary>
    float slowDownSpeed;

    /// <summary>
    /// Created, started and immediately paused in Start; Dragging only toggles the pause.
    /// </summary>
    FMOD.Studio.EventInstance draggingSound;

    public InputManager inputManager { get; protected set; }

    public float speed { get; set; }

    /// <summary>
    /// Order matters here: ResetRigidbody and the fetching of the animator, colliders and emote
    /// component must come before ChangeState, which writes to all of them. RefreshKeybinds must
    /// come before the extra popup is flipped, since it creates that popup.
    /// </summary>
    public void Init(Vector3 _startingPoint, PLAYER_INDEX _index )
    {

        m_emote = GetComponent<Emotes>();
        inputManager = GetComponent<InputManager>();
        grabBehaviour = GetComponent<GrabBoxesBehaviour>();
        colliderCheck = GetComponent<ColliderCheck>();
        colliderCheck.SetPlayer(this);
        PlayerManager.AddPlayerToPlayerManager(this);

        playerIndex = _index;

        inputManager.Init(_index);
        device = inputManager.GetDevice();

        m_movementInputSystem = new MovementInputController(this);

        speed = 0.0f;
        enablePlayerMovement = true;

        forwardDirection = 1f;


        m_playerTransform = transform;
        // Adds and configures a Rigidbody only when none has been assigned to m_rigidBody.
        ResetRigidbody();
        
        m_animator = GetComponent<Animator>();
        m_colliders = GetComponents<Collider>();
        ChangeState(Player.PLAYER_STATE.Running);
        CameraController.m_instance.AddTarget(transform);

        RefreshKeybinds();
        startingPos = _startingPoint;
        m_playerTransform.position = startingPos;
        m_keybindPopUpExtra.SetPopUpFlipped(true);

        RotationUI.Init(UISystem.ReturnCanvas(), this);

        // The outline is appended to the renderer's existing material array; assigning
        // sharedMaterials avoids creating per-renderer material instances.
        for(int i = 0; i < rendererToAddOutline.Length;i++)
        {
            List<Material> newMethods = new List<Material>();
            newMethods.AddRange(rendererToAddOutline[i].sharedMaterials);
            newMethods.Add(playerIndex == PLAYER_INDEX.PLAYER_1 ? p1Outline : p2Outline);
            rendererToAddOutline[i].sharedMaterials = newMethods.ToArray();

        }

    }
    private void Start()
    {
        // The drag sound runs continuously but stays paused, so Dragging can resume and pause it
        // without recreating the event; GameManager keeps a reference in soundEventInstances.
        draggingSound = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + DRAG_SOUND));
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(draggingSound, gameObject.transform, false);
        draggingSound.start();
        slowDownSpeed = 1f;
        draggingSound.setPaused(true);

        GameManager.soundEventInstances.Add(draggingSound);

    }

    public int GetPrefferedDeviceId()
    {
        return prefferedInputDevice;
    }

    public void DrinkCoffee()
    {
        m_animator.SetTrigger("DrinkCoffee");
    }

    public void SetCoffeeBoost()
    {
        sprintBehaviour.SetOnCoffeeBoost();
    }

    /// <summary>
    /// Destroys any existing popups before creating new ones, so repeated calls leave one pair. It
    /// also re-initialises the sprint behaviour and chooses the camera used by the popups and the
    /// rotation UI.
    /// </summary>
    public void RefreshKeybinds()
    {
        if (m_keybindPopUp != null)
        {
            m_keybindPopUp.Destroy();
        }
        if (m_keybindPopUpExtra != null)
        {
            m_keybindPopUpExtra.Destroy();
        }

        RotationUI currentRotationUI = RotationUI.ReturnRotationUIByPlayer(this);
        if (currentRotationUI != null)
            currentRotationUI.SetRotationUIParameters();


        sprintBehaviour.Init(this);

        m_keybindPopUp = new KeyBindPopup(inputManager.inputType);
        m_keybindPopUp.SetPopUpFlipped(false);
        m_keybindPopUpExtra = new KeyBindPopup(inputManager.inputType);

        currentCamera = CameraController.m_instance.ReturnCamera();
        // The second player's popups, rotation UI and sprint indicator go through the split-screen
        // camera only when that camera is active.
        if(inputManager.playerIndex == PLAYER_INDEX.PLAYER_2)
        {
            if (CameraController.m_instance.SplitScreenCamera != null && CameraController.m_instance.SplitScreenCamera.isActiveAndEnabled == true)
            {
                currentCamera = CameraController.m_instance.SplitScreenCamera.Camera;
                m_keybindPopUp.cameraCurrent = CameraController.m_instance.SplitScreenCamera.Camera;
                m_keybindPopUpExtra.cameraCurrent = CameraController.m_instance.SplitScreenCamera.Camera;
            }
        }
        // The rotation UI uses the same camera chosen above, which is the split-screen one only
        // for an active second player.
        if (currentRotationUI != null)
            currentRotationUI.cameraCurrent = currentCamera;

    }

    public GrabBoxesBehaviour GetGrabBehaviour()
    {
        return grabBehaviour;
    }

    public Animator GetAnimator() { return m_animator; }

    /// <summary>
    ///  Set the animation back to running, used in conjection with a trigger to reset to idle animation
    /// </summary>
    public void ReturnToIdle()
    {
        ChangeState(PLAYER_STATE.Running);
    }


    /// <summary>
    /// Changes the player state, this will also stop all animations that are active and change the player parameters
    /// </summary>
    /// <param name="pState"> player state to change to</param>
    public void ChangeState(PLAYER_STATE pState)
    { 

        this.pState = pState;
        // Every state change cancels the current sprint contribution to speed and to the animator.
        sprintBehaviour.sprintSpeed = 0f;

        // Leaving for any state other than Emote interrupts the current animation and clears the
        // emote; entering Emote clears a pending Interrupt trigger so that it can't cut the emote
        // short.
        if(pState != PLAYER_STATE.Emote)
        {
            m_animator.SetTrigger("Interrupt");
            m_emote.ResetEmote();
        }
        else
        {
           m_animator.ResetTrigger("Interrupt");
        }

        switch (this.pState)
        {
            // With an angle of 180 and forwardDirection -1, the player turns to face away from the
            // input and moves along -forward, which is the input direction. Speed restarts from
            // zero.
            case PLAYER_STATE.Pulling:
                maxSpeed = PULL_SPEED;
                enablePlayerMovement = true;
                playerMovementAngle = 180;
                rotationSpeed = PULL_ROTATION;
                SetCollidersActive(true);
                canPlayerInteract = false;
                pushingVector = Vector3.zero;
                m_animator.SetBool("Pull", true);
                m_animator.SetBool("Push", false);
                m_animator.SetBool("Falling", false);
                m_rigidBody.isKinematic = false;
                forwardDirection = -1f;
                deceleration = DECELERATION_NORMAL;
                speed = 0f;

                break;

            case PLAYER_STATE.Running:
                Dragging(false);
                maxSpeed = RUN_SPEED;
                rotationMultiplier = 1f;
                playerMovementAngle = 0;
                rotationSpeed = RUN_ROTATION;
                pushingVector = Vector3.zero;
                forwardDirection = 1f;
                SetCollidersActive(true);
                m_rigidBody.isKinematic = false;
                m_animator.SetBool("Pull", false);
                m_animator.SetBool("Push", false);
                m_animator.SetBool("Repairing", false);

                m_animator.SetBool("Spinning", false);

                deceleration = DECELERATION_NORMAL;

                sprintBehaviour.GetRunParticle().Play();
                
                // canPlayerInteract is not turned on at once; it becomes true 0.03 s later through
                // GameManager's delayed invoke.
                GameManager.m_instance.InvokeActionAfterTime(0.03f, () => {
                    canPlayerInteract = true;
                });

                // The collider check runs again after the colliders are re-enabled above.
                colliderCheck.CheckIfInCollider();
                break;

            // Kinematic body, disabled colliders and disabled movement let Update move the
            // transform directly towards moveItselfTargetPosition without physics interfering.
            case PLAYER_STATE.MovingItself:
                Dragging(false);
                maxSpeed = RUN_SPEED;
                playerMovementAngle = 0;
                canPlayerInteract = false;
                enablePlayerMovement = false;
                pushingVector = Vector3.zero;
                m_rigidBody.isKinematic = true;
                m_animator.SetBool("Falling", false);
                m_animator.SetBool("Falling", false);
                m_animator.SetBool("Pull", false);
                m_animator.SetBool("Push", false);

                deceleration = DECELERATION_NORMAL;

                SetCollidersActive(false);

                break;

            // DECELERATION_PUSH makes speed converge faster than in the other states, so pushing
            // responds sooner to the stick being released.
            case PLAYER_STATE.Pushing:
                maxSpeed = PUSH_SPEED;
                canPlayerInteract = false;
                enablePlayerMovement = true;
                SetCollidersActive(true);

                playerMovementAngle = 180;
                rotationMultiplier = 1f;
                m_animator.SetBool("Push", true);
                m_animator.SetBool("Pull", false);
                m_rigidBody.isKinematic = false;
                m_animator.SetBool("Falling", false);
                deceleration = DECELERATION_PUSH;
                break;
            // Driving does not change the speed or rotation fields; Move only smooths the steering
            // axis while in this state.
            case PLAYER_STATE.Driving:
                m_rigidBody.isKinematic = true;
                canPlayerInteract = false;
                sprintBehaviour.GetRunParticle().Stop();
                SetCollidersActive(false);
                m_animator.SetBool("Falling", false);
                break;
            case PLAYER_STATE.Spinning:
                m_rigidBody.isKinematic = true;
                canPlayerInteract = false;
                m_animator.SetBool("Spinning", true);
                m_animator.SetBool("Falling", false);
                break;
            case PLAYER_STATE.Repairing:
                m_rigidBody.isKinematic = true;
                canPlayerInteract = false;
                enablePlayerMovement = false;
                m_animator.SetBool("Falling", false);

                m_animator.SetBool("Repairing", true);
                break;
        }


    }

    public Vector3 ReturnPosition()
    {
        // Returns the origin if called before Init has stored the transform.
        if (m_playerTransform == null)
            return Vector3.zero;

        return m_playerTransform.position;
    }

    /// <summary>
    /// Stores the target, the look position and the optional callback before entering MovingItself;
    /// Update then walks the player there and invokes the callback once.
    /// </summary>
    public void SetMovingItself(Vector3 moveItselfTarget, Vector3 lookPosition, MovingItselfFinished _val = null)
    {
        movingItselfCallback = _val;
        moveItselfTargetPosition = moveItselfTarget;
        moveItselfTargetLookPos = lookPosition;
        ChangeState(PLAYER_STATE.MovingItself);
    }

    public void SetTired(bool _state)
    {
        if(_state)
        {
            slowDownSpeed = SLOW_DOWN_SPEED;
            return;
        }

        slowDownSpeed = 1f;
    }

    /// <summary>
    /// Moves the player
    /// </summary>
    /// <param name="angle">the angle to move the player towards</param>
    /// <param name="aState">the movement input state</param>
    /// <param name="magnitude">the stick input rating</param>
    public void Move(float angle, MovementInputController.State aState, float magnitude)
    {

        if(!enablePlayerMovement)
        {
            return;
        }

        if (pState == PLAYER_STATE.Pulling || pState == PLAYER_STATE.Pushing || pState == PLAYER_STATE.Running)
        {
            switch (aState)
            {
                case MovementInputController.State.CLICKED:
                    {
                        // When pulling, the held object's rotation is clamped and its mass is
                        // chosen. CheckForStairs, under the player and then under the object, sets
                        // the mass to 40 on a slope; when both are on flat ground, the mass
                        // becomes 150.
                        if(pState == PLAYER_STATE.Pulling)
                        {
                            Dragging(true);
                            if(m_interactable != null)
                            {
                                m_interactable.ClampRigidbodyRotation();
                                isOnStairs = CheckForStairs(transform.position);
                                if (!isOnStairs)
                                {
                                    isOnStairs = CheckForStairs(m_interactable.m_transform.position);
                                }

                                if(!isOnStairs)
                                {
                                    m_interactable.SetRigidbodyMass(150);
                                }
                            }
                        }


                        if (pushingVector == Vector3.zero)
                        {
                            // Rotation is skipped in push mode. Per step with 0.02 s, the blend
                            // factor is 0.4 at RUN_ROTATION and 0.08 at PULL_ROTATION.
                            m_rigidBody.rotation = Quaternion.Lerp(m_rigidBody.rotation, Quaternion.Euler(0, angle + playerMovementAngle, 0), Time.deltaTime * rotationSpeed * rotationMultiplier);
                            
                        }
                       
                        animatorAcceleration = 1f;
                        targetSpeed = maxSpeed * magnitude * slowDownSpeed;

                        break;
                    }
                case MovementInputController.State.NOT_USED:
                    {
                        if(pState == PLAYER_STATE.Pushing)
                        {
                            SetXAxisAnimator(0);
                        }

                        targetSpeed = 0;
                        animatorAcceleration = 0.5f;
                        Dragging(false);
                        break;
                    }
            }


            // Sprint adds 30% of sprintSpeed on top of the target; for example, target 4 with
            // sprintSpeed 1 approaches 4.3.
            speed = Mathf.Lerp(speed, targetSpeed + sprintBehaviour.sprintSpeed * 0.3f, Time.deltaTime * 4.0f * deceleration);
            if (pushingVector == Vector3.zero)
            {
                animatorSpeed = Mathf.Lerp(animatorSpeed, targetSpeed, Time.deltaTime * ACCELERATION * animatorAcceleration);
                // The animator speed is normalised by the effective max speed, so a full run reads
                // 1 plus any sprintSpeed.
                m_animator.SetFloat("Speed", (animatorSpeed / (maxSpeed * slowDownSpeed) + sprintBehaviour.sprintSpeed));
            }
            else
            {
                // The sign of the animator speed follows -dot: moving against the facing direction
                // gives a positive value, and moving along it a negative one.
                float dot = Vector3.Dot(GetMovementAxisByPushingVector(), transform.forward);
                animatorSpeed = Mathf.Lerp(animatorSpeed, targetSpeed * -dot, Time.deltaTime * 8.0f * animatorAcceleration);
                m_animator.SetFloat("Speed", (animatorSpeed / (maxSpeed * slowDownSpeed) + (-dot) * sprintBehaviour.sprintSpeed));
            }

            CheckForGroundBelow();

            // Pushing always reaches the move code, so sideways shuffling works even when the
            // forward speed has decayed.
            if (Mathf.Abs(animatorSpeed) >= 0.01f || pState == PLAYER_STATE.Pushing)
            {
                if (GameManager.enablePlayerInput && enablePlayerMovement)
                {
                    if (pushingVector == Vector3.zero)
                    {

                        Vector3 translation = m_playerTransform.forward * speed * forwardDirection * Time.deltaTime;
                        // Motion is scaled by a factor from a short forward raycast, which slows
                        // the player when facing into a wall.
                        WalkForwardDirCheck(out float forwardDir);
                        m_rigidBody.MovePosition(m_rigidBody.position + translation * forwardDir);
                        return;
                    }
                    else
                    {
                        Dragging(Mathf.Abs(speed) > 0.1f);
                        Vector3 translation = GetMovementAxisByPushingVector() * Time.deltaTime * speed;
                        Vector3 translationXAxis = Vector3.zero;
                        // The stick's component along the player's right vector drives sideways
                        // shuffling.
                        float xAxisDot = Vector3.Dot(new Vector3(m_movementInputSystem.moveAxis.x, 0, m_movementInputSystem.moveAxis.y), transform.right);

                        // Sideways motion is allowed only when the stick has almost nothing along
                        // the push axes. For example, with pushingVector (1,0,0) and the stick at
                        // (0,1), the masked axis is zero, so shuffling applies; with the stick at
                        // (1,0), it is (1,0,0) and sideways motion is cancelled.
                        if (GetMovementAxisByPushingVector().sqrMagnitude <= 0.1f)
                        {
                            translationXAxis = xAxisDot * transform.right;
                        }
                        else
                        {
                            xAxisDot = 0f;
                        }
                        SetXAxisAnimator(xAxisDot);

                        // If either movement would take the player or the held object onto sloped
                        // ground, this step does not move.
                        if (!CanPushConveyer(translationXAxis) || !CanPushConveyer(GetMovementAxisByPushingVector()))
                            return;

                        // The sprint boost for sideways motion is limited to between 1 and 1.2.
                        float extraSpeed = Mathf.Clamp(sprintBehaviour.sprintSpeed, 1.0f, 1.2f);

                        // Sideways motion uses 35% of the current speed.
                        m_rigidBody.MovePosition(m_rigidBody.position  + translation +  translationXAxis * Time.deltaTime * speed * 0.35f * extraSpeed);
                        return;
                    }

                }
            }

            // Reached only when no movement was applied; horizontal velocity decays towards zero
            // while vertical velocity is kept.
            m_rigidBody.velocity = Vector3.Lerp(m_rigidBody.velocity, new Vector3(0, m_rigidBody.velocity.y, 0), Time.deltaTime * 2.0f);
        }
        else if (pState == PLAYER_STATE.Driving)
        {
            m_currentxAxis = Mathf.Lerp(m_currentxAxis, m_movementInputSystem.moveAxis.x, Time.deltaTime * 5.0f);
            m_animator.SetFloat("xAxis", m_currentxAxis);
        }
    }

    /// <summary>
    /// Masks the stick by the absolute push components; for example, pushingVector (0,0,-1) with
    /// the stick at (0.5,0.8) gives (0,0,0.8).
    /// </summary>
    Vector3 GetMovementAxisByPushingVector()
    {
        Vector2 playerMoveInput = new Vector2(m_movementInputSystem.moveAxis.x, m_movementInputSystem.moveAxis.y);
        return new Vector3(Mathf.Abs(pushingVector.x) * playerMoveInput.x, 0, Mathf.Abs(pushingVector.z) * playerMoveInput.y);
    }

    void CheckForGroundBelow()
    {
        // The extra fall acceleration is applied before the early return, so it continues even
        // while holding an object.
        if(isFalling)
        {
            m_rigidBody.velocity += (Vector3.down * 0.25f);
        }

        if (m_interactable != null || !enablePlayerMovement)
            return;


        // Hysteresis: falling starts below -2 vertical velocity and ends only once it rises above
        // -0.5, which avoids flicker around one threshold.
        if (!isFalling && m_rigidBody.velocity.y < -2)
        {
            isFalling = true;
            m_animator.SetBool("Falling", true);
            return;
        }
        if (isFalling && m_rigidBody.velocity.y > -0.5f)
        {
            isFalling = false;
            m_animator.SetBool("Falling", false);
        }
        
    }


    /// <summary>
    /// Trigger an animation while making sure the animation is playing before continuing with the callback check
    /// </summary>
    /// <param name="trigger"> the animation to trigger</param>
    /// <param name="_animationAction"> a callback pointer that is called once the animation has finished</param>
    public void SetTrigger(string trigger, CheckAnimationAction _animationAction = null)
    {
        m_animator.SetTrigger(trigger);

        if (_animationAction != null)
        {
            StartCoroutine(SetTriggerCallback(_animationAction));
        }

    }

    void SetXAxisAnimator(float _val)
    {
        // Eases the animator "xAxis" value towards the requested one rather than setting it
        // outright.
        _val = Mathf.Lerp(m_animator.GetFloat("xAxis"), _val, Time.deltaTime * 6.0f);
        m_animator.SetFloat("xAxis", _val);
    }

    void WalkForwardDirCheck(out float _forwardDir)
    {

        // The factor is 1.5 minus how directly the player faces the hit surface: a wall straight
        // ahead (dot -1) gives 0.5, and a surface whose normal is perpendicular to forward (dot 0)
        // gives 1.5. With no hit within 0.5 units, the factor is 1.
        if(Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, 0.5f, colliderCheck.GetMask()))
        {
            _forwardDir = DECELERATION_NORMAL - Mathf.Abs(Vector3.Dot(transform.forward, hit.normal));
            return;
        }

        _forwardDir = 1.0f;

    }

    /// <summary>
    /// Runs as the death timer's finish callback. It places the player at this index's spawn point
    /// and restores the scale that Die set to zero.
    /// </summary>
    void Respawn()
    {
        SetCollidersActive(true);
        m_playerTransform.position = GameManager.ReturnCurrentLevelStage().ReturnSpawnPoint((int)playerIndex);
        m_playerTransform.localScale = Vector3.one;
        enablePlayerMovement = true;
        m_animator.SetTrigger("Interrupt");
        m_emote.ResetEmote();
        ChangeState(PLAYER_STATE.Running);
        m_rigidBody.isKinematic = false;
    }

    /// <summary>
    /// Always allows movement when nothing is held. Otherwise it probes 0.5 units ahead of the
    /// object and 0.2 ahead of the player, both raised by half the up vector. On a slope, it eases
    /// the animator to a stop and returns false.
    /// </summary>
    bool CanPushConveyer(Vector3 _dir)
    {
        Vector3 up = transform.up * 0.5f;
        if (m_interactable == null)
            return true;

        if (CheckForStairs(m_interactable.m_transform.position + _dir * 0.5f + up) ||
            CheckForStairs(transform.position + _dir * 0.2f + up))
        {

            animatorSpeed = Mathf.Lerp(animatorSpeed, 0, Time.deltaTime * 12.0f * animatorAcceleration);
            m_animator.SetFloat("Speed", animatorSpeed / maxSpeed);
            SetXAxisAnimator(0);

            return false;
        }

        return true;

    }

    /// <summary>
    /// Check for a ramp by raycasting below a position
    /// </summary>
    /// <param name="_pos"> the from position</param>
    /// <returns></returns>
    bool CheckForStairs(Vector3 _pos)
    {

        // Casts 1 unit down, ignoring the Player and Ignore Raycast layers. Any hit whose normal
        // differs from straight up by more than 0.01 in y counts as a slope, and as a side effect
        // it sets the held object's mass to 40.
        if(Physics.Raycast(_pos, Vector3.down, out RaycastHit hitInfo, 1.0f, ~(LayerMask.GetMask(new string[] { "Player" }) + LayerMask.GetMask(new string[] { "Ignore Raycast" }))))
        {
            if(Mathf.Abs(hitInfo.normal.y - 1.0f) > 0.01f)
            {
                m_interactable.SetRigidbodyMass(40f);

                return true;
            }
        }

        return false;

    }

    void ResetRigidbody()
    {

        if (m_rigidBody == null)
        {
            m_rigidBody = gameObject.AddComponent<Rigidbody>();
            m_rigidBody.constraints = RigidbodyConstraints.FreezeRotation;
            m_rigidBody.mass = 75;

            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            m_rigidBody.detectCollisions = true;
            m_rigidBody.ResetCenterOfMass();
            m_rigidBody.ResetInertiaTensor();
        }

    }

    /// <summary>
    /// Toggles every collider on this GameObject, as gathered in Init.
    /// </summary>
    void SetCollidersActive(bool _state)
    {
        for (int i = 0; i < m_colliders.Length; i++)
        {
            m_colliders[i].enabled = _state;
        }
    }

    /// <summary>
    /// Returns the current player state
    /// </summary>
    /// <returns></returns>
    public PLAYER_STATE GetPlayerState()
    {
        return pState;
    }

    public void Die()
    {
        // Ignored when already dead, and while driving with an object held.
        if (pState != PLAYER_STATE.Dead)
        {
            if (pState == PLAYER_STATE.Driving && m_interactable != null)
                return;

            grabBehaviour.ReleaseBox();
            GameManager.CreateFX("DieParticle", transform.position,null, 0,0);
            m_rigidBody.isKinematic = true;
            SetCollidersActive(false);
            enablePlayerMovement = false;
            canPlayerInteract = false;
            // Zero scale hides the model, and only the yaw of the rotation is kept.
            m_playerTransform.localScale = Vector3.zero;
            m_playerTransform.eulerAngles = new Vector3(0, m_playerTransform.eulerAngles.y, 0);
            // Set directly rather than through ChangeState, so none of the per-state setup runs;
            // Respawn returns to Running through ChangeState.
            pState = PLAYER_STATE.Dead;

            // One death timer is instantiated and then reused on each later death.
            if (deathTimerCurrent == null)
            {
                deathTimerCurrent = Instantiate(m_deathTimer);
            }

            deathTimerCurrent.SetTimer(new DeathTimer.OnTimerFinish(Respawn), 4);
            deathTimerCurrent.transform.position = transform.position + Vector3.up * 2;

            
            if (m_interactable != null)
            {
                m_interactable.ReturnToIdle();
            }
            m_keybindPopUp.SetActiveAndUpdate(false);
            m_keybindPopUpExtra.SetActiveAndUpdate(false);

        }
    }

    /// <summary>
    /// Release an interactable object manually
    /// </summary>
    public void ReleaseObject()
    {
        if (m_interactable != null)
        {
            m_interactable.ReturnToIdle();
        }
    }

    // Update is called once per frame
    void Update()
    {

        switch (pState)
        {
            case PLAYER_STATE.MovingItself:
                // The player walks at 4 units per second, turning towards its path, until within
                // 0.1 units of the target. It then turns to face the look position, and within 5
                // degrees it snaps position and rotation, fires the callback once and zeroes both
                // speeds.
                if (Vector3.Distance(m_playerTransform.position, moveItselfTargetPosition) > 0.1f)
                {
                    m_playerTransform.position = Vector3.MoveTowards(m_playerTransform.position, moveItselfTargetPosition, Time.deltaTime * 4.0f);
                    m_playerTransform.rotation = Quaternion.Lerp(m_playerTransform.rotation, Quaternion.Euler(0, Mathf.Atan2(moveItselfTargetPosition.x - m_playerTransform.position.x, moveItselfTargetPosition.z - m_playerTransform.position.z) * Mathf.Rad2Deg, 0), Time.deltaTime * 8.0f);

                    if (m_animator.GetFloat("Speed") != 1)
                    {
                        m_animator.SetFloat("Speed", Mathf.Lerp(m_animator.GetFloat("Speed"), 1, Time.deltaTime * 15.0f));
                    }
                }
                else
                {
                    if (m_animator.GetFloat("Speed") != 0)
                    {
                        // This blend uses a fixed 0.5 per frame rather than a time-scaled rate.
                        m_animator.SetFloat("Speed", Mathf.Lerp(m_animator.GetFloat("Speed"), 0, 0.5f));
                    }
                    Vector3 lookEulerAngles = new Vector3(0, Mathf.Atan2(moveItselfTargetLookPos.x - m_playerTransform.position.x, moveItselfTargetLookPos.z - m_playerTransform.position.z) * Mathf.Rad2Deg, 0);
                    if (Quaternion.Angle(Quaternion.Euler(lookEulerAngles), m_playerTransform.rotation) > 5)
                    {
                         m_playerTransform.rotation = Quaternion.Lerp(m_playerTransform.rotation, Quaternion.Euler(lookEulerAngles), Time.deltaTime * 12.0f);
                    }
                    else
                    {
                        m_playerTransform.rotation = Quaternion.Euler(lookEulerAngles);
                        m_playerTransform.position = moveItselfTargetPosition;
                        
                        if (movingItselfCallback != null)
                        {
                            movingItselfCallback();
                            movingItselfCallback = null;
                        }
                        speed = 0;
                        animatorSpeed = 0;
                    }
                }
                break;
        }

        // These run every frame in every state, including while dead or moving itself.
        sprintBehaviour.UpdateBehaviour(targetSpeed);
        m_movementInputSystem.InputUpdate();
        AnimationActionCallbackCheck();

    }
    void Dragging(bool _state)
    {
        // Acts only on a change, so repeated calls with the same value don't touch the sound
        // instance.
        if (_state == isDraggingItem)
            return;

        isDraggingItem = _state;
        draggingSound.setPaused(!isDraggingItem);
        
    }

    IEnumerator SetTriggerCallback(CheckAnimationAction _animationAction)
    {

        // The short wait gives the animator time to begin the transition, so the next clip on
        // layer 0 can be read. With no transition underway, the callback is dropped.
        yield return new WaitForSeconds(0.05f);

        AnimatorClipInfo[] clipInfo = m_animator.GetNextAnimatorClipInfo(0);

        if(clipInfo.Length != 0)
        {
            animationActionTime = clipInfo[0].clip.length;
            animationAction = _animationAction;
        }

    }

    private void AnimationActionCallbackCheck()
    {

        if(animationAction != null )
        {
            // Counts frame time up to the stored clip length, then fires the callback once and
            // clears it.
            if (currentAnimationActionTime < animationActionTime)
            {
                
                currentAnimationActionTime += Time.deltaTime;

            }
            else
            {
                animationAction();
                currentAnimationActionTime = 0;
                animationAction = null; 
            }
        }
 
    }

    private void FixedUpdate()
    {
        Move(m_movementInputSystem.angle, m_movementInputSystem.state, m_movementInputSystem.magnitude);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("ObjectiveReach"))
            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.REACH_POINT));
    }
}
