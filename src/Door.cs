/*
 * Drives a door made of one or two leaves that either slide along one local axis or rotate between
 * two sets of Euler angles. Buttons call OpenDoor and CloseDoor with their own Transform, and
 * buttonsActive tracks which ones are still held. SetDoorState records the new state, plays its
 * sound and captures start and target poses. Update then advances a 0–1 progress value through the
 * animation curve, rotating leaves there, while sliding leaves are moved in FixedUpdate. When
 * progress reaches 1, the door either reverses (looping) or stops and fires its finish event and
 * any one-shot callback.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class Door : MonoBehaviour
{
    /// <summary>
    /// Built in Start, so buttons must not call OpenDoor or CloseDoor before this component has
    /// started.
    /// </summary>
    [HideInInspector] public List<Transform> buttonsActive;

    [SerializeField] float doorOpenDuration = 1f;
    [SerializeField] Transform m_doorLeft;
    [SerializeField] Transform m_doorRight;
    [SerializeField] AnimationCurve m_doorAnimationCurve;

    [SerializeField] bool isDoorOpenedOnStart;
    [SerializeField] bool isLooping;

    [SerializeField] UnityEvent customOnActionStart;
    [SerializeField] UnityEvent customOnActionFinish;


    [SerializeField] EventReference customOpenSound;
    [SerializeField] EventReference customCloseSound;


    /// <summary>
    /// Defaults to CLOSED, the enum's first value, so a request to close a door that has never
    /// moved is ignored by SetDoorState.
    /// </summary>
    DOOR_STATE doorState;

    /// <summary>
    /// Cleared after it fires, so a callback runs at most once per OpenDoorWithCallback call.
    /// </summary>
    OnDoorOpen m_onDoorOpen; // Called if it's a onetime door

    public delegate void OnDoorOpen();

    /// <summary>
    /// Animation progress from 0 to 1, reset to 0 on every state change.
    /// </summary>
    float doorDeltaTime;
    bool isStateChanging;
    bool isLocked;
    /// <summary>
    /// Sliding positions measured along doorSlidingAxis: the start is read from the right leaf, and
    /// the target comes from m_doorPosX.
    /// </summary>
    float doorXStart, doorXTarget;

    private void Start()
    {
        buttonsActive = new List<Transform>();

        if (isDoorOpenedOnStart)
        {
            // Suppresses the open sound for this initial opening only; SetDoorState clears the
            // flag on its first real change.
            firstTimeOpen = true;
            SetDoorState(DOOR_STATE.OPENED);
        }
    }

    public void SetDoorLocked()
    {
        isLocked = true;

        SetDoorState(DOOR_STATE.CLOSED);
    }

    public void OpenDoorWithCallback(OnDoorOpen _onDoorOpened)
    {
        m_onDoorOpen = _onDoorOpened;

        SetDoorState(DOOR_STATE.OPENED);
    }

    public void OpenDoor(Transform _button)
    {
        if (isLocked)
        {
            return;
        }

        if (_button != null)
        {
            if (!buttonsActive.Contains(_button))
            {
                buttonsActive.Add(_button);
            }
        }

        if (customOnActionStart.GetPersistentEventCount() > 0 && !isMultipleButtonsPressed)
        {
            customOnActionStart.Invoke();
        }

        // In single-button mode any press opens the door. In multi-button mode it opens only once
        // every entry in specificButtons is held: with A and B listed, pressing A does nothing and
        // then pressing B opens it. An empty specificButtons list passes the check on any press.
        if (!isMultipleButtonsPressed || (isMultipleButtonsPressed && AllSpecifiedButtonsActive()))
        {
            SetDoorState(DOOR_STATE.OPENED);
        }
    }

    public void CloseDoor(Transform _button)
    {
        if (customOnActionStart.GetPersistentEventCount() > 0 && !isMultipleButtonsPressed)
        {
            customOnActionStart.Invoke();
        }

        if (_button != null)
        {
            if (buttonsActive.Contains(_button))
            {
                buttonsActive.Remove(_button);
            }
        }

        // In single-button mode the door stays open while any other button is still held. With A
        // and B held, releasing A leaves a count of 1 and returns here. In multi-button mode any
        // release closes it.
        if (buttonsActive.Count > 0 && !isMultipleButtonsPressed)
        {
            return;
        }

        SetDoorState(DOOR_STATE.CLOSED);
    }
    bool AllSpecifiedButtonsActive()
    {
        // Return false if at least one of the specific buttons is not active
        foreach (Transform button in specificButtons)
        {
            if (!buttonsActive.Contains(button))
            {
                return false;
            }
        }
        return true;
    }

    ////  SLIDING Door Behaviour
    [SerializeField, Header("SHOULD BE 1 OR 0 IN SPECIFIC AXIS")] Vector3 doorSlidingAxis = new Vector3(1f, 0, 0);

    public enum DOOR_TYPE
    {
        SLIDING,ROTATING
    }
    [SerializeField] DOOR_TYPE doorType;
    [SerializeField , Header("IF POSITION | X - CLOSED DOOR, Y - OPENED")]Vector2 m_doorPosX;
   
    //// /// Rotation Door Behaviour
    [Header("ROTATION EulerAngles")]
    [SerializeField] Vector3 closedRotR;
    [SerializeField] Vector3 openRotR;

    [SerializeField] Vector3 closedRotL;
    [SerializeField] Vector3 openRotL;


    [SerializeField] Rigidbody doorRightRigidbody;


    [Header("Multiple Buttons")]
    [SerializeField] bool isMultipleButtonsPressed;
    [SerializeField]
    List<Transform> specificButtons = new List<Transform>();
    Quaternion l_doorStartQuat,l_DoorTargetQuat;
    Quaternion r_doorStartQuat,r_DoorTargetQuat;

    bool firstTimeOpen;

    /// <summary>
    /// Requests for the current state are dropped, so repeated presses neither replay the sound nor
    /// restart the animation. Start poses are taken from where the leaves are now, so reversing
    /// mid-motion continues smoothly from that point.
    /// </summary>
    void SetDoorState(DOOR_STATE _state)
    {
        if (_state != doorState)
        {
            if (!firstTimeOpen)
            {
                if (_state == DOOR_STATE.CLOSED)
                {
                    if (!customCloseSound.IsNull)
                    {
                        RuntimeManager.PlayOneShot(customCloseSound);
                    }
                }
                else if (_state == DOOR_STATE.OPENED)
                {
                    if (!customOpenSound.IsNull)
                    {
                        RuntimeManager.PlayOneShot(customOpenSound);
                    }
                }
            }

            firstTimeOpen = false;

            doorState = _state;

            if (doorType == DOOR_TYPE.SLIDING)
            {
                if (_state == DOOR_STATE.OPENED)
                {
                    // Projects the right leaf's local position onto the axis. With axis (1,0,0)
                    // and the leaf at x = 0.4, the slide starts at 0.4.
                    doorXStart = Vector3.Dot(m_doorRight.localPosition, doorSlidingAxis);
                    doorXTarget = m_doorPosX.y;
                }
                else
                {
                    doorXStart = Vector3.Dot(m_doorRight.localPosition, doorSlidingAxis);
                    doorXTarget = m_doorPosX.x;
                }
            }
            else if (doorType == DOOR_TYPE.ROTATING)
            {
                if(m_doorLeft != null)
                {
                    l_doorStartQuat = m_doorLeft.localRotation;
                }
                if(m_doorRight != null)
                {
                    r_doorStartQuat = m_doorRight.localRotation;
                }

                if (_state == DOOR_STATE.OPENED)
                {
                    r_DoorTargetQuat = Quaternion.Euler(openRotR);
                    l_DoorTargetQuat = Quaternion.Euler(openRotL);
                }
                else
                {
                    r_DoorTargetQuat = Quaternion.Euler(closedRotR);
                    l_DoorTargetQuat = Quaternion.Euler(closedRotL);
                }
            }


            // Resetting progress here also restarts the animation when a looping door flips state
            // in Update.
            isStateChanging = true;
            doorDeltaTime = 0f;
        }
    }

    /// <summary>
    /// The left leaf is passed with a direction of -1 and the right with +1, so the leaves mirror
    /// each other. With m_doorPosX = (0, 1.5), opening moves the right leaf to 1.5 and the left to
    /// -1.5. Only the component on the sliding axis is replaced. If several axis components are 1,
    /// the last matching branch (z) wins.
    /// </summary>
    void UpdateDoorPos(int _direction = 1, Transform _targetDoor = null)
    {
        if (_targetDoor == null)
        {
            return;
        }

        float dir;

        // Mathf.Lerp clamps its factor, so curve values outside 0–1 cannot push a leaf past the
        // start or target.
        dir = Mathf.Lerp(doorXStart, doorXTarget, m_doorAnimationCurve.Evaluate(doorDeltaTime));

        Vector3 newPos = Vector3.zero;
        if (doorSlidingAxis.x == 1)
        {
            newPos = new Vector3(_direction * dir, _targetDoor.transform.localPosition.y, _targetDoor.transform.localPosition.z);
        }

        if (doorSlidingAxis.y == 1)
        {
            newPos = new Vector3(_targetDoor.transform.localPosition.x, _direction * dir, _targetDoor.transform.localPosition.z);
        }

        if (doorSlidingAxis.z == 1)
        {
            newPos = new Vector3(_targetDoor.transform.localPosition.x, _targetDoor.transform.localPosition.y, _direction * dir);
        }

        _targetDoor.localPosition = newPos;

        // Left is updated before right, so the rigidbody ends each call pair at the right leaf's
        // world position.
        if (doorRightRigidbody != null)
        {
            doorRightRigidbody.position = _targetDoor.position;
        }
    }

    private void Update()
    {

        // Progress freezes while the level is not IDLE and resumes where it stopped.
        if(GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }
        if (isStateChanging)
        {
            // With doorOpenDuration = 2 at 60 fps, each frame adds about 0.0083, so a change takes
            // about 120 frames. The clamp makes progress land exactly on 1, which the equality
            // test below relies on.
            doorDeltaTime = Mathf.Clamp01(doorDeltaTime + Time.deltaTime / doorOpenDuration);

            if (doorType ==DOOR_TYPE.ROTATING)
            {
                if(m_doorLeft != null) m_doorLeft.transform.localRotation = Quaternion.Lerp(l_doorStartQuat,l_DoorTargetQuat,m_doorAnimationCurve.Evaluate(doorDeltaTime));
                if(m_doorRight != null) m_doorRight.transform.localRotation = Quaternion.Lerp(r_doorStartQuat,r_DoorTargetQuat,m_doorAnimationCurve.Evaluate(doorDeltaTime));
            }

            if (doorDeltaTime == 1f)
            {
                // The last step of a sliding door is applied here, since FixedUpdate no longer
                // moves the leaves once the change has ended or reversed.
                if (doorType == DOOR_TYPE.SLIDING)
                {
                    UpdateDoorPos(-1, m_doorLeft);
                    UpdateDoorPos(1, m_doorRight);
                }

                // A looping door flips state each time it finishes, so it swings back and forth
                // indefinitely and never reaches the finish event or callback.
                if (isLooping)
                {
                    if (doorState == DOOR_STATE.CLOSED)
                    {
                        SetDoorState(DOOR_STATE.OPENED);
                    }
                    else
                    {
                        SetDoorState(DOOR_STATE.CLOSED);
                    }
                }
                else
                {
                    isStateChanging = false;

                    if (customOnActionFinish.GetPersistentEventCount() > 0)
                    {
                        customOnActionFinish.Invoke();
                    }

                    // The one-shot callback fires only if the door finished in the OPENED state.
                    if (doorState == DOOR_STATE.OPENED && m_onDoorOpen != null)
                    {
                        m_onDoorOpen();
                        m_onDoorOpen = null;
                    }
                }
            }
        }
    }

    private void FixedUpdate()
    {
        // Sliding movement runs in FixedUpdate, alongside the right rigidbody, while its progress
        // advances in Update, which also applies the last step.
        if (doorType == DOOR_TYPE.SLIDING)
        {
            if (isStateChanging)
            {
                UpdateDoorPos(-1, m_doorLeft);
                UpdateDoorPos(1, m_doorRight);
            }
        }
    }

    private enum DOOR_STATE
    {
        CLOSED,
        OPENED
    }

}
