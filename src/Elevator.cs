/*
 * Moves a rigidbody cart back and forth between two points along an animation curve, pausing at
 * each end, spinning its rail wheels and looping a crane sound while it moves. FixedUpdate holds
 * the whole state machine. It idles while the elevator is inactive or the level is not IDLE, then
 * counts down the wait, then advances a 0 to 1 progress value until it hits an end and reverses.
 * Instances with sound register in a static list so SetLevelElevatorsOff can switch them all off.
 * ClearElevatorList empties that list, which as a static otherwise keeps its entries across scene
 * loads.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;

public class Elevator : MonoBehaviour
{
    private const float DELAY_BEFORE_MOVEMENT = 2f;
    private const float MOVEMENT_SPEED = 0.2f;
    private const string CRANE_TRANSITION_SOUND = "bigCraneTransition";

    [SerializeField] private bool withSound = true;
    [SerializeField] private bool isWithDelay = true;

    private static List<Elevator> elevators;

    [SerializeField] private Rigidbody cart;
    [SerializeField] private Transform[] movementPoints;
    [SerializeField] private Transform[] railWheels;

    [SerializeField] private AnimationCurve movementCurve;
    [SerializeField] private float customMovementSpeed;
    [SerializeField] private float customDelayBeforeMovement;
    [SerializeField] private bool autoStart;
    private bool isActive;
    private float deltaMovement01;
    private float direction;

    private float deltaWaiting;
    private float currentMovementSpeed;
    private float currentDelayBeforeMovement;
    private bool isWaiting;

    private PLAYBACK_STATE playbackTransition;
    private EventInstance transitionInstance;

    private void Start()
    {
        if(elevators == null)
        {
            elevators = new List<Elevator>();
        }

        if (withSound)
        {
            elevators.Add(this);
        }
        // With the default speed of 0.2, one full traversal takes 1 / 0.2 = 5 seconds. A custom
        // delay applies only when it is longer than 2 seconds, so a custom value of 1.5 still
        // gives a 2-second wait.
        currentMovementSpeed = MOVEMENT_SPEED;
        if (customMovementSpeed != 0)
        {
            currentMovementSpeed = customMovementSpeed;
        }

        currentDelayBeforeMovement = DELAY_BEFORE_MOVEMENT;
        if (customDelayBeforeMovement > DELAY_BEFORE_MOVEMENT)
        {
            currentDelayBeforeMovement = customDelayBeforeMovement;
        }
        if (!autoStart)
        {
            isActive = false;
        }
        else
        {
            SetElevatorActive(true);
        }
        direction = 1f;
        // Starting in the waiting state means the cart holds at its first point for the full delay
        // before its first run, when isWithDelay is set.
        isWaiting = true;
    }

    public static void SetLevelElevatorsOff()
    {
        if(elevators == null)
        {
            return;
        }

        for (int i = 0; i < elevators.Count; i++)
        {
            if (elevators[i] != null)
            {
                elevators[i].SetElevatorActive(false);
            }
        }
    }

    public static void ClearElevatorList()
    {
        if(elevators == null)
        {
            return;
        }
        elevators.Clear();
    }

    /// <summary>
    /// Creates the transition event at most once per elevator, thanks to the isValid guard. It
    /// attaches the event to this transform and registers it in GameManager.soundEventInstances.
    /// SetElevatorActive calls this every time, so the instance exists before FixedUpdate starts
    /// it.
    /// </summary>
    private void SetInstance()
    {
        if (!withSound)
        {
            return;
        }

        if (transitionInstance.isValid())
        {
            return;
        }
        transitionInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + CRANE_TRANSITION_SOUND));
        RuntimeManager.AttachInstanceToGameObject(transitionInstance, transform, false);
        GameManager.soundEventInstances.Add(transitionInstance);
    }

    public void SetElevatorActive(bool _state)
    {
        SetInstance();
        isActive = _state;    
    }

    private void ChangeDirection()
    {
        direction = -direction;    
    }

    private void SetWheelRotation()
    {
        for (int i = 0; i < railWheels.Length; i++)
        {
            railWheels[i].Rotate(0, 0, direction * 3f);
        }
    }


    private void FixedUpdate()
    {
        if (withSound)
        {
            transitionInstance.getPlaybackState(out playbackTransition);
        }

        // An inactive elevator or a non-IDLE level freezes progress and the wait timer, and fades
        // the sound out.
        if (!isActive || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            if(withSound && playbackTransition != PLAYBACK_STATE.STOPPED)
            {
                transitionInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }

            return;
        }


        if (isWithDelay && isWaiting)
        {
            deltaWaiting += Time.deltaTime;
            if (currentDelayBeforeMovement <= deltaWaiting)
            {
                deltaWaiting = 0;
                isWaiting = false;
            }

            return;
        }


        
        if (withSound && playbackTransition != PLAYBACK_STATE.PLAYING && playbackTransition != PLAYBACK_STATE.STARTING)
        {
            transitionInstance.start();
        }

        // Clamp01 pins the value to exactly 0 or 1 at an end, which lets the equality test below
        // catch the turnaround. For example, with a deltaTime of 0.02 and speed 0.2 the step is
        // 0.004, so 0.998 becomes 1.002, clamps to 1, reverses direction and starts the wait.
        deltaMovement01 = Mathf.Clamp01(deltaMovement01 + Time.deltaTime * direction * currentMovementSpeed);
        SetWheelRotation();
        if (deltaMovement01 == 0 || deltaMovement01 == 1)
        {
            ChangeDirection();
            if (isWithDelay)
            {
                isWaiting = true;
            }

            if (withSound)
            {
                transitionInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }
        // The position uses the curve-shaped progress rather than the linear value, so the curve
        // controls the easing between movementPoints[0] and movementPoints[1].
        cart.MovePosition(Vector3.Lerp(movementPoints[0].position, movementPoints[1].position, movementCurve.Evaluate(deltaMovement01)));
    }





}
