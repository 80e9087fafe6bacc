/*
 * Drives a pushable box or conveyor through states held by its InteractableObject: idle, moved,
 * constructing, placed and driven. Start builds the InteractableObject and caches the optional
 * packing, filler and driveable conveyor components. Update dispatches on objState each frame, but
 * only when no dialog or win screen is up, player input is on and the level state is IDLE. While
 * the object is moved, it tracks the nearest available placement within INTERACTION_DISTANCE, and
 * a click sends it into construction. Once placed, SIMPLE boxes can be picked up again for
 * editing, while PACKING and FILLER types pass placed and driven behaviour to their conveyors.
 */
using UnityEngine;
using UnityEngine.InputSystem;


public class PushableObject : MonoBehaviour
{
    #region Variables
    public enum PUSHABLE_TYPE {SIMPLE, PACKING, FILLER};

    /// <summary>
    /// Maximum distance from the box to the nearest available placement for that placement to
    /// become the current target. For example, 1.5 qualifies and 2.0 does not.
    /// </summary>
    public const float INTERACTION_DISTANCE = 1.7f;

    public Transform m_grabPlaceholder;

    /// <summary>
    /// Set by SetPlacedAfterAnimation and cleared in Placed when editing begins. Update handles the
    /// PLACED state only while this is true, and Constructing waits on it.
    /// </summary>
    public bool isPlaced;

    [SerializeField]
    private bool grabPriority;
    [SerializeField]
    private Texture placedTextr;
    [SerializeField]
    private Transform m_arrowIndicatorPlaceholder;
    /// <summary>
    /// Chooses which handler runs in the PLACED and DRIVEN states.
    /// </summary>
    [SerializeField]
    private PUSHABLE_TYPE type;

    //DRIVEABLE CONVEYOR (CART)
    private DriveableConveyor m_driveableConveyor;
    private PackingConveyor m_packingConveyor;
    private FillerConveyor m_fillerconveyor;

    //RENDERER
    private Renderer m_renderer;

    // INTERACTABLE OBJECT
    private InteractableObject interactableObject;

    //TRANSFORM
    private Transform m_thisTransform;

    /// <summary>
    /// Filled lazily on the first SetArrowIndicatorActive call from the children of
    /// m_arrowIndicatorPlaceholder.
    /// </summary>
    private ParticleSystem[] m_arrowIndicators;
    #endregion

    #region Start
    private void Start()
    {
        m_thisTransform = transform;
        m_renderer = m_thisTransform.GetComponentInChildren<Renderer>();
        // The InteractableObject holds the shared state (objState, current placement, interacting
        // player) that the other methods read and change.
        interactableObject = new InteractableObject(m_thisTransform, m_renderer, 
                                                    m_grabPlaceholder, InteractableObject.OBJECT_TYPE.PUSHABLE,
                                                    placedTextr);

        interactableObject.objState = InteractableObject.OBJECT_STATE.IDLE;

        // Each of these is null when the component is not attached, and the conveyor getters then
        // return null.
        m_packingConveyor = GetComponent<PackingConveyor>();
        m_fillerconveyor = GetComponent<FillerConveyor>();
        m_driveableConveyor = GetComponent<DriveableConveyor>();
        // Gives the InteractableObject a reference back to this component.
        interactableObject.SetPushableObject(this);
    }
    #endregion

    #region Priority Grab
    /// <summary>
    /// Return Value whether this box should be grabbed first before player's grabpoint or vice versa
    /// </summary>
    public bool IsWithGrabPriority()
    {
        return grabPriority;
    }
    #endregion

    #region Placement
    public void SetPlacedAfterAnimation()
    {
        isPlaced = true;
    }
    #endregion

    #region Interactable Object
    /// <summary>
    /// Return the interactable object script
    /// </summary>
    public InteractableObject ReturnInteractable()
    {
        return interactableObject;
    }
    #endregion

    #region Conveyors
    /// <summary>
    /// Return the component attached to the gameobject, responsible for packing boxes
    /// </summary>
    public PackingConveyor ReturnPackingConveyor()
    {
        return m_packingConveyor;
    }

    /// <summary>
    /// Return the component attached to the gameobject, responsible for filling boxes
    /// </summary>
    public FillerConveyor ReturnFillerConveyor()
    {
        return m_fillerconveyor;
    }

    /// <summary>
    /// Return the component attached to the gameobject, responsible for carrying boxes
    /// </summary>
    public DriveableConveyor ReturnDriveableConveyor()
    {
        return m_driveableConveyor;
    }
    #endregion

    #region Start Pushing
    /// <summary>
    /// Function called when player has started pushing this box
    /// </summary>
    public void StartPushing(Player _interactingPlayer)
    {
        _interactingPlayer.ChangeState(Player.PLAYER_STATE.Pushing);
        // Parenting with worldPositionStays set to true keeps the box where it is, and from then
        // on it follows the player.
        m_thisTransform.SetParent(_interactingPlayer.m_playerTransform, true);
        // The barrier colliders of a filler or packing conveyor are turned off while it is pushed.
        if(m_fillerconveyor != null)
        {
            m_fillerconveyor.EnableBarrierColliders(false);
        }
        if(m_packingConveyor != null)
        {
            m_packingConveyor.EnableBarrierColliders(false);
        }
        // A box pushed out of a placement frees that placement.
        if(interactableObject.m_currentPlacement != null)
        {
            interactableObject.m_currentPlacement.SetAsFree(m_renderer);
        } 
    }
    #endregion
    #region Arrow Indicator
    /// <summary>
    /// Play or stop the arrow indicators and, when a direction is given, turn them to point along it
    /// </summary>
    public void SetArrowIndicatorActive(bool _isActive, Vector3 _angleAxis)
    {
        if (m_arrowIndicators == null)
        {
            m_arrowIndicators = m_arrowIndicatorPlaceholder.GetComponentsInChildren<ParticleSystem>();
        }

        for (int i = 0; i < m_arrowIndicators.Length; i++)
        {
            if(_isActive)
                m_arrowIndicators[i].Play();
            else
                m_arrowIndicators[i].Stop();
        }

        // A zero vector leaves the rotation unchanged. Otherwise the yaw is Atan2(x, z): (1, 0, 0)
        // gives 90° and (0, 0, 1) gives 0°.
        if(_angleAxis != Vector3.zero)
            m_arrowIndicatorPlaceholder.eulerAngles = new Vector3(0f, Mathf.Atan2(_angleAxis.x, _angleAxis.z) * Mathf.Rad2Deg, 0f);
    }
    #endregion

    #region Moving Box
    /// <summary>
    /// Function that handles logic when box is currently being moved
    /// </summary>
    private void Moved()
    {
        // True when there is no current placement or it is obstructed. Only then does the popup
        // offer cancel, and a click returns the box to idle.
        bool _currentPlaceOccupied = interactableObject.m_currentPlacement == null ||
                                    (interactableObject.m_currentPlacement != null && interactableObject.m_currentPlacement.IsObstructed);
        Player _interactingPlay = interactableObject.ReturnInteractingPlayer();
        if (  _currentPlaceOccupied )
        {
            //KEYBIND POP UP RELATED
            _interactingPlay.m_keybindPopUp.SetActiveAndUpdate(true);
            _interactingPlay.m_keybindPopUp.ChangeButton(_interactingPlay.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION),
                                                         _interactingPlay.inputManager.controllerType);
            _interactingPlay.m_keybindPopUp.ChangeTargetAndIcon(interactableObject.ReturnCurrentGrabPoint(),
                                                                KeyBindPopup.ACTION.CANCEL);
            // Returning here ends the frame, so the same click is not checked again below.
            if( _interactingPlay.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION) )
            {
                interactableObject.ReturnToIdle();
                return;
            }
        }

        // Null means no placements are available, and nothing more happens this frame.
        Vector3[] _allAvailablePlacements = Placement.ReturnAvailablePlacementsPos(_interactingPlay);

        if (_allAvailablePlacements == null)
        {
            return;
        }

        // Finds the position nearest the box. Its index is then used on ReturnAvailablePlacements,
        // so the two lists are read as parallel.
        PlayerManager.DistancePointer _distancePointer = PlayerManager.RefreshDistances(_allAvailablePlacements, 
                                                                                   m_thisTransform.position);

        if (_distancePointer == null)
        {
            return;
        }
        // The bounds check and the -1 check keep an out-of-range index from reaching the array.
        if( Placement.ReturnAvailablePlacements().Length > _distancePointer.index && _distancePointer.index != -1)
        {
            Placement _temporaryPlacement = Placement.ReturnAvailablePlacements()[_distancePointer.index];
            // When within reach and off cooldown, the nearest placement becomes current, and a
            // different previous placement is un-highlighted first.
            if (!interactableObject.isOnGrabCooldown &&
                _distancePointer.distance <= INTERACTION_DISTANCE)
            {
                if (interactableObject.m_currentPlacement == null)
                {
                    interactableObject.m_currentPlacement = _temporaryPlacement;
                }
                else if(interactableObject.m_currentPlacement != null && interactableObject.m_currentPlacement != _temporaryPlacement)
                {
                    interactableObject.m_currentPlacement.SetReadyForPlacement(false, false);
                    interactableObject.m_currentPlacement = _temporaryPlacement;
                }

            }
            else
            {
                // When out of reach or on cooldown, any current placement is un-highlighted and
                // dropped.
                if (interactableObject.m_currentPlacement != null)
                {
                    interactableObject.m_currentPlacement.SetReadyForPlacement(false, false);
                    interactableObject.m_currentPlacement = null;
                }
            }
        }

        

        // Without a target, or during grab cooldown, nothing is highlighted and clicks are
        // ignored.
        if (interactableObject.m_currentPlacement == null || interactableObject.isOnGrabCooldown)
        {
            return;
        }
        
        interactableObject.m_currentPlacement.SetReadyForPlacement(true, false, interactableObject.ReturnInteractingPlayer());
        if(interactableObject.ReturnInteractingPlayer().inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            // Enters the construction step that Constructing handles.
            interactableObject.MoveToConstruction();
        }
        
    }
    #endregion

    #region Constructing
    /// <summary>
    /// Function that handles logic when placement is successfuly constructed
    /// </summary>
    private void Constructing()
    {
        // Slides toward the placement at 5 units per second until within 0.01, so a 1-unit gap
        // takes 0.2 s. It then waits for isPlaced before calling Place(false).
        if(Vector3.Distance(m_thisTransform.position, interactableObject.m_currentPlacement.transform.position) >= 0.01f)
        {
             m_thisTransform.position = Vector3.MoveTowards(m_thisTransform.position,
                                                    interactableObject.m_currentPlacement.transform.position,
                                                    Time.deltaTime * 5f);
            return;
        }
        if(!isPlaced)
        {
            return;
        }
        interactableObject.Place(false);


    }
    #endregion
    private void SetKeyBindsInDistance(Player _player)
    {
        // Acts only when no player is interacting. The popup shows only within just over 1.8
        // units, while the outline width is set whatever the distance.
        if(interactableObject.ReturnInteractingPlayer() == null)
        {
            bool _close = Vector3.Distance(transform.position, _player.ReturnPosition()) < 1.8000001f;
            interactableObject.m_outlineEffect.SetOutlineWidth(4f);
            _player.m_keybindPopUp.ChangeTargetAndIcon(interactableObject.m_transform, KeyBindPopup.ACTION.EDIT);
            _player.m_keybindPopUp.SetActiveAndUpdate(_close);
            _player.m_keybindPopUp.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION),
                                                 _player.inputManager.controllerType);
        }
    }
    
    #region Placed
    private void Placed()
    {
        // Refreshes m_currentPlayerInRange before it is read.
        interactableObject.SetPlayerInRange();
        Player _currentPlayer = interactableObject.m_currentPlayerInRange;
        if (_currentPlayer == null)
        {
            return;
        }

        // A player who has a box in grab range is left to that box, so editing this object does
        // not compete with it.
        if(_currentPlayer.GetGrabBehaviour().currentBoxInRange)
        {
            return;
        }

        SetKeyBindsInDistance(_currentPlayer);
        if (_currentPlayer.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            // Movement is locked, the popup is hidden, and the object returns to idle; GrabOnEdit
            // then runs 0.1 s later through GameManager. Clearing isPlaced stops Update from
            // handling PLACED in the meantime.
            _currentPlayer.enablePlayerMovement = false;
            _currentPlayer.m_keybindPopUpExtra.SetActiveAndUpdate(false);
            interactableObject.ReturnToIdle();
            GameManager.m_instance.InvokeActionAfterTime(0.1f, GrabOnEdit);
            isPlaced = false;
            return;
        }
    }
    #endregion

    public void GrabOnEdit()
    {
        
        // Grabs only if a current grab point exists, using the grab-point pointer's index and the
        // player in range.
        if (interactableObject.IsCurrentGrabPointExist())
        {
            interactableObject.SetInteractingPlayer(interactableObject.m_currentPlayerInRange);
            interactableObject.Grab(interactableObject.m_grabPointsPointer.index);
        }
    }




    #region Frame Updating
    private void Update()
    {
        // No state is processed while a dialog or the win screen is up, player input is off, or
        // the level is not IDLE.
        if(Dialog.isDialogEnabled || !GameManager.enablePlayerInput || WinScreenUI.instance.isWinActive)
        {
            return;
        }

        if(GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }
        switch (interactableObject.objState)
        {
            case InteractableObject.OBJECT_STATE.IDLE:
                interactableObject.Idle();
                break;
            case InteractableObject.OBJECT_STATE.MOVED:
                // The cooldown is refreshed before Idle runs, and a true result from Idle skips
                // Moved for this frame.
                interactableObject.RefreshGrabCooldown();
                if(interactableObject.Idle())
                {
                    break;
                }
                Moved();
                break;
            case InteractableObject.OBJECT_STATE.CONSTRUCTING:
                Constructing();
                break;
            case InteractableObject.OBJECT_STATE.PLACED:
                // A placed object waits here until isPlaced is set.
                if(!isPlaced)
                {
                    return;
                }
                switch (type)
                {
                    case PUSHABLE_TYPE.SIMPLE:
                        Placed();
                        break;
                    case PUSHABLE_TYPE.PACKING:
                        m_packingConveyor.Placed();
                        break;
                    case PUSHABLE_TYPE.FILLER:
                        m_fillerconveyor.Placed();
                        break;
                    default:
                        return;
                }
                break;
            // SIMPLE boxes have no driven behaviour; only packing and filler conveyors drive.
            case InteractableObject.OBJECT_STATE.DRIVEN:
                switch (type)
                {
                    case PUSHABLE_TYPE.PACKING:
                        m_packingConveyor.Drive();
                        break;
                    case PUSHABLE_TYPE.FILLER:
                        m_fillerconveyor.Drive();
                        break;
                }
                break;
        }
    }
    #endregion
}
