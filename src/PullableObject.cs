/*
 * Lets a player drag an object, dock it on a Placement, turn it and install it, then pick it up
 * again to edit it. Start builds the InteractableObject that holds the shared state: object state,
 * current placement, interacting player and forward axis. Each frame, Update advances from that
 * state through idle, moved (dragging and choosing a slot), constructing (gliding onto it),
 * awaiting placement (rotating, confirming or cancelling) and placed (offering an edit prompt).
 * While dragged, the object's own Rigidbody is removed and it rides as a child of its grab point,
 * which gets a Rigidbody and a SpringJoint tied to the player.
 */
using UnityEngine;

public class PullableObject : MonoBehaviour
{
    public GameObject prefabToSpawnResources
    {
        get;
        protected set;
    }

    public InteractableObject interactableObject
    {
        get;
        protected set;
    }


    public PhysicMaterial m_physicsMaterial;
    public Transform m_grabPlaceholder;
    public GameObject m_prefab;
    public Placement m_alreadyBuiltPlacement;
    public WindArea windArea;

    public Rigidbody m_rb
    {
        get;
        protected set;
    }
    public string objectName
    {
        get;
        protected set;
    }

    private const float PLACED_INTERACTION_RANGE_ADDITION = 2f;
    /// <summary>
    /// The object's own body, reused by SetRigidbody. m_rb instead tracks whichever body
    /// SetRigidbodyParameters configured last, which may be this one or the grab point's.
    /// </summary>
    Rigidbody m_mainRb;
    private Renderer m_renderer;

    [SerializeField]
    ConveyorSpring m_spring;
    [SerializeField]
    bool notConveyorPart = false;
    [SerializeField]
    bool alreadyBroken = false;
    [SerializeField]
    Transform lineRCont;
    [SerializeField]
    bool grabPriority = false;
    [SerializeField]
    Texture placedTextr;
    [SerializeField]
    bool isTutorialPart = false;
    [SerializeField]
    Vector3 tutorialRotation;
    InteractionBubble m_interactiveBubble;

    TrailRenderer[] trailRend;

    Rigidbody m_grabPointRigidbody;
    SpringJoint m_springJoint;

    Transform m_thisTransform;
    public const int SPRING_FORCE = 18000;

    BreakableConveyor m_breakable;

    bool isReadyForConstruction = false;

    public InteractionBubble InteractableBubble
    {
        get { return m_interactiveBubble; }
    }
    public bool IsTutorialPart { get { return isTutorialPart; } }

    void Start()
    {
        m_thisTransform = transform;
        // The name drops every "(digits)" group and all spaces, so a prefab named "Belt Corner
        // (3)" becomes "BeltCorner". That name then picks the asset loaded from Resources under
        // "Conveyer/", which replaces m_prefab.
        objectName = m_prefab.name;
        string pattern = "\\(\\d+\\)";
        objectName = System.Text.RegularExpressions.Regex.Replace(objectName, pattern, "");
        objectName = objectName.Replace(" ", "");

        if (lineRCont != null)
        {
            trailRend = lineRCont.GetComponentsInChildren<TrailRenderer>();
            SetLineRendActive(false);
        }
        m_renderer = transform.GetComponentInChildren<Renderer>();
        if (isTutorialPart)
        {
            // Only tutorial parts get an interaction bubble; Update shows it while the part is
            // idle.
            m_interactiveBubble = new InteractionBubble(transform, 1f, KeyBindPopup.ACTION.INTERACT);
        }
        m_breakable = GetComponent<BreakableConveyor>();

        if (alreadyBroken)
        {
            GetComponent<Animator>().SetTrigger("AlreadyBroken");
        }

        // Parts that start on a placement get no body of their own here, so they stay where built
        // until pulled.
        if (m_alreadyBuiltPlacement == null)
        {
            SetRigidbody();
        }

        prefabToSpawnResources = (GameObject)Resources.Load("Conveyer/" + objectName);
        m_prefab = prefabToSpawnResources;
        interactableObject = new InteractableObject(m_thisTransform, m_renderer, m_grabPlaceholder, InteractableObject.OBJECT_TYPE.PULLABLE, placedTextr);
        interactableObject.objState = InteractableObject.OBJECT_STATE.IDLE;
        interactableObject.SetPullableObject(this);
    }


    public bool IsWithGrabPriority()
    {
        return grabPriority;
    }

    public void SetReadyForConstruction()
    {
        isReadyForConstruction = true;
    }

    public bool IsConveyorPart()
    {
        return !notConveyorPart;
    }

    public void StartPulling()
    {
        // Order matters: the object's own body goes first so that, once parented under the grab
        // point, it moves with that point instead of being simulated on its own. The grab point is
        // detached with its world pose kept. It gets a Rigidbody if it has none, since Unity
        // treats a destroyed one as null. SetRigidbodyParameters then points m_rb at that
        // grab-point body.
        RemoveRigidbody();

        SetLineRendActive(true);
        Transform grabPoint = interactableObject.ReturnCurrentGrabPoint();

        grabPoint.SetParent(null, true);

        if (m_grabPointRigidbody == null)
        {
            m_grabPointRigidbody = grabPoint.gameObject.AddComponent<Rigidbody>();
        }

        SetRigidbodyParameters(m_grabPointRigidbody);

        m_thisTransform.SetParent(grabPoint, true);

        m_springJoint = grabPoint.gameObject.AddComponent<SpringJoint>();
        // The joint pulls the grab point toward a spot 0.75 up and 0.5 forward in the player's
        // local space, because connectedAnchor is relative to the connected body, with stiffness
        // SPRING_FORCE.
        m_springJoint.connectedBody = interactableObject.ReturnInteractingPlayer().m_rigidBody;

        m_springJoint.autoConfigureConnectedAnchor = false;
        m_springJoint.connectedAnchor = new Vector3(0, 0.75f, 0.5f);

        m_springJoint.massScale = 1;
        m_springJoint.spring = SPRING_FORCE;
        // Unity removes the joint once the force on it passes 14000. enableCollision keeps
        // collisions between the dragged object and the player.
        m_springJoint.breakForce = 14000;
        m_springJoint.enableCollision = true;

        interactableObject.ReturnInteractingPlayer().ChangeState(Player.PLAYER_STATE.Pulling);
    }

    public void RemovePhysics()
    {
        Destroy(m_springJoint);
        Destroy(m_grabPointRigidbody);
    }

    public void StopConveyer()
    {
        interactableObject.m_currentPlacement.StopWholeConveyer();
    }

    public void SetRigidbody()
    {
        // Unity's == reports a destroyed component as null, so after RemoveRigidbody this fetches
        // or adds a body rather than reusing the dead reference.
        if (m_mainRb == null)
        {
            Rigidbody tempRb = gameObject.GetComponent<Rigidbody>();
            if (tempRb != null)
            {
                m_mainRb = tempRb;
            }
            else
            {
                m_mainRb = gameObject.AddComponent<Rigidbody>();
            }
        }

        m_mainRb.centerOfMass = new Vector3(0, .25f, 0);
        SetRigidbodyParameters(m_mainRb);
    }

    public void SetRigidbodyParameters(Rigidbody _rigidbody)
    {
        _rigidbody.sleepThreshold = .01f;

        if (_rigidbody != null)
        {
            _rigidbody.mass = 150;
            _rigidbody.angularDrag = 0.5f;
            _rigidbody.ResetInertiaTensor();
            m_rb = _rigidbody;
        }
    }

    public void RemoveRigidbody()
    {
        if (m_rb != null)
        {
            Destroy(m_springJoint);
            Destroy(m_rb);
        }
    }

    public void ClearPlacement()
    {
        interactableObject.m_currentPlacement.SetAsFree(m_renderer);
    }

    private void Moved()
    {
        // With no slot chosen, or an obstructed one, the player sees a cancel prompt at the grab
        // point. Pressing interaction then drops the object back to idle before any slot search
        // runs this frame.
        if (interactableObject.m_currentPlacement == null || (interactableObject.m_currentPlacement != null && interactableObject.m_currentPlacement.IsObstructed))
        {
            InputManager manager = interactableObject.ReturnInteractingPlayer().inputManager;
            interactableObject.ReturnInteractingPlayer().m_keybindPopUp.SetActiveAndUpdate(true);
            interactableObject.ReturnInteractingPlayer().m_keybindPopUp.ChangeButton(manager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), manager.controllerType, m_thisTransform);
            interactableObject.ReturnInteractingPlayer().m_keybindPopUp.SetPopUpFlipped(false);
            interactableObject.ReturnInteractingPlayer().m_keybindPopUp.ChangeTargetAndIcon(interactableObject.ReturnCurrentGrabPoint(), KeyBindPopup.ACTION.CANCEL, 0);
        }
        if ((interactableObject.m_currentPlacement == null || (interactableObject.m_currentPlacement != null && interactableObject.m_currentPlacement.IsObstructed)) 
            && interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            interactableObject.ReturnToIdle();
            return;
        }

        // Objects flagged as not conveyor parts can only be dragged and dropped; they never look
        // for a slot.
        if (notConveyorPart)
        {
            return;
        }
        Vector3[] positions = Placement.ReturnAvailablePlacementsPos(interactableObject.ReturnInteractingPlayer());
        if (positions == null)
        {
            return;
        }
        PlayerManager.DistancePointer dist = PlayerManager.RefreshDistances(positions, interactableObject.ReturnInteractingPlayer().ReturnPosition());
        if (dist == null)
        {
            return;
        }
        // dist.index points into the list from ReturnAvailablePlacements and is -1 when nothing
        // was found, so it is checked against that list's length. A slot within 1.5 units and
        // outside grab cooldown becomes current, and the slot highlighted before is switched off.
        // At 2 units away the current slot is instead cleared and unhighlighted.
        if (Placement.ReturnAvailablePlacements().Length > dist.index && dist.index != -1)
        {
            Placement currentPlacement = Placement.ReturnAvailablePlacements()[dist.index];

            if (!interactableObject.isOnGrabCooldown && dist.distance <= 1.5f)
            {
                if (interactableObject.m_currentPlacement == null)
                {
                    interactableObject.m_currentPlacement = currentPlacement;
                }
                else if (interactableObject.m_currentPlacement != null && interactableObject.m_currentPlacement != currentPlacement)
                {
                    interactableObject.m_currentPlacement.SetReadyForPlacement(false);
                    interactableObject.m_currentPlacement = currentPlacement;
                }
            }
            else
            {
                if (interactableObject.m_currentPlacement != null)
                {
                    interactableObject.m_currentPlacement.SetReadyForPlacement(false);
                    interactableObject.m_currentPlacement = null;
                }
            }
        }

        if (interactableObject.m_currentPlacement == null || interactableObject.isOnGrabCooldown)
        {
            return;
        }

        interactableObject.m_currentPlacement.SetReadyForPlacement(true, false, interactableObject.ReturnInteractingPlayer());
        // Each frame the current slot is marked ready for this player. Pressing interaction
        // freezes the player's movement and starts construction.
        if (interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            interactableObject.ReturnInteractingPlayer().enablePlayerMovement = false;
            interactableObject.MoveToConstruction();
        }
    }
    private void Counstrcting()
    {
        // Tutorial parts always aim for tutorialRotation. Rotation eases with a factor of
        // deltaTime*10, so at 60 fps each frame closes about a sixth of the remaining angle.
        if (isTutorialPart)
        {
            interactableObject.m_forwardAxis = tutorialRotation;
        }
        m_thisTransform.rotation = Quaternion.Lerp(m_thisTransform.rotation, Quaternion.Euler(interactableObject.m_forwardAxis), Time.deltaTime * 10);
        Placement.UpdateAvailableIndicationsBubbles();

        // The target is one unit above the slot, approached at 5 units per second. MoveTowards
        // lands exactly on the target once the remaining distance fits in one step, so the
        // distance does reach zero and the else branch runs.
        if (Vector3.Distance(m_thisTransform.position, interactableObject.m_currentPlacement.transform.position + Vector3.up) != 0)
        {
            m_thisTransform.position = Vector3.MoveTowards(m_thisTransform.position, interactableObject.m_currentPlacement.transform.position + Vector3.up, Time.deltaTime * 5f);
        }
        else
        {
            RotationUI RotUI = RotationUI.ReturnRotationUIByPlayer(interactableObject.ReturnInteractingPlayer());
            if (RotUI != null && windArea != null )
            {
                RotUI.SetRotationUIActive(true, windArea.WindType == WindArea.WIND_TYPE.HORIZONTAL, m_thisTransform.position);
            }
         
            // Switching to AWAITING_PLACEMENT hands later frames to AwaitingConstruction. The
            // power meter is shown for springs and wind areas and hidden for other parts.
            interactableObject.objState = InteractableObject.OBJECT_STATE.AWAITING_PLACEMENT;

            if (m_spring != null)
            {
                RotUI.SetPowerMeterActive(true);
                m_spring.SetAsConstructing(true, interactableObject.ReturnInteractingPlayer());
            }
            else if (windArea != null)
            {
                windArea.SetInteracting(true, interactableObject.ReturnInteractingPlayer());
                RotUI.SetPowerMeterActive(true);
            }
            else
            {
                RotUI.SetPowerMeterActive(false);
            }
        }
    }

    private void AwaitingConstruction()
    {
        // Input is read only after SetReadyForConstruction has been called and a player is
        // attached. The rotation easing at the end still runs either way.
        if (isReadyForConstruction && interactableObject.ReturnInteractingPlayer() != null)
        {
            // Free rotation is allowed only for objects without a wind area or with a horizontal
            // one; other wind objects keep their axis.
            bool nonWindObjCheck = windArea == null || (windArea.WindType == WindArea.WIND_TYPE.HORIZONTAL);

            RotationUI RotUI = RotationUI.ReturnRotationUIByPlayer(interactableObject.ReturnInteractingPlayer());
            if (RotUI != null)
            {
                Vector3 position = m_thisTransform.position;
                if (m_spring != null)
                {
                    position += Vector3.up;
                    RotUI.SetPowerMeterActive(true);
                }

                RotUI.SetRotationUIActive(true, nonWindObjCheck, position); 
            }
           
            

            Placement.UpdateAvailableIndicationsBubbles();
            // Interaction confirms: a spring is installed, then Place is called. Cancel backs out
            // only when the same frame does not also register pause, so a press that counts as
            // pause never cancels.
            if (interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                if (m_spring != null)
                {
                    m_spring.Install(true);
                    RotUI.SetPowerMeterActive(false);
                }

                interactableObject.Place();
                return;
            }
            else if(interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) 
                && !interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
            {
                // The player is stored before ReturnToIdle so the object can be handed back to
                // that same player. It is then re-grabbed at the same grab point index, if that
                // grab point still exists.
                Player playerBuffer = interactableObject.ReturnInteractingPlayer();
                isReadyForConstruction = false; 
                interactableObject.ReturnToIdle();
                if (windArea != null)
                {
                    windArea.SetInteracting(false, interactableObject.ReturnInteractingPlayer());
                }

                if(RotUI!=null)
                {
                    RotUI.SetRotationUIActive(false, true, default(Vector3));
                    RotUI.SetPowerMeterActive(false);
                }
                if(m_spring != null)
                {
                    m_spring.Install(false);
                }

                if (interactableObject.IsCurrentGrabPointExist())
                {
                    
                    interactableObject.SetInteractingPlayer(playerBuffer);
                    interactableObject.Grab(interactableObject.m_grabPointsPointer.index);
                }
                return;
            }

            // Rotate and move axes are summed, clamped to [-1, 1] and cut to int, so only a full
            // deflection turns the part. For example, y of 0.7 gives 0 and no turn, while 0.6 +
            // 0.6 clamps to 1 and turns about forward. x turns about right.
            Vector2 axis = (interactableObject.ReturnInteractingPlayer().inputManager.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE) + interactableObject.ReturnInteractingPlayer().inputManager.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE));
            axis = new Vector2(Mathf.Clamp(axis.x, -1, 1), Mathf.Clamp(axis.y, -1, 1));
            if (nonWindObjCheck && axis.magnitude != 0)
            {
                RotateByAxis(Vector3.forward, (int)axis.y);
                RotateByAxis(Vector3.right, (int)axis.x);
            }
        }

        // Within one degree of the target the rotation snaps exactly onto it. Otherwise it keeps
        // easing, so the shrinking lerp steps do not leave it just short.
        if (Quaternion.Angle(m_thisTransform.rotation, Quaternion.Euler(interactableObject.m_forwardAxis)) < 1)
        {
            if (m_thisTransform.rotation != Quaternion.Euler(interactableObject.m_forwardAxis))
            {
                m_thisTransform.rotation = Quaternion.Euler(interactableObject.m_forwardAxis);
            }
        }
        else
        {
            m_thisTransform.rotation = Quaternion.Lerp(m_thisTransform.rotation, Quaternion.Euler(interactableObject.m_forwardAxis), Time.deltaTime * 10);
        }
    }

    private void SetLineRendActive(bool _state)
    {
        if (trailRend == null)
        {
            return;
        }
        for (int i = 0; i < trailRend.Length; i++)
        {
            trailRend[i].enabled = _state;
        }
    }
    private void RotateByAxis(Vector3 _axis, int _angle)
    {
        // A zero step is ignored, as is a step whose vector already equals the current forward
        // axis.
        if (_angle == 0 || _axis*_angle == interactableObject.m_forwardAxis)
        { return; }

        interactableObject.Rotate(_axis * _angle);
    }
    private void Placed()
    {
        interactableObject.SetPlayerInRange();

        if (interactableObject.m_currentPlayerInRange == null )
        {
            return;
        }

        if (interactableObject.m_currentPlayerInRange.GetGrabBehaviour().currentBoxInRange)
        {
            return;
        }

        if(interactableObject.m_currentPlayerInRange.m_interactable == null)
        {
            InputManager manager = interactableObject.m_currentPlayerInRange.inputManager;

            // The edit prompt is offered only when no box is in range and the player has no
            // interactable, and it is offset by the distance minus one. It is hidden while a
            // breakable part is about to break, and shown only closer than
            // PLACED_INTERACTION_RANGE_ADDITION (2 units).
            float distance = Vector3.Distance(m_thisTransform.position, interactableObject.m_currentPlayerInRange.ReturnPosition());
            interactableObject.m_currentPlayerInRange.m_keybindPopUp.ChangeTargetAndIcon(m_thisTransform, KeyBindPopup.ACTION.EDIT, distance - 1);
            interactableObject.m_currentPlayerInRange.m_keybindPopUp.ChangeButton(manager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), manager.controllerType, m_thisTransform);


            if (m_breakable != null && m_breakable.CheckIfConveyerIsGoingToBreak())
            {
                interactableObject.m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(false, m_thisTransform);
                return;
            }

            bool inRange = distance < PLACED_INTERACTION_RANGE_ADDITION;
            interactableObject.m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(inRange, m_thisTransform);

            // Pressing interaction makes this player the interacting one and restarts
            // construction. A breakable part is also set to its stopped state.
            if (interactableObject.m_currentPlayerInRange.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                interactableObject.SetInteractingPlayer(interactableObject.m_currentPlayerInRange);
                interactableObject.m_currentPlayerInRange.m_keybindPopUp.SetActiveAndUpdate(false);
                interactableObject.MoveToConstruction();

                if (m_breakable != null)
                {
                    m_breakable.SetBreakableStopped();
                }
            }
            else
            {
                interactableObject.m_outlineEffect.SetOutlineWidth(4);
            }
             
        }
    }

    void Update()
    {
        if (!GameManager.enablePlayerInput || WinScreenUI.instance.isWinActive || (int)GameManager.m_instance.levelState != 0)
        {
            return;
        }
        // Construction is stepped before the dialog check, so the glide onto the slot keeps going
        // while a dialog is open. The CONSTRUCTING case below is left empty so it does not run
        // twice.
        if (interactableObject.objState == InteractableObject.OBJECT_STATE.CONSTRUCTING)
        {
            Counstrcting();
        }
        if (Dialog.isDialogEnabled)
        {
            return;
        }
        switch (interactableObject.objState)
        {
            case InteractableObject.OBJECT_STATE.IDLE:
                {
                    interactableObject.Idle();
                    if(isTutorialPart)
                    {
                        m_interactiveBubble.SetActiveAndUpdate(true);
                    }
                    break;
                }
            case InteractableObject.OBJECT_STATE.MOVED:
                {
                    interactableObject.RefreshGrabCooldown();
                    // The grab cooldown is refreshed every frame, but dragging logic runs only on
                    // frames where Idle() returns false.
                    if (!interactableObject.Idle())
                    {
                        Moved();
                    }
                    break;
                }
            case InteractableObject.OBJECT_STATE.AWAITING_PLACEMENT:
                {
                    AwaitingConstruction();
                    break;
                }
            case InteractableObject.OBJECT_STATE.PLACED:
                {
                    Placed();
                    break;
                }
            case InteractableObject.OBJECT_STATE.CONSTRUCTING:
                {
                    break;
                }
        }
    }
}
