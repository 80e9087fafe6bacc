/*
 * Moves a ship along curve-shaped interpolations between poses. CallShip sets an approach from the
 * current pose to shipStandTarget, and SwimAway sets a departure to shipEndTarget; both restart
 * the shared progress swimDelta01. Update advances that progress only while the level is IDLE. On
 * approach it moves through COMMING, DOCKING and WAITING, and after departing it returns to
 * IN_ACTIVE, firing the matching events and toggling the optional truck's field. A noise-driven
 * wobble on a child transform runs every idle frame whatever the state.
 */
using UnityEngine;
using UnityEngine.Events;

public class Boat : MonoBehaviour
{
    public enum SHIP_STATE { IN_ACTIVE, COMMING, DOCKING, WAITING, SWIMMING_AWAY }

    /// <summary>
    /// Floor for the travel time in seconds; both the Min attribute and Start keep the used
    /// duration at or above it.
    /// </summary>
    private const float SHIP_SWIM_IN_DURATION = 10;

    [SerializeField] private Rigidbody rb;
    [SerializeField] private Transform shipRbCont;

    [SerializeField] private float wobbleRotationSpeed;
    [SerializeField] private float amplitudeRot;
    [SerializeField] private float amplitudeY;

    [SerializeField][Min(SHIP_SWIM_IN_DURATION)] private float shipSwimDuration;


    [SerializeField] private ManufacturingPart.BOX_TYPE boxType;
    [SerializeField] private Transform shipStandTarget;
    [SerializeField] private Transform shipEndTarget;
    [SerializeField] private UnityEvent OnDock;
    [SerializeField] private UnityEvent OnWait;
    [SerializeField] private UnityEvent OnSwimAway;
    [SerializeField] private AnimationCurve swimInCurvePos;
    [SerializeField] private AnimationCurve swimInCurveRot;
    [SerializeField] private AnimationCurve swimAwayCurve;
    [SerializeField] private Truck truckCont;

    [SerializeField] private bool isActiveFromStart; 


    private Quaternion startRot; 
    private Quaternion targetRot;

    private Vector3 startPos;
    private Vector3 targetPos;
    private Vector3 wobbleFXEuler;

    private float swimDelta01;
    private float deltaTimeRot;
    private float currentSwimDuration;

    public SHIP_STATE shipState { get; private set; }

    public bool IsShipSailing { get; private set; }

    private AnimationCurve currentCurvePos;
    private AnimationCurve currentCurveRot;

    public ManufacturingPart.BOX_TYPE BoxType { get => boxType; }

    void Start()
    {
        // With shipSwimDuration 15 the travel time becomes 15; with 10 or less it stays 10.
        currentSwimDuration = SHIP_SWIM_IN_DURATION;

        if(shipSwimDuration > SHIP_SWIM_IN_DURATION)
        {
            currentSwimDuration = shipSwimDuration;
        }

        shipState = SHIP_STATE.IN_ACTIVE; 

        // A ship active from start stays visible in IN_ACTIVE with the truck field untouched; any
        // other ship is hidden until CallShip and the field is turned on.
        if(isActiveFromStart) 
        {
            return;
        }

        gameObject.SetActive(false);

        if(truckCont != null)
        {
            truckCont.SetFieldActive(true);
        }

    }

    public void CallShip()
    {
        if(IsShipSailing)
        {
            return;
        }

        // A departure leaves the progress at 1, so it starts again from 0.
        swimDelta01 = 0;
        // Starting from the current pose lets the approach begin wherever the ship was left.
        startPos = transform.position;
        targetPos = shipStandTarget.position;

        gameObject.SetActive(true);

        currentCurvePos = swimInCurvePos;
        currentCurveRot = swimInCurveRot;

        startRot = transform.rotation;
        targetRot = shipStandTarget.rotation;
        shipState = SHIP_STATE.COMMING;
        IsShipSailing = true;
    }

    public void SwimAway()
    {
        // Only a docked ship in WAITING with no movement running can depart; any other call is
        // ignored.
        if (shipState != SHIP_STATE.WAITING || IsShipSailing || shipState == SHIP_STATE.IN_ACTIVE || shipState == SHIP_STATE.SWIMMING_AWAY)
        {
            return;
        }

        if (truckCont != null)
        {
            truckCont.SetFieldActive(false);
        }

        EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.SHIP_SAIL_AWAY, gameObject));
        OnSwimAway.Invoke();

        currentCurvePos = swimAwayCurve;
        currentCurveRot = swimAwayCurve;

        targetRot = shipEndTarget.rotation;
        targetPos = shipEndTarget.position;

        shipState = SHIP_STATE.SWIMMING_AWAY;

        startPos = transform.position;
        startRot = transform.rotation;

        swimDelta01 = 0;
        IsShipSailing = true;

        if (truckCont != null)
        {
            truckCont.SetCompleted();
        }
    }

    /// <summary>
    /// Progress grows by deltaTime divided by the travel time and is clamped to [0, 1]; with a 10
    /// second duration, a 0.02 second frame adds 0.002. The curves reshape that progress before the
    /// pose is lerped and written through the rigidbody.
    /// </summary>
    private void SwimTransition()
    {
        swimDelta01 = Mathf.Clamp01(swimDelta01 + (Time.deltaTime / currentSwimDuration));

        rb.position = Vector3.Lerp(startPos, targetPos, currentCurvePos.Evaluate(swimDelta01));
        rb.rotation = Quaternion.Lerp(startRot, targetRot, currentCurveRot.Evaluate(swimDelta01));
    }

    void Update()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        switch (shipState)
        {
            case SHIP_STATE.COMMING:
                SwimTransition();

                // Docking begins once the approach passes 60 percent; the state change makes
                // OnDock fire once, and the same curves finish the trip.
                if (swimDelta01 > 0.6f)
                {
                    shipState = SHIP_STATE.DOCKING;
                    OnDock.Invoke();
                }
                break;

            case SHIP_STATE.DOCKING:
                SwimTransition();

                // The exact comparison holds because Clamp01 returns exactly 1 once progress
                // reaches the end.
                if (swimDelta01 == 1)
                {
                    if (truckCont != null)
                    {
                        truckCont.SetFieldActive(true);
                    }

                    // Clearing IsShipSailing together with entering WAITING is what lets SwimAway
                    // proceed.
                    IsShipSailing = false;
                    shipState = SHIP_STATE.WAITING;

                    EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.SHIP_DOCK, gameObject));
                    OnWait.Invoke();
                }
                break;

            case SHIP_STATE.SWIMMING_AWAY:
                SwimTransition();

                if (swimDelta01 == 1)
                {
                    IsShipSailing = false;
                    shipState = SHIP_STATE.IN_ACTIVE;
                    gameObject.SetActive(false);
                }
                break;
        }

        // The wobble angle grows by wobbleRotationSpeed per second; its sine and cosine, scaled by
        // Perlin noise and amplitudeRot, give the X and Z tilt in degrees.
        deltaTimeRot += Time.deltaTime * wobbleRotationSpeed;

        wobbleFXEuler = new Vector3(Mathf.Sin(deltaTimeRot) * Mathf.PerlinNoise(0, deltaTimeRot), 0, Mathf.Cos(deltaTimeRot) * Mathf.PerlinNoise(0.1f, -deltaTimeRot)) * amplitudeRot;

        shipRbCont.localRotation = Quaternion.Euler(wobbleFXEuler);
        // The vertical bob reuses the X tilt scaled by amplitudeY, so rise and tilt move together.
        shipRbCont.localPosition = new Vector3(0, wobbleFXEuler.x * amplitudeY, 0);
    }
}
