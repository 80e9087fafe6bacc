/*
 * Moves a crane body through a looping list of poses. GoToNextTarget picks the next pose and
 * starts the move unless one is already in progress. FixedUpdate then waits out that pose's delay
 * and eases position and rotation, using two animation curves, from the pose at call time to the
 * target over its duration. Lamps stay lit and a transition sound plays during the move, and
 * nothing advances unless the level state is IDLE.
 */
using UnityEngine;

public class ShipCrane : MonoBehaviour
{
    /// <summary>
    /// Delay and duration are in seconds; both divide elapsed time in FixedUpdate.
    /// </summary>
    [System.Serializable] public struct CraneTarget{ public Vector3 targetPosition; public Quaternion targetRotation; public float delay, duration; }
    [SerializeField] private Rigidbody craneCont;
    [SerializeField] private int currentTargetIndex;

    [SerializeField] private AnimationCurve movementAnimCurve, rotationAnimCurve;
    [SerializeField] private CraneTarget[] craneTargets;


    [SerializeField] private ConveyorLamp[] lamp;

    private float deltaTimeCurrent01, deltaTimeDelay01;
    private Vector3 startingPos;
    private Quaternion startingRot;

    private bool isMoving = false, isCompleteSoundPlayed = false, isOnDelay = false;

    const string CRANE_TRANSITION_SOUND = "bigCraneTransition";
    const string CRANE_STOP = "bigCraneStop";

    private FMOD.Studio.EventInstance transitionInstance;

    private void Start()
    {
        if (craneTargets.Length > 0)
        {
            // Snaps to the pose at the serialized starting index.
            craneCont.MovePosition(craneTargets[currentTargetIndex].targetPosition);
            craneCont.MoveRotation(craneTargets[currentTargetIndex].targetRotation);
        }
    }

    private void SetInstance()
    {
        // The sound instance is built once and reused by every later move.
        if (transitionInstance.isValid()) return;
        transitionInstance = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + CRANE_TRANSITION_SOUND));
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(transitionInstance, transform);
        GameManager.soundEventInstances.Add(transitionInstance);
    }

    private void SetLampsActive(bool _state)
    {
        for (int i = 0; i < lamp.Length; i++ )
        {
            if(lamp[i] == null)
            {
                // A null entry ends the loop, so lamps listed after it are left as they are.
                return;
            }

            lamp[i].SetLampActive(_state);
        }
    }

    public void GoToNextTarget()
    {
        if (isMoving || isOnDelay) return;

        SetInstance();
        SetLampsActive(true);

        currentTargetIndex++;
        // Wraps to the start: with three targets, stepping past index 2 returns to 0.
        if(currentTargetIndex >= craneTargets.Length) currentTargetIndex = 0;

        startingRot = craneCont.rotation;
        startingPos = craneCont.position;

        isMoving = true;
        isCompleteSoundPlayed = false;

        if (craneTargets[currentTargetIndex].delay != 0 && deltaTimeDelay01 != 1)
        {
            isOnDelay = true;
        }

        deltaTimeCurrent01 = 0;
    }

    private void FixedUpdate()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE) return;

        if (!isMoving) return;

        if (isOnDelay)
        {
            // Progress is time divided by delay: a 2 s delay adds 0.01 per 0.02 s step and reaches
            // 1 after 100 steps.
            deltaTimeDelay01 = Mathf.Clamp01(deltaTimeDelay01 + (Time.deltaTime/ craneTargets[currentTargetIndex].delay));

            if (deltaTimeDelay01 == 1)
            {
                transitionInstance.start();

                isOnDelay = false;
                deltaTimeDelay01 = 0;
            }

            return;
        }

        deltaTimeCurrent01 = Mathf.Clamp01(deltaTimeCurrent01 + Time.deltaTime / craneTargets[currentTargetIndex].duration);

        craneCont.MovePosition(Vector3.Lerp(startingPos, craneTargets[currentTargetIndex].targetPosition, movementAnimCurve.Evaluate(deltaTimeCurrent01)));
        craneCont.MoveRotation(Quaternion.Lerp(startingRot, craneTargets[currentTargetIndex].targetRotation, rotationAnimCurve.Evaluate(deltaTimeCurrent01)));

        // The stop sound and the fade-out start at 90% progress, once per move.
        if(deltaTimeCurrent01 > 0.9f && !isCompleteSoundPlayed)
        {
            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CRANE_STOP);
            transitionInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            isCompleteSoundPlayed = true;
        }

        if (deltaTimeCurrent01 == 1)
        {
            SetLampsActive(false);
            isMoving = false;
        }
    }
}
