/*
 * Runs a pushable conveyor station that a player can sit in and drive. While the station is
 * placed, Placed handles the nearby player: it shows the key prompts, and on EDIT it walks the
 * player to the closest seat, or on INTERACTION it releases the placement and hands it back to
 * grabbing. Sitting and standing pass through timed steps: SitDown, then PlayerIsSitting after
 * 0.25 s, and on cancel StopDriving after 0.5 s. driveTransition blocks new input during these
 * steps. Subclasses hook m_onSitDown and m_onClimbDown and use m_boxTarget, timerToBoxFold and
 * canInteract for their own work.
 */
using UnityEngine;
using FMODUnity;

public class DriveableConveyor : MonoBehaviour
{
    public const string SIT_CHAIR_SOUND = "ChairClick";
    public const string BARRIER_SOUND = "barrierShut";

    /// <summary>
    /// The box currently carried by the station; it is parented to this transform and made
    /// kinematic so it rides along.
    /// </summary>
    public ManufacturingPart m_boxTarget {get; set;}

    public const float TARGET_TIMER = 1.8f;
    public float timerToBoxFold {get; protected set;}

    public Player m_playerInteracting {get; protected set;}

    public delegate void OnSitDown();
    public OnSitDown m_onSitDown;

    public delegate void OnClimbDown();
    public OnSitDown m_onClimbDown;

    public ConveyorActionIndicator m_indication;

    [SerializeField] Transform m_keybindPlaceholder;
    [SerializeField] Transform m_keybindExtraPlaceholder;
    [SerializeField] Transform[] m_sitPlaceholders;

    [SerializeField] Animator m_barrierEntryAnimator;
    [SerializeField] Animator m_barrierExitAnimator;
    [SerializeField] Collider[] m_barrierColliders;

    [Header("Tutorial only")]
    [SerializeField] Transform m_correctPlace;

    PushableObject m_pushableObject;
    Animator m_animator;

    Transform m_currentSitPlaceholder;

    /// <summary>
    /// True from the EDIT click until SitDown runs, and again from cancel until StopDriving, so
    /// input is ignored while the player is moving between states.
    /// </summary>
    public bool driveTransition{get; protected set;}

    public bool canInteract {get; protected set;}
    public bool isSitting {get; protected set;}



    private void Start() {

        m_animator = GetComponent<Animator>();
        m_pushableObject = GetComponent<PushableObject>();

        // Points the prompt anchor's parent along world forward regardless of how the station is
        // rotated.
        m_keybindPlaceholder.parent.forward = Vector3.forward;

        // Replaces the prefab reference with a child instance 2 units above the station, so every
        // later use of m_indication refers to this copy.
        m_indication = Instantiate(m_indication,transform);
        m_indication.ClearButtonIcon();
        m_indication.UpdateFillValue(0f);
        m_indication.transform.localPosition = (Vector3.zero + Vector3.up * 2f);

        EnableBarrierColliders(false);
        OpenEntryBarrier(false);

    }
    
    /// <summary>
    /// Passing null clears the target; the fold timer restarts for each new box either way.
    /// </summary>
    public void SetCurrentTargetBox(ManufacturingPart _boxTarget)
    {
        OpenEntryBarrier(false);
        m_indication.UpdateFillValue(0);
        m_boxTarget = _boxTarget;

        if(m_boxTarget != null)
        {
            m_boxTarget.transform.SetParent(transform);
            m_boxTarget.m_rigidbody.isKinematic = true;
        }
        timerToBoxFold = 0f;
    }
    public void OnPlace()
    {
        OpenEntryBarrier(false);
        OpenExitBarrier(true);
    }

    public void OpenEntryBarrier(bool _open = true)
    {
        m_barrierEntryAnimator.SetBool("IsOpened",_open);
    }

    public void OpenExitBarrier(bool _open = true)
    {
        m_barrierExitAnimator.SetBool("IsOpened",_open);
    }

    /// <summary>
    /// Prompts are only managed while nobody is seated. They show when the given player is within
    /// 1.7 units, and _forceTurnOff hides them whatever the distance. A player must be passed,
    /// since its members are read directly.
    /// </summary>
    void SetKeyBindsInDistance(Player _player = null,bool _forceTurnOff = false)
    {
        if(m_playerInteracting == null)
        {
            bool setActive = (Vector3.Distance(transform.position,_player.ReturnPosition()) < 1.7f);
            if(_forceTurnOff)
            {
                setActive = !_forceTurnOff;
            }
            _player.m_keybindPopUp.SetActiveAndUpdate(setActive); 
            _player.m_keybindPopUpExtra.SetActiveAndUpdate(setActive);

            m_pushableObject.ReturnInteractable().m_outlineEffect.SetOutlineWidth(4f);
            
            _player.m_keybindPopUpExtra.ChangeTargetAndIcon(m_keybindExtraPlaceholder,KeyBindPopup.ACTION.REACH);
            _player.m_keybindPopUpExtra.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.EDIT),_player.inputManager.controllerType);

            _player.m_keybindPopUp.ChangeTargetAndIcon(m_keybindPlaceholder,KeyBindPopup.ACTION.EDIT);
            _player.m_keybindPopUp.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION),_player.inputManager.controllerType);
        }
    }

    public void Placed()
    {
        EnableBarrierColliders(true);

        // Comparing the player in range before and after the refresh shows when the nearest player
        // has changed. The previous player's prompts are then forced off so they do not linger.
        Player beforePlayer = m_pushableObject.ReturnInteractable().m_currentPlayerInRange;
        m_pushableObject.ReturnInteractable().SetPlayerInRange();
        Player afterPlayer = m_pushableObject.ReturnInteractable().m_currentPlayerInRange;

        if(beforePlayer != null)
        {
            if (beforePlayer != afterPlayer)
            {
                SetKeyBindsInDistance(beforePlayer,true);
            }
        }

        if(afterPlayer == null)
        {
            return;
        }

        // A player who is near a box is left to the grab behaviour, so the station shows no
        // prompts and takes no input from them.
        if(afterPlayer.GetGrabBehaviour().currentBoxInRange){
            return;
        };

        SetKeyBindsInDistance(afterPlayer);

        if (afterPlayer.inputManager.ListenForClick(InputManager.PLAYER_ACTION.EDIT) && !driveTransition)
        {
            m_pushableObject.ReturnInteractable().m_outlineEffect.SetOutlineWidth(0f);
            m_playerInteracting = afterPlayer;

            m_animator.SetTrigger("SeatPop");

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SIT_CHAIR_SOUND);

            driveTransition = true;

            m_currentSitPlaceholder = ReturnClosestSitPlaceholder();

            afterPlayer.m_keybindPopUpExtra.SetActiveAndUpdate(false);

            // SitDown runs only when the player finishes moving to the seat, and the seat is
            // chosen before the move starts.
            m_playerInteracting.SetMovingItself(m_currentSitPlaceholder.position, m_currentSitPlaceholder.forward * Mathf.Rad2Deg, new Player.MovingItselfFinished(SitDown));
        }
        else if(afterPlayer.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            afterPlayer.m_keybindPopUpExtra.SetActiveAndUpdate(false);

            m_pushableObject.ReturnInteractable().ReturnToIdle();
            m_pushableObject.isPlaced = false;

            afterPlayer.enablePlayerMovement = false;
            afterPlayer.m_keybindPopUpExtra.SetActiveAndUpdate(false);

            m_pushableObject.ReturnInteractable().ReturnToIdle();
            // The grab is delayed by 0.1 s and player movement is disabled meanwhile, so the
            // player is held still while the placement is released.
            GameManager.m_instance.InvokeActionAfterTime(0.1f,new GameManager.DoActionAfterTime(m_pushableObject.GrabOnEdit));
        }
    }

    public void SitDown()
    {
        EnableBarrierColliders(true);

        m_playerInteracting.transform.SetParent(m_currentSitPlaceholder);
        m_playerInteracting.transform.localEulerAngles =Vector3.zero;

        m_playerInteracting.ChangeState(Player.PLAYER_STATE.Driving);
        m_playerInteracting.m_rigidBody.isKinematic = true;
        m_playerInteracting.m_interactable = m_pushableObject.ReturnInteractable();
        m_playerInteracting.SetTrigger("SitDownConveyor");

        // isSitting becomes true only after this delay, so Driven and subclass updates ignore the
        // player until the sit animation has had 0.25 s.
        GameManager.m_instance.InvokeActionAfterTime(0.25f,new GameManager.DoActionAfterTime(PlayerIsSitting));

        driveTransition = false;
    }

    public void StopDriving()
    {
        driveTransition = false;
        
        m_pushableObject.ReturnInteractable().objState = InteractableObject.OBJECT_STATE.PLACED;

        m_playerInteracting.ChangeState(Player.PLAYER_STATE.Running);
        m_playerInteracting.m_interactable = null;
        m_playerInteracting.enablePlayerMovement =true;
        m_playerInteracting.m_rigidBody.isKinematic = false;
        m_playerInteracting.transform.SetParent(null);

        m_animator.SetTrigger("SeatPopOff");
        m_indication.SetActive(false); 

        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BARRIER_SOUND);
        OpenEntryBarrier(false);
        
        // The player reference is cleared before m_onClimbDown runs, so that hook must not use
        // m_playerInteracting.
        m_playerInteracting = null;

        if(m_onClimbDown != null)
        {
            m_onClimbDown();
        }
    }
    public void Driven()
    {
        if(driveTransition || !GameManager.enablePlayerInput)
        {
            return;
        }

        if (!isSitting)
        {
            return;
        }

        // A press that also counts as PAUSE is ignored, so opening the pause menu does not make
        // the player stand up.
        if(m_playerInteracting.inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) && !m_playerInteracting.inputManager.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            m_indication.ClearButtonIcon();

            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.CHECK_IF_DRIVEN,gameObject));

            // isSitting drops at once to stop seated logic, while driveTransition holds until
            // StopDriving runs 0.5 s later.
            isSitting = false;
            driveTransition = true;
            m_playerInteracting.SetTrigger("StandUp");
            GameManager.m_instance.InvokeActionAfterTime(0.5f,new GameManager.DoActionAfterTime(StopDriving));
        }
    }

    public bool ReturnIfDriven()
    {
        return isSitting;
    }

    /// <summary>
    /// Picks the nearest seat within 5 units of the player. With seats at 3 and 1.2 units, index 1
    /// is returned. If none is closer than 5, seat 0 is used. The array must not be empty.
    /// </summary>
    public Transform ReturnClosestSitPlaceholder()
    {
        float maxDist = 5;

        int index = 0;
        for (int i = 0; i < m_sitPlaceholders.Length; i++)
        {
            float checkDist = Vector3.Distance(m_sitPlaceholders[i].position,m_playerInteracting.ReturnPosition());
            if(checkDist < maxDist)
            {
                index = i;
                maxDist = checkDist;
            }
        }
        return m_sitPlaceholders[index];
    }
    
    /// <summary>
    /// With no m_correctPlace set, any placement is accepted. Otherwise a wrong spot shows a dialog
    /// and is rejected.
    /// </summary>
    public bool CheckIfCorrectPlace(Transform _placement)
    {
        if(m_correctPlace == null)
        {
            return true;
        }

        if(_placement != m_correctPlace)
        {
            Dialog.SetDialogUI(true,GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.NOT_CORRECT));
            return false;
        }

        return true;
    }

    public void EnableBarrierColliders(bool _state)
    {
        for (int i = 0; i < m_barrierColliders.Length; i++)
        {
            m_barrierColliders[i].enabled = _state;
        }
    }

    void PlayerIsSitting()
    {
        // The subclass hook runs before isSitting is set, so inside it the station still reads as
        // not sitting.
        if(m_onSitDown != null)
        {
            m_onSitDown();
        }
        isSitting = true;
        m_pushableObject.ReturnInteractable().objState = InteractableObject.OBJECT_STATE.DRIVEN;
        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.CHECK_IF_DRIVEN,gameObject));
    }
}
