/*
 * Runs a one-way sequence driven by state. SetDecompressionActive starts it from IDLE: it closes
 * and locks doors, lights the lamps and marks the truck completed. Update, only while the level is
 * IDLE, fills a progress image over two seconds, then opens the exit and shows the completed
 * screen. One second later it turns off every force field and turns on the no-gravity zone. The
 * state never returns to IDLE, so each step runs once.
 */
using UnityEngine;
using UnityEngine.UI;

public class DecompressionRoom : MonoBehaviour
{
    /// <summary>
    /// NO_GRAVITY is the final state; Update has no case for it or for IDLE.
    /// </summary>
    private enum DECOMPRESSION_STATE { IDLE, DECOMPRESSION, COMPLETED, NO_GRAVITY}

    private const string DECOMPRESSION_SOUND = "decompRoomTrigger";
    private const string DECOMPRESSION_EJECT_SOUND = "decompRoomEject";
    private const float DECOMPRESSION_DURATION = 2;
    private const float NO_GRAVITY_DELAY = 1;

    [SerializeField] private Animator monitorAnimator;
    [SerializeField] private ParticleSystem decompressionParticle;
    [SerializeField] private Door extraPlayerEnterDoor;
    [SerializeField] private Door enterDoor;
    [SerializeField] private Door exitDoor;
    [SerializeField] private Image decompressionFillImage;
    [SerializeField] private ForceField[] forceFields;
    [SerializeField] private NoGravityZone noGravityZone;
    [SerializeField] private Truck truck;
    [SerializeField] private ConveyorLamp[] lamps;
    [SerializeField] private GameObject waitForLoadScreen;
    [SerializeField] private GameObject waitForDecompressionScreen;
    [SerializeField] private GameObject completedScreen;

    private float currentDecompressionDeltaTime;
    private float noGravityDelayDelta;

    private DECOMPRESSION_STATE state;

    // Start is called before the first frame update
    void Start()
    {
        // The exit stays closed until decompression completes.
        exitDoor.CloseDoor(transform);
    }

    private void SetLampsActive(bool _state)
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            lamps[i].SetLampActive(_state);
        }
    }

    public void SetDecompressionActive()
    {
        // Any later call finds a state past IDLE and does nothing.
        if (state == DECOMPRESSION_STATE.IDLE)
        {
            SetLampsActive(true);

            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DECOMPRESSION_SOUND);

            // The extra door is optional and is locked rather than closed.
            if (extraPlayerEnterDoor != null)
            {
                extraPlayerEnterDoor.SetDoorLocked();
            }

            monitorAnimator.SetTrigger("TurnOn");
            state = DECOMPRESSION_STATE.DECOMPRESSION;
            waitForLoadScreen.SetActive(false);
            waitForDecompressionScreen.SetActive(true);
            decompressionParticle.Play();
            enterDoor.CloseDoor(transform);
            truck.SetCompleted();
        }
    }

    void Update()
    {
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        switch (state)
        {
            case DECOMPRESSION_STATE.DECOMPRESSION:
                currentDecompressionDeltaTime += Time.deltaTime;

                // Fill grows linearly with time: one second in gives 0.5 of the two-second
                // duration.
                decompressionFillImage.fillAmount = currentDecompressionDeltaTime / DECOMPRESSION_DURATION;

                if (currentDecompressionDeltaTime >= DECOMPRESSION_DURATION)
                {
                    SetLampsActive(false);
                    exitDoor.OpenDoor(transform);
                    completedScreen.SetActive(true);
                    waitForDecompressionScreen.SetActive(false);
                    // The monitor receives the same trigger again at completion.
                    monitorAnimator.SetTrigger("TurnOn");

                    FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DECOMPRESSION_EJECT_SOUND);

                    state = DECOMPRESSION_STATE.COMPLETED;
                }

                break;

            case DECOMPRESSION_STATE.COMPLETED:
                // This second timer starts only after completion, giving the one-second delay
                // before gravity is removed.
                noGravityDelayDelta += Time.deltaTime;

                if(noGravityDelayDelta >= NO_GRAVITY_DELAY)
                {
                    for (int i = 0; i < forceFields.Length; i++)
                    {
                        forceFields[i].SetForceFieldActive(false);
                    }

                    // The zone is optional, while every listed force field is turned off.
                    if (noGravityZone != null)
                    {
                        noGravityZone.SetZoneActive(true);
                    }

                    state = DECOMPRESSION_STATE.NO_GRAVITY;
                }

                break;
        }
    }
}
