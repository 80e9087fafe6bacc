/*
 * Wraps a Unity transform as an object that players grab and then pull or push onto a Placement.
 * It moves the object through a state cycle: Idle finds the nearest eligible player, shows the key
 * prompt and calls Grab on the interaction press, which sets MOVED; MoveToConstruction sets
 * CONSTRUCTING, and Place snaps the object onto the placement as PLACED. ReturnToIdle undoes any
 * of these and frees the player. The methods share m_playerInteracting, m_currentPlacement and
 * objState. Most paths dereference the helper that matches objType, so SetPullableObject or
 * SetPushableObject must run after construction.
 */
using UnityEngine;
using FMODUnity;

public class InteractableObject
{
    /// <summary>
    /// Each sound name is appended to SoundSystem.SFX_PATH to form the FMOD event path passed to
    /// RuntimeManager.PlayOneShot.
    /// </summary>
    const string PLACE_CONVEYOR_SOUND = "placeConveryorSound";
    const string WHOOSH_SOUND = "wooshSound";
    const string GRAB_SOUND = "grab";

    /// <summary>
    /// Within this class, Grab sets MOVED, MoveToConstruction sets CONSTRUCTING, Place sets PLACED
    /// and ReturnToIdle sets IDLE. ReturnToIdle treats AWAITING_PLACEMENT like CONSTRUCTING and
    /// PLACED when it frees the placement.
    /// </summary>
    public enum OBJECT_STATE
    {
        IDLE,
        MOVED,
        CONSTRUCTING,
        AWAITING_PLACEMENT,
        PLACED,
        DRIVEN
    }

    public enum OBJECT_TYPE
    {
        PULLABLE,
        PUSHABLE
    }

    public Transform m_transform { get; protected set; }
    /// <summary>
    /// Holds the closest free grab point for the player in range. Its index selects from
    /// m_grabPoints and is refreshed by IsCurrentGrabPointExist.
    /// </summary>
    public PlayerManager.DistancePointer m_grabPointsPointer;
    public Transform[] m_grabPoints;
    public OutlineManager m_outlineEffect { get; protected set; }
    private Renderer m_renderer;
    public Player m_currentPlayerInRange { get; protected set; }
    /// <summary>
    /// Must be non-null before Place or MoveToConstruction is called, because both dereference it
    /// without a check. ReturnToIdle clears it.
    /// </summary>
    public Placement m_currentPlacement;
    public OBJECT_STATE objState = OBJECT_STATE.IDLE;

    /// <summary>
    /// While true, Idle hides the prompts, drops the player in range and refuses interaction.
    /// IdleInteraction also skips the prompt.
    /// </summary>
    public bool isSpinning { get; set; }
    public Vector3 grabOffsetPushable { get; set; }

    /// <summary>
    /// Set by SetOnGrabCD during Grab. It only clears through RefreshGrabCooldown, after
    /// GRAB_COOLDOWN seconds of accumulated frame time.
    /// </summary>
    public bool isOnGrabCooldown { get; protected set; }
    private const float GRAB_COOLDOWN = 1f;
    private float grabCooldownDelta;

    private OBJECT_TYPE objType;

    /// <summary>
    /// Added to the grab point while a pullable is held, and destroyed on ReturnToIdle or
    /// MoveToConstruction.
    /// </summary>
    private SpringJointOnBreak currentJointOnBreak;

    private PullableObject m_pullableObject;
    private PushableObject m_pushableObject;

    private Material mainMaterial;
    private Texture highlightedTextr;
    private Texture normalTextr;
    private Transform m_grabPlaceholder;

    /// <summary>
    /// A kinematic Rigidbody that Place adds to the mesh collider's object. ReturnToIdle and
    /// MoveToConstruction destroy it, so each Place adds a fresh one.
    /// </summary>
    private Rigidbody m_conveyerTrackRigidbody;

    private Transform m_currentGrabPoint;

    private Animator m_animator;

    /// <summary>
    /// The player currently holding or constructing this object. This is separate from
    /// m_currentPlayerInRange, which is only the candidate shown the prompt.
    /// </summary>
    private Player m_playerInteracting;
    private MeshCollider m_meshCollider;

    private TrailRenderer[] m_trails;

    /// <summary>
    /// Serves both as the radius for finding players in SetPlayerInRange and as the height Place
    /// lifts the interacting player by when the placement has no standing position.
    /// </summary>
    public const float INTERACTION_DISTANCE = 1.5f;
    /// <summary>
    /// SetRigidbodyMass writes values like these onto the pullable's rigidbody.
    /// </summary>
    public const float NORMAL_MASS = 150;
    public const float STAIRS_MASS = 40;

    public const float OUTLINE_WIDTH = 4f;

    public Vector2 deltaMovementSpeed;
    /// <summary>
    /// Holds yaw Euler angles in degrees (0, y, 0), not a direction. Rotate writes it and Place
    /// turns it into a rotation with Quaternion.Euler.
    /// </summary>
    public Vector3 m_forwardAxis = Vector3.zero;
    /// <summary>
    /// Static, so every constructor call overwrites the one mask shared by all instances. Inverted,
    /// it makes the grab point overlap checks ignore the Player, Ignore Raycast and Interacting
    /// layers.
    /// </summary>
    private static LayerMask layerMask;

    /// <summary>
    /// Captured once at construction; Respawn returns the object here.
    /// </summary>
    private Vector3 startingPosition;
    private Collider[] allColliders;

    public InteractableObject(Transform _transform, Renderer _renderer, Transform _grabPlaceholder, OBJECT_TYPE _objType, Texture _highlightedTextr)
    {
        m_transform = _transform;
        m_renderer = _renderer;

        // Stores the original texture of material slot 1 so that SetRendererTex(false) can restore
        // it after highlighting. If the renderer has only one material, it stays null.
        if (m_renderer != null && m_renderer.sharedMaterials.Length > 1)
        {
            normalTextr = m_renderer.sharedMaterials[1].GetTexture("_MainTex");
        }

        highlightedTextr = _highlightedTextr;
        m_grabPlaceholder = _grabPlaceholder;
        startingPosition = _transform.position;

        // Grab points are the placeholder's children in child order, and the pointer index and the
        // Grab argument both index into this array.
        m_grabPoints = new Transform[m_grabPlaceholder.childCount];
        SetGrabPoints();

        m_outlineEffect = OutlineManager.Init(_renderer);

        m_meshCollider = m_transform.GetComponentInChildren<MeshCollider>();

        m_animator = m_transform.GetComponent<Animator>();

        m_trails = m_transform.GetComponentsInChildren<TrailRenderer>();

        objType = _objType;

        layerMask = LayerMask.GetMask("Player", "Ignore Raycast", "Interacting");

        allColliders = m_transform.GetComponentsInChildren<Collider>();

        // Pullables start on the Interacting layer, which the grab point overlap checks ignore, so
        // their own colliders do not block their grab points.
        if (_objType == OBJECT_TYPE.PULLABLE)
        {
            SetCollidersLayer(LayerMask.NameToLayer("Interacting"));
        }
    }

    public void Respawn()
    {
        // Resets the position first so that ReturnToIdle's one-unit drop for raised pullables
        // works from the start position.
        m_transform.position = startingPosition;
        ReturnToIdle();

        GameManager.CreateFX("DieParticle", m_transform.position, null, 0.5f);
    }

    public Rigidbody ReturnRigidbody()
    {
        // Pushables have no rigidbody reference here, so this returns null for them.
        if (m_pullableObject != null)
        {
            return m_pullableObject.m_rb;
        }

        return null;
    }

    public void SetPullableObject(PullableObject _pullable)
    {
        m_pullableObject = _pullable;

        // An object that starts on a built placement is snapped there at once through Place(true),
        // which skips the player effects. Place requires m_currentPlacement, so it is assigned
        // first.
        if (m_pullableObject.m_alreadyBuiltPlacement != null)
        {
            m_currentPlacement = m_pullableObject.m_alreadyBuiltPlacement;

            if (m_pullableObject.m_rb != null)
            {
                m_pullableObject.m_rb.isKinematic = true;
            }

            // This direction is overwritten in Place(true), which sets m_forwardAxis to the
            // transform's yaw angles.
            m_forwardAxis = m_transform.forward;
            Place(true);
        }
    }

    public void SetPushableObject(PushableObject _pushable)
    {
        m_pushableObject = _pushable;

        // Pushables linked to a filler or packing conveyor keep their current collider layers; the
        // others move to Interacting.
        if (m_pushableObject.ReturnFillerConveyor() == null && m_pushableObject.ReturnPackingConveyor() == null)
        {
            SetCollidersLayer(LayerMask.NameToLayer("Interacting"));
        }
    }

    public void SetRigidbodyMass(float _mass)
    {
        // Does nothing for pushables or before SetPullableObject has been called.
        if (m_pullableObject == null)
        {
            return;
        }

        // Writes only when the mass differs, so calling this every frame with the same value
        // leaves the rigidbody untouched.
        if (m_pullableObject.m_rb != null && _mass != m_pullableObject.m_rb.mass)
        {
            m_pullableObject.m_rb.mass = _mass;
        }
    }

    public void RefreshGrabCooldown()
    {
        if (isOnGrabCooldown)
        {
            // Adds the frame time on each call. At 60 frames per second, about 60 calls reach the
            // 1 second limit, and then the counter resets to 0.
            grabCooldownDelta += Time.deltaTime;
            if (grabCooldownDelta >= GRAB_COOLDOWN)
            {
                isOnGrabCooldown = false;
                grabCooldownDelta = 0;
            }
        }
    }

    private void SetOnGrabCD(bool _isTutorialPart = false, InteractionBubble _interactiveBubble = null)
    {
        isOnGrabCooldown = true;
        // The bubble is dereferenced only on the tutorial path, so non-tutorial callers may pass
        // null.
        if (_isTutorialPart)
        {
            _interactiveBubble.SetActiveAndUpdate(false);
        }
    }

    /// <summary>
    /// Sets the object on Placement position.
    /// </summary>
    public void Place(bool _isPlacedOnStart = false)
    {
        // A placement whose CurrentStandingPos is zero gets the player moved up by 1.5 units,
        // which lifts them clear of the object landing at the placement position.
        if (m_playerInteracting != null && m_currentPlacement.CurrentStandingPos == Vector3.zero)
        {
            m_playerInteracting.m_playerTransform.position += Vector3.up * INTERACTION_DISTANCE;
        }

        if (objType == OBJECT_TYPE.PULLABLE)
        {
            // Placed pullables leave the Interacting layer and move to ExcludeFromCombining.
            SetCollidersLayer(LayerMask.NameToLayer("ExcludeFromCombining"));

            if (!_isPlacedOnStart)
            {
                Placement.SwitchAllPlacementsOffFX(m_playerInteracting);

                // The non-start path dereferences m_playerInteracting throughout, so a player must
                // be interacting. Here the stored yaw is applied; for example, m_forwardAxis (0,
                // 90, 0) turns the object to face +X.
                m_transform.rotation = Quaternion.Euler(m_forwardAxis);

                RotationUI rotationUI = RotationUI.ReturnRotationUIByPlayer(m_playerInteracting);

                CameraController.m_instance.Shake();

                GameManager.CreateFX("HitGround", m_currentPlacement.transform.position + Vector3.up * 0.5f);

                if (rotationUI != null)
                {
                    rotationUI.SetRotationUIActive(false);
                }

                if (m_pullableObject.windArea != null)
                {
                    m_pullableObject.windArea.SetInteracting(false, null);
                }

                m_animator.SetTrigger("Place");

                m_playerInteracting.inputManager.Rumble(true, 0.1f, 0.123f, 0.234f);

                m_playerInteracting.m_keybindPopUp.ChangeTargetAndIcon(m_transform, KeyBindPopup.ACTION.EDIT);

                m_playerInteracting.enablePlayerMovement = true;
            }

            SetRendererTex();
        }

        // Paired with the Destroy calls in ReturnToIdle and MoveToConstruction, which remove this
        // kinematic body when the object leaves the placement.
        m_conveyerTrackRigidbody = m_meshCollider.gameObject.AddComponent<Rigidbody>();

        objState = OBJECT_STATE.PLACED;

        if (m_pushableObject != null)
        {
            SetRendererTex();
            DriveableConveyor dr = m_pushableObject.ReturnDriveableConveyor();
            if (dr != null)
            {
                // Only pushables with a driveable conveyor report to the placement whether this
                // spot is the correct one.
                m_currentPlacement.SetCorrect(dr.CheckIfCorrectPlace(m_currentPlacement.transform));
            }

            m_pushableObject.SetArrowIndicatorActive(false, Vector3.zero);
        }

        m_currentPlacement.SetAsUsed(m_renderer);

        m_conveyerTrackRigidbody.isKinematic = true;
        SetTrailsActive(false);

        // Snaps the object to the exact placement position regardless of where it was carried.
        m_transform.position = m_currentPlacement.transform.position;

        m_meshCollider.enabled = true;

        // A normal placement hands control back to the player and clears both sides of the player
        // link before firing the PLACE event. A start-up placement has no player.
        if (!_isPlacedOnStart)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + PLACE_CONVEYOR_SOUND);

            m_playerInteracting.ChangeState(Player.PLAYER_STATE.Running);

            m_playerInteracting.enablePlayerMovement = true;

            m_playerInteracting.m_interactable = null;

            m_playerInteracting = null;

            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.PLACE, m_transform.gameObject));
        }
        else
        {
            // The yaw is read back from the current transform, so a later Rotate or Place begins
            // from the object's authored orientation. The instant trigger skips the placing
            // animation.
            m_forwardAxis = new Vector3(0, m_transform.eulerAngles.y, 0);
            m_animator.SetTrigger("PlaceInstant");
        }

        m_outlineEffect.SetOutlineWidth(0);
    }

    /// <summary>
    /// Rotates object by joystic
    /// </summary>
    public void Rotate(Vector3 _target)
    {
        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.ROTATE, m_transform.gameObject));
        if (objState != OBJECT_STATE.PLACED)
        {
            // Atan2(x, z) gives the yaw measured from +Z. For example, input (1, 0, 1) gives π/4,
            // which is 45 degrees, and input (0, 0, -1) gives 180 degrees. Placed objects ignore
            // rotation, although the ROTATE event still fires.
            Vector3 tempForwardAxis = new Vector3(0, Mathf.Atan2(_target.x, _target.z), 0) * Mathf.Rad2Deg;

            // The whoosh plays only when the snapped yaw actually changes, not on every call with
            // the same stick direction.
            if (tempForwardAxis != m_forwardAxis)
            {
                m_forwardAxis = tempForwardAxis;

                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + WHOOSH_SOUND);
            }   
        }
    }

    /// <summary>
    /// Sets the object on Idle state.
    /// </summary>
    public void ReturnToIdle()
    {
        Placement.SwitchAllPlacementsOffFX(m_playerInteracting);

        SetTrailsActive(false);

        // The object is detached keeping its world position. For pullables, the former parent is
        // then hung under child 1, which reverses the parent swap done when the object was built.
        Transform parent = m_transform.parent;
        m_transform.SetParent(null, true);

        if (objType == OBJECT_TYPE.PULLABLE)
        {
            SetRendererTex(false);
            SetCollidersLayer(LayerMask.NameToLayer("Interacting"));
            if (currentJointOnBreak != null)
            {
                GameObject.Destroy(currentJointOnBreak);
            }

            if (parent != null)
            {
                parent.SetParent(m_transform.GetChild(1), true);
            }

            // Rebuilds the pullable's physics after the joint and parent changes.
            m_pullableObject.RemovePhysics();
            m_pullableObject.SetRigidbody();
        }
        else
        {
            SetRendererTex(false);
            // Conveyor-linked pushables keep their layers, the same rule used in SetPushableObject
            // and Grab.
            if (m_pushableObject.ReturnFillerConveyor() == null && m_pushableObject.ReturnPackingConveyor() == null)
            {
                SetCollidersLayer(LayerMask.NameToLayer("Interacting"));
            }

            deltaMovementSpeed = Vector2.zero;
        }

        // Only states that occupy a placement free it and play the BackToIdle animation. IDLE and
        // MOVED skip this.
        if (objState == OBJECT_STATE.AWAITING_PLACEMENT || objState == OBJECT_STATE.CONSTRUCTING || objState == OBJECT_STATE.PLACED)
        {
            m_animator.SetTrigger("BackToIdle");

            if (m_currentPlacement != null)
            {
                m_currentPlacement.SetAsFree(m_renderer);
            }

            // A pullable at height 1 or more drops one unit; for example, y 1.0 becomes 0.0, while
            // y 0.5 is left as it is.
            if (objType == OBJECT_TYPE.PULLABLE && m_transform.position.y >= 1)
            {
                m_transform.position -= Vector3.up;
            }
        }

        objState = OBJECT_STATE.IDLE;

        // The interacting player is released: they return to Running unless dead, regain movement,
        // and lose their prompts, standing indicator and rotation UI.
        if (m_playerInteracting != null)
        {
            if (m_currentPlacement != null)
            {
                m_currentPlacement.SetReadyForPlacement(false, true, m_playerInteracting);
            }

            if (m_playerInteracting.GetPlayerState() != Player.PLAYER_STATE.Dead)
            {
                m_playerInteracting.ChangeState(Player.PLAYER_STATE.Running);
            }

            m_playerInteracting.m_interactable = null;
            m_playerInteracting.enablePlayerMovement = true;

            m_playerInteracting.m_keybindPopUp.SetActiveAndUpdate(false);
            m_playerInteracting.m_keybindPopUpExtra.SetActiveAndUpdate(false);

            StandingInidcator.SetActive(false, Vector2.zero, m_playerInteracting.playerIndex);

            RotationUI rotationUI = RotationUI.ReturnRotationUIByPlayer(m_playerInteracting);
            if (rotationUI != null)
            {
                rotationUI.SetRotationUIActive(false);
            }
        }

        // The placement reference is cleared after the player block, because that block still uses
        // it to reset the placement's ready state.
        m_currentPlacement = null;

        if (m_meshCollider != null)
        {
            m_meshCollider.enabled = true;
        }

        SetInteractingPlayer(null);

        if (m_conveyerTrackRigidbody != null)
        {
            GameObject.Destroy(m_conveyerTrackRigidbody);
        }
    }

    public void SetInteractingPlayer(Player _player)
    {
        // Writes only when the player changes. Passing null, as ReturnToIdle does, ends the
        // interaction link.
        if (m_playerInteracting != _player)
        {
            m_playerInteracting = _player;
        }
    }

    public Player ReturnInteractingPlayer()
    {
        return m_playerInteracting;
    }

    /// <summary>
    /// Limits torque
    /// </summary>
    public void ClampRigidbodyRotation()
    {
        if (m_pullableObject.m_rb != null)
        {
            // Sets a fixed inertia tensor rotation and adds torque opposite the angular velocity,
            // five times its size. For example, a spin of (0, 2, 0) receives torque (0, -10, 0),
            // which damps the wobble while the object is pulled.
            m_pullableObject.m_rb.inertiaTensorRotation = new Quaternion(0.5f, 0.5f, 0.5f, 1f);
            m_pullableObject.m_rb.AddTorque(-m_pullableObject.m_rb.angularVelocity * 5f);
        }
    }

    /// <summary>
    /// Calculates distances from grab points and stores the pointer to the closest one.
    /// Returns true if a grab point pointer is set.
    /// </summary>
    public bool IsCurrentGrabPointExist()
    {
        if (m_currentPlayerInRange == null)
        {
            return false;
        }

        // The pointer picks the closest of the positions returned by ReturnGrabPointsPos. A null
        // result or index -1 leaves the previously stored pointer in place.
        PlayerManager.DistancePointer pointer = PlayerManager.RefreshDistances(ReturnGrabPointsPos(), m_currentPlayerInRange.ReturnPosition());
        if (pointer != null && pointer.index != -1)
        {
            m_grabPointsPointer = pointer;
        }

        // Because an earlier pointer is kept, this returns true whenever any pointer has been
        // stored and a player is in range, even if every grab point is now blocked.
        if (m_grabPointsPointer != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if conditions of idle interaction are fullfilled.
    /// Sets obj to MOVED state in case of positive check.
    /// Returns true if interaction happened.
    /// </summary>
    public bool Idle()
    {
        bool hasInteracted = false;

        // Spinning or an open dialog suppresses all interaction and releases the candidate player,
        // so their prompts disappear immediately.
        if (isSpinning || Dialog.isDialogEnabled)
        {
            if(m_currentPlayerInRange != null)
            {
                m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(false);
                m_currentPlayerInRange.m_keybindPopUpExtra.SetActiveAndUpdate(false);
                m_currentPlayerInRange = null;
            }
            return false;
        }

        SetPlayerInRange();

        IdleInteraction();

        // Objects without priority give way when the player's grab behaviour already has another
        // box in range. Priority objects skip this check, and a null player is still handled by
        // IsCurrentGrabPointExist.
        if (!IsWithPriority())
        {
            if (m_currentPlayerInRange == null || m_currentPlayerInRange.GetGrabBehaviour().currentBoxInRange != null)
            {
                return false;
            }
        }

        if (IsCurrentGrabPointExist())
        {
            m_outlineEffect.SetOutlineWidth(OUTLINE_WIDTH);
            if (m_currentPlayerInRange.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                // If another player is already holding the object, they are released first, and
                // only this takeover makes Idle return true. A grab of a free object returns
                // false.
                if (m_playerInteracting != null)
                {
                    if (m_currentPlacement != null)
                    {
                        m_currentPlacement.SetReadyForPlacement(false, false);
                    }

                    ReturnToIdle();

                    hasInteracted = true;
                }

                if (m_currentPlayerInRange != null)
                {
                    m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(false);
                }

                // Must be set before Grab, which returns early when m_playerInteracting is null.
                m_playerInteracting = m_currentPlayerInRange;

                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + GRAB_SOUND);

                Grab(m_grabPointsPointer.index);
            }
        }

        return hasInteracted;
    }

    public Transform ReturnCurrentGrabPoint()
    {
        return m_currentGrabPoint;
    }

    /// <summary>
    /// Sets object MOVED state.
    /// </summary>
    public void Grab(int _grabPointIndex)
    {
        if (m_playerInteracting == null)
        {
            return;
        }

        // Sets the grab point that ReturnCurrentGrabPoint exposes and that the joint, the move
        // target and the pushing direction are built from.
        m_currentGrabPoint = m_grabPoints[_grabPointIndex];

        m_playerInteracting.m_interactable = this;

        m_playerInteracting.canPlayerInteract = false;

        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.GRAB, m_transform.gameObject));

        switch (objType)
        {
            case OBJECT_TYPE.PULLABLE:
                SetCollidersLayer(LayerMask.NameToLayer("Interacting"));

                // A SpringJointOnBreak on the grab point links the pullable to the player.
                // ReturnToIdle and MoveToConstruction destroy it.
                currentJointOnBreak = m_currentGrabPoint.gameObject.AddComponent<SpringJointOnBreak>();
                currentJointOnBreak.Init(m_pullableObject);

                // The player walks to the grab point's X and Z at their own height, offset half a
                // unit along the grab point's right. Pulling starts only in the callback, once
                // that move finishes.
                Vector3 grabDiff = new Vector3(m_currentGrabPoint.position.x, m_playerInteracting.ReturnPosition().y, m_currentGrabPoint.position.z) + m_currentGrabPoint.right * 0.5f;
                m_playerInteracting.SetMovingItself(grabDiff, m_currentGrabPoint.position, () =>
                {
                    m_pullableObject.StartPulling();
                });

                // The body is kinematic while the player walks over, and continuous speculative
                // collision is set for the fast movement that follows.
                m_pullableObject.m_rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                m_pullableObject.m_rb.isKinematic = true;

                SetOnGrabCD(m_pullableObject.IsTutorialPart, m_pullableObject.InteractableBubble);

                if (m_pullableObject.windArea != null)
                {
                    m_pullableObject.windArea.SetActive(false);
                }

                break;
            case OBJECT_TYPE.PUSHABLE:
                if (m_pushableObject.ReturnFillerConveyor() == null && m_pushableObject.ReturnPackingConveyor() == null)
                {
                    SetCollidersLayer(LayerMask.NameToLayer("Interacting"));
                }

                if (m_currentPlacement != null)
                {
                    m_animator.SetTrigger("BackToIdle");
                }

                m_pushableObject.SetArrowIndicatorActive(false, Vector3.zero);

                // Pushables send the player to the grab point's first child, and pushing starts
                // only when the player arrives. The push direction is the grab point's right axis.
                m_playerInteracting.SetMovingItself(m_grabPoints[_grabPointIndex].GetChild(0).position, m_currentGrabPoint.position, () =>
                {
                    m_pushableObject.StartPushing(m_playerInteracting);
                });

                m_playerInteracting.pushingVector = m_currentGrabPoint.right;

                SetOnGrabCD();

                Placement.RefreshAllPlacementsVisuals();
                break;
        }

        // Both types end in MOVED with trails enabled; Place and ReturnToIdle turn the trails off
        // again.
        objState = OBJECT_STATE.MOVED;

        SetTrailsActive(true);
    }

    /// <summary>
    /// Sets object CONSTRUCTING state.
    /// </summary>
    public void MoveToConstruction()
    {
        // Requires m_currentPlacement and m_playerInteracting to be set, since both are
        // dereferenced without checks below.
        if (currentJointOnBreak != null)
        {
            GameObject.Destroy(currentJointOnBreak);
        }
        
        if (objType == OBJECT_TYPE.PULLABLE)
        {
            if (m_pullableObject.windArea != null)
            {
                m_pullableObject.windArea.SetActive(false);
            }
        }
        else if (m_pushableObject.ReturnFillerConveyor() == null && m_pushableObject.ReturnPackingConveyor() == null)
        {
            SetCollidersLayer(LayerMask.NameToLayer("ExcludeFromCombining"));
        }

        // The placement is freed and switched to constructing for this player. The player's
        // movement then stays off until Place or ReturnToIdle restores it.
        m_currentPlacement.SetAsFree(m_renderer);

        m_currentPlacement.PlacementIsConstructing(m_playerInteracting);

        m_playerInteracting.m_interactable = this;
        m_playerInteracting.enablePlayerMovement = false;

        objState = OBJECT_STATE.CONSTRUCTING;

        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.PREPARE_PLACE, m_transform.gameObject));

        m_currentPlacement.SetReadyForPlacement(false, true);

        if (m_conveyerTrackRigidbody != null)
        {
            GameObject.Destroy(m_conveyerTrackRigidbody);
        }

        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + GRAB_SOUND);

        // An object that is parented or starts on a built placement is detached. For a pullable,
        // the built flag is cleared so it is not treated as pre-placed again, and its former
        // parent is moved under child 1.
        if (m_transform.parent != null || (m_pullableObject != null && m_pullableObject.m_alreadyBuiltPlacement != null))
        {
            Transform _parent = m_transform.parent;
            m_transform.SetParent(null, true);

            if (objType == OBJECT_TYPE.PULLABLE)
            {
                m_pullableObject.m_alreadyBuiltPlacement = null;

                m_animator.SetTrigger("MoveToConstruction");

                m_pullableObject.RemovePhysics();

                if (_parent != null && m_transform.GetChild(1) != null)
                {
                    _parent.SetParent(m_transform.GetChild(1), true);
                }
            }
        }

        // Pushables notify their driveable conveyor, if any, and start the Place animation at this
        // point, not in Place.
        if (m_pushableObject != null)
        {
            if (m_pushableObject.ReturnDriveableConveyor() != null)
            {
                m_pushableObject.ReturnDriveableConveyor().OnPlace();
            }

            m_animator.SetTrigger("Place");
        }
    }

    private void SetRendererTex(bool _placedTextr = true)
    {
        if (highlightedTextr != null && m_renderer != null)
        {
            // The first highlight call copies material slot 1 and caches the copy in mainMaterial,
            // so later calls only swap textures.
            if (mainMaterial == null)
            {
                mainMaterial = new Material(m_renderer.materials[1]);
                m_renderer.sharedMaterials[1] = mainMaterial;
            }

            // true applies the highlight texture used by Place; false restores the texture
            // captured in the constructor.
            if (_placedTextr)
            {
                m_renderer.sharedMaterials[1].SetTexture("_MainTex", highlightedTextr);
            }
            else
            {
                m_renderer.sharedMaterials[1].SetTexture("_MainTex", normalTextr);
            }
        }
    }

    private void SetTrailsActive(bool _isActive)
    {
        for (int i = 0; i < m_trails.Length; i++)
        {
            // Writes only on change, so repeated calls with the same value do not toggle the
            // trails.
            if (m_trails[i].enabled != _isActive)
            {
                m_trails[i].enabled = _isActive;
            }
        }
    }

    /// <summary>
    /// Returns Vector3[] of available GrabPoint's positions. GrabPoint is unavailable if something is
    /// blocking it.
    /// </summary>
    private Vector3[] ReturnGrabPointsPos()
    {
        // The array is as long as m_grabPoints so that indices match. A blocked point keeps the
        // default Vector3.zero instead of being removed.
        Vector3[] arr = new Vector3[m_grabPoints.Length];

        for (int i = 0; i < m_grabPoints.Length; i++)
        {
            // A pushable point is free only if two small spheres of radius 0.1 overlap nothing:
            // one 0.4 above the standing child, the other 0.15 along the point's right.
            if (m_pushableObject != null)
            {
                Collider[] colliders = Physics.OverlapSphere(m_grabPoints[i].GetChild(0).position + m_grabPoints[i].up * 0.4f, 0.1f, ~layerMask);

                Collider[] colliders2 = Physics.OverlapSphere(m_grabPoints[i].position + m_grabPoints[i].right * 0.15f, 0.1f, ~layerMask);

                if (colliders.Length <= 0 && colliders2.Length <= 0)
                {
                    arr[i] = m_grabPoints[i].position;
                    continue;
                }
            }
            else
            {
                // A pullable point uses one sphere of radius 0.2, placed 0.3 along the point's
                // right.
                Vector3 offsetPos = m_grabPoints[i].position + m_grabPoints[i].right * 0.3f;

                Collider[] colliders = Physics.OverlapSphere(offsetPos, 0.2f, ~layerMask);
                if (colliders.Length <= 0)
                {
                    arr[i] = m_grabPoints[i].position;
                    continue;
                }
            }
        }

        return arr;
    }

    /// <summary>
    /// Sets m_currentPlayerInRange.
    /// </summary>
    public void SetPlayerInRange()
    {
        // Only players within 1.5 units of the object's position are considered.
        Player[] players = PlayerManager.PlayersWithinRange(m_transform.position, INTERACTION_DISTANCE);

        for (int i = 0; i < players.Length; i++)
        {
            // The player already holding the object is never offered it again as a candidate.
            if (players[i] == m_playerInteracting)
            {
                continue;
            }

            // The first living player who can interact is claimed only when there is no candidate
            // yet. If a different candidate exists but has left range, that candidate is cleared
            // below and another player can be claimed on the next call.
            if (m_currentPlayerInRange == null && players[i].GetPlayerState() != Player.PLAYER_STATE.Dead && players[i].canPlayerInteract)
            {
                m_currentPlayerInRange = players[i];
                m_currentPlayerInRange.playerInRangeOfInteraction = this;
                return;
            }
            else if (players[i] == m_currentPlayerInRange)
            {
                // A candidate who has died is dropped and the loop continues, so a later player in
                // the list can be claimed in the same call.
                if (m_currentPlayerInRange.GetPlayerState() == Player.PLAYER_STATE.Dead)
                {
                    m_currentPlayerInRange.playerInRangeOfInteraction = null;
                    m_currentPlayerInRange = null;
                }
                else
                {
                    return;
                }
            }
        }

        // Reached only when no candidate was kept or claimed. It hides the prompt, the arrow and
        // the outline, and clears the link on both sides.
        if (m_currentPlayerInRange != null)
        {
            m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(false);
            m_currentPlayerInRange.playerInRangeOfInteraction = null;
        }

        if (objType == OBJECT_TYPE.PUSHABLE)
        {
            m_pushableObject.SetArrowIndicatorActive(false, Vector3.zero);
        }

        m_outlineEffect.SetOutlineWidth(0);
        m_currentPlayerInRange = null;
    }

    //Idle interactions (keybind pop up and arrows)
    private void IdleInteraction()
    {
        // Shows the interaction button for the candidate's input device, aimed at the chosen grab
        // point. The distance passed lets the popup react to how close the player is.
        if (IsCurrentGrabPointExist() && !isSpinning)
        {
            m_currentPlayerInRange.m_keybindPopUp.ChangeButton(m_currentPlayerInRange.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), m_currentPlayerInRange.inputManager.controllerType);

            float dist = Vector3.Distance(m_currentPlayerInRange.ReturnPosition(), m_grabPoints[m_grabPointsPointer.index].position);

            m_currentPlayerInRange.m_keybindPopUp.ChangeTargetAndIcon(m_grabPoints[m_grabPointsPointer.index], KeyBindPopup.ACTION.INTERACT, dist);

            m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(true, m_grabPoints[m_grabPointsPointer.index]);

            if (objType == OBJECT_TYPE.PUSHABLE)
            {
                m_pushableObject.SetArrowIndicatorActive(true, m_grabPoints[m_grabPointsPointer.index].right);
            }
        }
    }

    private void SetGrabPoints()
    {
        // Child order defines grab point indices, so reordering the placeholder's children changes
        // which index each point has.
        for (int i = 0; i < m_grabPlaceholder.childCount; i++)
        {
            m_grabPoints[i] = m_grabPlaceholder.GetChild(i);
        }
    }

    private void SetCollidersLayer(LayerMask _layer)
    {
        // Moves every collider found at construction, including children's, to the given layer.
        for (int i = 0; i < allColliders.Length; i++)
        {
            allColliders[i].gameObject.layer = _layer;
        }
    }

    //Used to give objects priority while checking for grab interaction
    //(in case if m_currentPlayerInRange.currentBoxInRange != null)
    public bool IsWithPriority()
    {
        // A pullable helper is checked first; with neither helper set, the object has no priority.
        if (m_pullableObject != null)
        {
            return m_pullableObject.IsWithGrabPriority();
        }
        else if (m_pushableObject != null)
        {
            return m_pushableObject.IsWithGrabPriority();
        }

        return false;
    }
}
