/*
 * While active, opens a random door from the list every 20 to 60 seconds and removes it, so no
 * door opens twice; the timer halts during dialogs, while paused, or once the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CabinsManager : MonoBehaviour
{
    private const float MIN_DOOR_OPEN_TIME = 20;
    private const float MAX_DOOR_OPEN_TIME = 60;

    [HideInInspector]
    public bool isActive;
    [SerializeField]
    private List<Door> cabinsInStage;

    private float nextDoorOpenDeltaTime;
    private float nextDoorOpenTimeTarget;

    // Start is called before the first frame update
    private void Start()
    {
        nextDoorOpenTimeTarget = Random.Range(MIN_DOOR_OPEN_TIME, MAX_DOOR_OPEN_TIME);
    }


    public void OpenRandomCabin()
    {
        // A null entry at the chosen index only skips this opening; it stays in the list and can
        // be drawn again.
        int index = Random.Range(0, cabinsInStage.Count);
        if(cabinsInStage[index] == null)
        {
            return;
        }
        Door door =  cabinsInStage[index];
        cabinsInStage.RemoveAt(index);
        door.OpenDoor(transform);
    }

    void Update()
    {
        if(!isActive || cabinsInStage.Count == 0 || Dialog.isDialogEnabled || GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED)
        {
            return;
        }

        nextDoorOpenDeltaTime += Time.deltaTime;

        if(nextDoorOpenDeltaTime >= nextDoorOpenTimeTarget)
        {
            OpenRandomCabin();

            // The timer restarts and a fresh random target is drawn after every attempt.
            nextDoorOpenDeltaTime = 0;
            nextDoorOpenTimeTarget = Random.Range(MIN_DOOR_OPEN_TIME, MAX_DOOR_OPEN_TIME);
        }
    }
}
