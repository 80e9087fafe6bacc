using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A placement spot on a conveyor belt that accepts one dragged track piece and moves through Free,
/// Construced and Used; its child transforms mark where the placing player stands.
/// </summary>
public class Placement : MonoBehaviour
{
    /// <summary>
    /// All placements on scene
    /// </summary>
    public static Placement[] m_placements;

    public InteractionBubble m_interactionBubble;

    public enum PLACEMENT_STATE
    {
        Free,
        Construced,
        Used
    }

    PLACEMENT_STATE placementState;
    PlacementFX m_placementAvailabilityFX;
    Conveyer m_placementConveyer;
    Vector3[] playerStandingPoints;
    List<Vector3> availableStandingPoints;

    bool isWithinPlaceDistance;
    bool isCorrect;

    Player m_currentPlayerTryingToPlace;

    /// <summary>
    /// If there is any object blocking the placement
    /// </summary>
    public bool IsObstructed { get; protected set; }
    /// <summary>
    /// Current destination position for dragged object and player
    /// </summary>
    public Vector3 CurrentStandingPos { get; protected set; }
    static LayerMask standingPointLayerMask;

    // Players which are looking for placements
    static List<Player> playersEnabledFX;

    void Start()
    {
        // These layers are inverted at the overlap test, so players, interaction and respawn
        // colliders never block a standing point on their own.
        standingPointLayerMask = LayerMask.GetMask(new string[] { "Player" });
        standingPointLayerMask += LayerMask.GetMask(new string[] { "Interacting" });
        standingPointLayerMask += LayerMask.GetMask(new string[] { "Ignore Raycast" });
        standingPointLayerMask += LayerMask.GetMask(new string[] { "CollideOnlyPlayer" });
        standingPointLayerMask += LayerMask.GetMask(new string[] { "RespawnCollider" });

        // instantiate arrays
        playerStandingPoints = new Vector3[transform.childCount];
        availableStandingPoints = new List<Vector3>();
        // This list is static and every placement's Start runs this line, so it is cleared again
        // each time another placement starts.
        playersEnabledFX = new List<Player>();

        // find belonging conveyor
        m_placementConveyer = GetComponentInParent<Conveyer>();

        // Positions are read before static children are destroyed; a static placement keeps using
        // these cached points, because it has no children left to read later.
        for (int i = 0; i < transform.childCount; i++)
        {
            // save position of child gameobjects
            playerStandingPoints[i] = transform.GetChild(i).position;

            // destroy children if it is a static placement
            if (gameObject.isStatic)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        // init bubble
        m_interactionBubble = new InteractionBubble(transform, 1.5f, KeyBindPopup.ACTION.REACH);
        m_interactionBubble.SetInactive();

        // Create FX
        if (m_placementAvailabilityFX == null)
        {
            InitPlacementFX();
        }

        // Every placement overwrites this shared array, so the last Start to run leaves the full
        // scene list in it.
        m_placements = FindObjectsOfType<Placement>();
    }

    void InitPlacementFX()
    {
        // spawn quad underneath placement
        m_placementAvailabilityFX = GameManager.CreateFX("SelectionMesh", transform.position + Vector3.up * 0.1f, transform, 0f, 0f).GetComponent<PlacementFX>();
        m_placementAvailabilityFX.Init();
    }

    // Get all position of placements which are not used yet
    // A specific player can be set to disable the FX for that player
    public static Vector3[] ReturnAvailablePlacementsPos(Player _playerThatNeedPos)
    {
        // Registering the caller here lets SwitchAllPlacementsOffFX keep the FX on while any other
        // player is still looking.
        if (!playersEnabledFX.Contains(_playerThatNeedPos))
        {
            playersEnabledFX.Add(_playerThatNeedPos);
        }

        List<Vector3> validPos = new List<Vector3>();

        // Returns null, not an empty array, when no placement has started yet; callers must handle
        // both.
        if (m_placements == null)
        {
            return null;
        }

        for (int i = 0; i < m_placements.Length; i++)
        {
            // CheckIfAvailable also switches the FX and bubble on, so collecting positions has
            // visible side effects.
            if (m_placements[i].CheckIfOnSameStage() && m_placements[i].CheckIfAvailable())
            {
                validPos.Add(m_placements[i].transform.position);
            }
        }

        return validPos.ToArray();
    }

    // Reset placements visuals
    public static void RefreshAllPlacementsVisuals()
    {
        Placement[] placements = ReturnAvailablePlacements();

        for (int i = 0; i < placements.Length; i++)
        {
            placements[i].isWithinPlaceDistance = false;
            placements[i].m_placementAvailabilityFX.SetPlacementSelection(false, false);
        }
    }

    // Return all placements which are free and on the same stage as the player
    public static Placement[] ReturnAvailablePlacements()
    {
        List<Placement> validPlacements = new List<Placement>();

        // Unlike ReturnAvailablePlacementsPos there is no null check here, so this throws if no
        // placement has started.
        for (int i = 0; i < m_placements.Length; i++)
        {
            if (m_placements[i].CheckIfOnSameStage() && m_placements[i].CheckIfAvailable())
            {
                validPlacements.Add(m_placements[i]);
            }
        }

        return validPlacements.ToArray();
    }

    // update positions of input bubbles
    public static void UpdateAvailableIndicationsBubbles()
    {
        for (int i = 0; i < m_placements.Length; i++)
        {
            // Only Free placements are tested, so this has none of the FX side effects of
            // CheckIfAvailable.
            if (m_placements[i].CheckIfOnSameStage() && m_placements[i].placementState == PLACEMENT_STATE.Free)
            {
                m_placements[i].m_interactionBubble.UpdatePositionOnly();

            }


        }
    }

    // Disable all existing placements FX
    public static void SwitchAllPlacementsOffFX(Player _player)
    {
        // An unregistered player, or the last registered one leaving, falls through and switches
        // every placement's FX off.
        if (playersEnabledFX.Contains(_player))
        {
            playersEnabledFX.Remove(_player);

            // if there are players which are still looking for placements 
            // return
            if (playersEnabledFX.Count != 0)
            {
                return;
            }
        }

        // no placements returns
        if (m_placements == null)
        {
            return;
        }

        for (int i = 0; i < m_placements.Length; i++)
        {
            // FX may not exist yet if this runs before a placement's Start.
            if (m_placements[i].m_placementAvailabilityFX == null)
            { 
                m_placements[i].InitPlacementFX();
            }
            m_placements[i].m_placementAvailabilityFX.SetPlacementFXActive(false);
            m_placements[i].m_interactionBubble.SetActiveAndUpdate(false);
        }
    }

    // set player info about object dragging to placement
    public void PlacementIsConstructing(Player _player)
    {
        // update current standing pos
        UpdateStandingPoints();

        // find closest standing pos
        PlayerManager.DistancePointer distancePointer = PlayerManager.RefreshDistances(availableStandingPoints.ToArray(), _player.ReturnPosition());

        // return if nothing in sighted
        if (distancePointer == null)
        {
            return;
        }

        // return 0 if all standing positions are colliding with players
        if (availableStandingPoints.Count == 0)
        {
            CurrentStandingPos = Vector3.zero;
        }
        else
        {
            CurrentStandingPos = availableStandingPoints[distancePointer.index];
        }


        // order player to move to spot
        _player.SetMovingItself(CurrentStandingPos, CurrentStandingPos);
        StandingInidcator.SetActive(false, Vector3.zero, _player.playerIndex);
        m_placementAvailabilityFX.SetPlacementFXActive(false);
        m_interactionBubble.SetActiveAndUpdate(false);
        // Construced takes the spot out of the Free checks, so other players no longer see it as
        // available.
        placementState = PLACEMENT_STATE.Construced;
    }

    // change placement values to used
    public void SetAsUsed(Renderer draggableObjectRenderer)
    {
        placementState = PLACEMENT_STATE.Used;
        // The event is raised after the state change, so listeners already see Used.
        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.CHECK_IF_PLACEMENT_IS_USED, gameObject));

        if (m_placementConveyer == null)
        {
            // Looked up again in case Start has not run yet.
            m_placementConveyer = GetComponentInParent<Conveyer>();
        }
        m_placementConveyer.AddConveyerPartToTrack(draggableObjectRenderer);

        // Create FX
        if (m_placementAvailabilityFX == null)
        {
            InitPlacementFX();
        }

        m_placementAvailabilityFX.SetPlacementFXActive(false);
    }

    // reset placements values
    public void SetAsFree(Renderer draggableObjectRenderer)
    {
        // Reset fx & variables
        placementState = PLACEMENT_STATE.Free;

        // Create FX
        if (m_placementAvailabilityFX == null)
        {
            InitPlacementFX();
        }

        m_placementAvailabilityFX.SetPlacementSelection(false, false);
        isWithinPlaceDistance = false;

        // don't reset if there is no renderer passed in
        if (draggableObjectRenderer == null)
        {
            return;
        }

        m_placementConveyer.RemoveConveyerPartFromTrack(draggableObjectRenderer);
    }

    public Conveyer GetConveyer()
    {
        return m_placementConveyer;
    }

    // get conveyor
    // turn of conveyor based on state
    public void StopWholeConveyer()
    {
        if (m_placementConveyer != null)
        {
            // return if it is a star conveyor
            if (m_placementConveyer.IsAutoStart)
            {
                return;
            }
            Lever lever = m_placementConveyer.GetConveyorLever();
            // A lever not in use is animated, and a player still walking to it is released first;
            // a busy or missing lever makes the belt go idle directly.
            if (lever != null && !lever.IsInteracting)
            {                
                if (lever.m_currentPlayerInteracting != null)
                {
                    // Only a player still MovingItself toward the lever gets movement and
                    // interaction back.
                    if (lever.m_currentPlayerInteracting.GetPlayerState() == Player.PLAYER_STATE.MovingItself)
                    {
                        lever.m_currentPlayerInteracting.ChangeState(Player.PLAYER_STATE.Running);
                        lever.m_currentPlayerInteracting.enablePlayerMovement = true;
                        lever.m_currentPlayerInteracting.canPlayerInteract = true;
                        lever.m_currentPlayerInteracting = null;
                    }

                }
                lever.AnimateLever();
            }
            else
            {
                m_placementConveyer.ChangeConveyerState(Conveyer.CONVEYER_STATE.IDLE);
                return;
            }

        }
    }

    // called when player is constructing
    public void SetReadyForPlacement(bool _value, bool _bothIndicators = false, Player _player = null)
    {
        // if some other player is already trying to construct
        if (m_currentPlayerTryingToPlace != _player && m_currentPlayerTryingToPlace != null && _player != null)
        {
            return;
        }

        // In the normal path the bubble shows the opposite of selection, so the selection colour
        // and the bubble never both show.
        if (!_bothIndicators)
        {
            isWithinPlaceDistance = _value;
            m_interactionBubble.SetActiveAndUpdate(!_value);
            m_placementAvailabilityFX.SetPlacementSelection(_value, IsObstructed);

            if (!isWithinPlaceDistance && m_currentPlayerTryingToPlace != null)
            {
                StandingInidcator.SetActive(false, Vector3.zero, m_currentPlayerTryingToPlace.playerIndex);
            }

        }
        else
        {
            m_interactionBubble.SetActiveAndUpdate(_value);
        }


        if (_value)
        {
            m_currentPlayerTryingToPlace = _player;

            // The obstruction test needs m_currentPlayerTryingToPlace set, because it ignores that
            // player and the object they drag.
            CheckIfObstructed();
            // return if placement is obstructed
            if (IsObstructed)
            {
                return;
            }

            // show standing indicator
            UpdateStandingPoints();
            // _player must not be null when _value is true, or this throws.
            PlayerManager.DistancePointer distancePointer = PlayerManager.RefreshDistances(availableStandingPoints.ToArray(), _player.ReturnPosition());

            if(distancePointer != null)
            {
                StandingInidcator.SetActive(true, availableStandingPoints[distancePointer.index], m_currentPlayerTryingToPlace.playerIndex);
            }
            else
            {
                StandingInidcator.SetActive(false, Vector3.zero, m_currentPlayerTryingToPlace.playerIndex);
            }

            // reset bubble
            m_currentPlayerTryingToPlace.m_keybindPopUp.ChangeButton(m_currentPlayerTryingToPlace.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), m_currentPlayerTryingToPlace.inputManager.controllerType);
            m_currentPlayerTryingToPlace.m_keybindPopUp.ChangeTargetAndIcon(transform, KeyBindPopup.ACTION.EDIT, 0f);
            m_currentPlayerTryingToPlace.m_keybindPopUp.SetActiveAndUpdate(true);
        }
        else
        {
            // Nothing to release if no player was registered.
            if (m_currentPlayerTryingToPlace == null)
            {
                return;
            }
            m_currentPlayerTryingToPlace.m_keybindPopUp.SetActiveAndUpdate(false);
            m_placementAvailabilityFX.SetPlacementSelection(false, false);
            m_currentPlayerTryingToPlace = null;
        }
    }

    public void SetCorrect(bool _isCorrect)
    {
        isCorrect = _isCorrect;
    }

    /// <summary>
    /// True only when the piece was marked correct and the placement is Used.
    /// </summary>
    public bool CheckIfPlacedCorrectly()
    {
        if (isCorrect)
        {
            if (placementState == PLACEMENT_STATE.Used && isCorrect)
            {
                return true;
            }

            return false;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checking availability also shows the FX, and shows the bubble unless a player is already
    /// within place distance.
    /// </summary>
    public bool CheckIfAvailable()
    {
        bool isAvailable = false;

        // is placement not in use
        if (gameObject.activeInHierarchy)
        {
            if(placementState == PLACEMENT_STATE.Free)
            {
                // Create FX
                if (m_placementAvailabilityFX == null)
                {
                    InitPlacementFX();
                }

                m_placementAvailabilityFX.SetPlacementFXActive(true);
                if (!isWithinPlaceDistance)
                {
                    m_interactionBubble.SetActiveAndUpdate(true);
                }
                isAvailable =  true;
            }
        }

        return isAvailable;
    }

    // Get placements which are on the same stage as player
    bool CheckIfOnSameStage()
    {
        // A placement counts as on the current stage only if its conveyor is one of that stage's
        // conveyors.
        Conveyer[] conveyors = GameManager.ReturnCurrentLevelStage().ReturnStageConveyors();

        for (int i = 0; i < conveyors.Length; i++)
        {
            if (m_placementConveyer == conveyors[i])
            {
                return true;
            }
        }

        return false;
    }

    #region Helper
    void CheckIfObstructed()
    {
        // The sphere, radius 0.4 and centre 0.41 up, just clears the ground under the placement.
        Collider[] colls = Physics.OverlapSphere(transform.position + Vector3.up * 0.41f, 0.4f, GameManager.m_instance.placementObstructionLayerMask);

        if (m_currentPlayerTryingToPlace != null && m_currentPlayerTryingToPlace.m_interactable != null)
        {
            // check if an object is in place range
            if (colls.Length >= 1)
            {
                // check if object which is in place range is the currently dragged object
                // if it is the same do not obstruct target
                Transform otherPlacementObjectRoot = colls[0].transform.root;
                Transform currentDraggableObjectRoot = m_currentPlayerTryingToPlace.m_interactable.m_transform.root;

                // if they are not the same, obstruct placement
                if (otherPlacementObjectRoot == currentDraggableObjectRoot || 
                    otherPlacementObjectRoot == m_currentPlayerTryingToPlace.transform)
                {
                    IsObstructed = false;
                }
                else
                {
                    IsObstructed = true;
                }
                return;
            }
            else
            {
                IsObstructed = false;
            }
        }
        else
        {

            // Without a dragging player, any overlap obstructs.
            IsObstructed = colls.Length == 0 ? false : true;
        }

        if (IsObstructed)
        {
            UpdateStandingPoints();
        }
    }

    /// <summary>
    /// Adds or removes points in availableStandingPoints one at a time, so a static placement's list
    /// keeps points from earlier calls until they are tested again; a moving one's is rebuilt.
    /// </summary>
    void UpdateStandingPoints()
    {
        // if Placement does not move
        // use the static positions
        if (!gameObject.isStatic)
        {
            // Points from where the belt held the placement before are no longer standing points.
            availableStandingPoints.Clear();
            for (int i = 0; i < playerStandingPoints.Length; i++)
            {
                // A moving placement's points are read again each call so they follow the belt.
                playerStandingPoints[i] = transform.GetChild(i).position;
            }
        }

        for (int i = 0; i < playerStandingPoints.Length; i++)
        {
            // A sphere of radius 0.2 at 0.5 up; the inverted mask checks every layer except the
            // ignored ones.
            Collider[] colls = Physics.OverlapSphere(playerStandingPoints[i] + Vector3.up * 0.5f, 0.2f, ~standingPointLayerMask);

            if (colls.Length != 0)
            {
                // if an object overlapps with the position
                // check if it is a team member, in that case, enable this pos again
                Player[] players = PlayerManager.ReturnPlayers();
                bool playerFound = false;
                for (int j = 0; j < players.Length; j++)
                {

                    // A point taken by any player still counts as available, since a teammate can
                    // move away.
                    playerFound = colls[0].gameObject.transform.root == players[j].transform;
                    if (playerFound)
                    {
                        if (!availableStandingPoints.Contains(playerStandingPoints[i]))
                        {
                            availableStandingPoints.Add(playerStandingPoints[i]);
                        }
                        break;
                    }
                }
                if (playerFound)
                {
                    continue;
                }

            }

            if (!availableStandingPoints.Contains(playerStandingPoints[i]) && colls.Length == 0)
            {
                availableStandingPoints.Add(playerStandingPoints[i]);
            }
            else if (availableStandingPoints.Contains(playerStandingPoints[i]) && colls.Length != 0)
            {
                availableStandingPoints.Remove(playerStandingPoints[i]);
            }
        }
    }

    #endregion
}
