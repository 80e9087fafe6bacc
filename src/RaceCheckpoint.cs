/*
 * A trigger volume that passes the player's entry to the race manager as a start, checkpoint or
 * finish event, chosen by its serialized type.
 */
using UnityEngine;

public class RaceCheckpoint : MonoBehaviour
{
    public enum CHECKPOINT_TYPE { START, CHECKPOINT, FINISH }
    [SerializeField] private CHECKPOINT_TYPE checkpointType;
    [SerializeField] private RaceManager raceManager;

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged Player count; anything else passing through is ignored.
        if (other.CompareTag("Player"))
        {
            switch (checkpointType)
            {
                case CHECKPOINT_TYPE.START:
                    raceManager.StartRace();
                    break;
                case CHECKPOINT_TYPE.CHECKPOINT:
                    raceManager.Checkpoint();
                    break;
                case CHECKPOINT_TYPE.FINISH:
                    raceManager.TryToFinishRace();
                    break;
            }
        }
    }
}
