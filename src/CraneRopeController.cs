/*
 * Raises and lowers a crane hook by moving its configurable joint's target position while a player
 * drives the crane and the level is idle. Update reads the driver's up and down holds and sends
 * the resulting direction to the looping rope sounds, and FixedUpdate redraws the rope line
 * between hinge and hook. The two looping FMOD events are created and started once, on first use,
 * and after that are only paused and unpaused; leaving the crane pauses both through the
 * controller's OnExit event.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class CraneRopeController : MonoBehaviour
{
    private const string ROPE_UP_SOUND = "event:/Sound Effects/Crane/craneRopeUp";
    private const string ROPE_DOWN_SOUND = "event:/Sound Effects/Crane/craneRopeLower";
    
    [SerializeField] private float ascendSpeed;
    [SerializeField] private float descendSpeed;
    [SerializeField] private float minDescentInUnits;
    [SerializeField] private CraneController craneController = null;
    [SerializeField] private Transform craneHook = null;
    [SerializeField] private Transform craneHookHindge = null;
    [SerializeField] private LineRenderer ropeRenderer = null;
    [SerializeField] private ConfigurableJoint hookJoint = null;

    private bool isSoundInstancesSet;
    private EventInstance ropeUpInstance;
    private EventInstance ropeDownInstance;

    /// <summary>
    /// Current hook depth along the joint's z axis, kept between 0 and minDescentInUnits.
    /// </summary>
    private float descentVal;

    private Player drivingPlayer;

 


    void Start()
    {
        ropeRenderer.positionCount = 2;
        // Subscribing here ties pausing the rope sounds to the controller's exit event.
        craneController.OnExit += ExitCrane;
    }

    private void ExitCrane()
    {
        ropeUpInstance.setPaused(true);
        ropeDownInstance.setPaused(true);
    }

    /// <summary>
    /// Guarded by isSoundInstancesSet so the events are created once; both start playing at once
    /// and rely on SetRopeSounds pausing them.
    /// </summary>
    private void SetSoundInstances()
    {
        if (isSoundInstancesSet)
        {
            return;
        }

        isSoundInstancesSet = true;
        ropeUpInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(ROPE_UP_SOUND));
        ropeDownInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(ROPE_DOWN_SOUND));
        RuntimeManager.AttachInstanceToGameObject(ropeUpInstance, transform);
        RuntimeManager.AttachInstanceToGameObject(ropeDownInstance, transform);
        ropeUpInstance.start();
        ropeDownInstance.start();
        GameManager.soundEventInstances.Add(ropeUpInstance);
        GameManager.soundEventInstances.Add(ropeDownInstance);
    }

    private void UpdateRope()
    {
        ropeRenderer.SetPosition(0, craneHookHindge.position);
        ropeRenderer.SetPosition(1, craneHook.position);
    }

    private void SetRopeSounds(float _deltaVal)
    {
        SetSoundInstances();
        if (drivingPlayer == null)
        {
            ropeUpInstance.setPaused(true);
            ropeDownInstance.setPaused(true);
            return;
        }

        if (drivingPlayer.inputManager.ListenForClick(InputManager.PLAYER_ACTION.UP_ACTION) ||
            drivingPlayer.inputManager.ListenForClick(InputManager.PLAYER_ACTION.DOWN_ACTION))
        {
            RuntimeManager.PlayOneShot(SoundSystem.CLICK_SOUND);
        }

        // _deltaVal is only −1, 0 or 1, so the ±0.1 thresholds just split the three cases: 0
        // pauses both loops, 1 unpauses the up loop, −1 the down loop.
        if (Mathf.Abs(_deltaVal) < 0.1f)
        {
            ropeUpInstance.setPaused(true);
            ropeDownInstance.setPaused(true);
            return;
        }

        if (_deltaVal > 0.1f)
        {
            ropeUpInstance.setPaused(false);
            return;
        }

        if (_deltaVal < -0.1f)
        {
            ropeDownInstance.setPaused(false);
        }
    }

    /// <summary>
    /// Holding both buttons applies both changes and sets _deltaVal to −1. With ascendSpeed 2,
    /// descendSpeed 3 and a 0.1 s frame, depth grows by 0.1.
    /// </summary>
    private void UpdateCraneHook()
    {
        float _deltaVal = 0;
        if (drivingPlayer.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.UP_ACTION))            
        {
            _deltaVal = 1;
            descentVal = Mathf.Clamp(descentVal - ascendSpeed * Time.deltaTime, 0,minDescentInUnits);
        }
        if (drivingPlayer.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.DOWN_ACTION))            
        {
            _deltaVal = -1;
            descentVal = Mathf.Clamp(descentVal + descendSpeed * Time.deltaTime, 0, minDescentInUnits);
        }

        // The joint drives the hook toward this offset, so the hook moves physically rather than
        // being placed directly.
        hookJoint.targetPosition = new Vector3(0, 0, descentVal);
        SetRopeSounds (_deltaVal);   
    }

    /// <summary>
    /// Redrawn in FixedUpdate, the same step in which the joint moves the hook.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateRope ();
    }

    private void Update()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        drivingPlayer = craneController.DrivingPlayer;
        if (drivingPlayer == null)
        {
            return;
        }

        UpdateCraneHook();
    }
}
