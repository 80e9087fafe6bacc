/*
 * Runs a timed room transition. Either public open call closes both doors, turns both screens red,
 * lights the lamps, plays a one-shot sound and the particles, and stores in onComplete which door
 * to open. Update counts the time, and after TRANSITION_DURATION seconds it opens only the
 * requested door and turns that side's screen green. Open calls made while a transition runs are
 * ignored.
 */
using UnityEngine;

public class TransitionRoom : MonoBehaviour
{
    private const float TRANSITION_DURATION = 2f;
    private const string TRANSITION_SFX = "decompRoomTrigger";

    [SerializeField] private Door leftDoor;
    [SerializeField] private Door rightDoor;

    [SerializeField] private SpriteRenderer leftScreen;
    [SerializeField] private SpriteRenderer rightScreen;
    [SerializeField] private Color32 redColor;
    [SerializeField] private Color32 greenColor;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private ConveyorLamp[] lamps;
    private float transitionDeltaTime;

    private bool isInTransition;
    private OnTransitionComplete onComplete;

    private void Start()
    {
        rightScreen.color = Color.red;
    }

    private void StartTransition()
    {
        isInTransition = true;
        transitionDeltaTime = 0;
        SetLampsActive(true);

        leftDoor.CloseDoor(transform);
        rightDoor.CloseDoor(transform);

        leftScreen.color = redColor;
        rightScreen.color = redColor;

        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + TRANSITION_SFX);
        particles.Play();
    }

    public void OpenLeftDoor()
    {
        if (isInTransition)
            return;

        StartTransition();
        // onComplete is assigned in the same call as StartTransition, so it is always set before
        // Update can reach the end of the timer.
        onComplete = () => { OpenDoorAfterTransition(false); };
    }

    public void OpenRightDoor()
    {
        if (isInTransition)
            return;

        StartTransition();
        onComplete = () => { OpenDoorAfterTransition(true); };
    }

    private void OpenDoorAfterTransition(bool _rightDoor)
    {
        // The opened side turns green and the other side goes back to red.
        if (_rightDoor)
        {
            leftScreen.color = redColor;
            rightScreen.color = greenColor;
            rightDoor.OpenDoor(transform);
            return;
        }

        rightScreen.color = redColor;
        leftScreen.color = greenColor;
        leftDoor.OpenDoor(transform);
    }

    private void SetLampsActive(bool _state)
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            lamps[i].SetLampActive(_state);
        }
    }

    private void Update()
    {
        if (isInTransition)
        {
            transitionDeltaTime += Time.deltaTime;

            // Time builds up frame by frame; at 60 fps, 2 seconds is about 120 Update calls.
            if (transitionDeltaTime >= TRANSITION_DURATION)
            {
                onComplete();
                // Clearing the flag and the delegate after the call lets the next open request
                // start a fresh transition.
                isInTransition = false;
                onComplete = null;
            }
        }
    }

    private delegate void OnTransitionComplete();
}
