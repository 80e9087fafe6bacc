/*
 * Every 0.3 seconds, while a player is assigned, can move and is not driving, this casts a ray
 * straight up from just above the object against the serialized mask. If the ray hits something,
 * the object is moved to the first of eight ring points around it whose own upward ray is clear.
 * SetPlayer has to be called first, because Update does nothing while the player is null.
 */
using UnityEngine;

public class ColliderCheck : MonoBehaviour
{
    [SerializeField]
    LayerMask mask;

    Player player;
    float collCheckDelta;

    /// <summary>
    /// Tries 8 points one unit around the player, 45 degrees apart.
    /// </summary>
    Vector3 FindNewAvailablePos()
    {
        // Starting at -180 degrees makes the first offset (0, 0, -1). The next is (-0.71, 0,
        // -0.71) at -135, and the sweep ends at 135.
        int lastRot = -180;
        
        for (int i = 0; i < 8; i++)
        {
            Vector3 sinCosPos = transform.position + Vector3.up * 0.2f + new Vector3(Mathf.Sin(lastRot * Mathf.Deg2Rad), 0f, Mathf.Cos(lastRot * Mathf.Deg2Rad));
            if (CheckIfPosAvailable(sinCosPos))
            {
                // The returned point keeps its 0.2 lift, so each relocation also raises the object
                // slightly.
                return sinCosPos;
            }
            lastRot += 45;
        }

        // If all eight points are blocked, the object stays where it is.
        return transform.position;
    }

    public void SetPlayer(Player _player)
    {
        player = _player;
    }

    public void CheckIfInCollider()
    {
        if (!CheckIfPosAvailable(transform.position))
        {
            transform.position = FindNewAvailablePos();
        }
    }

    public LayerMask GetMask()
    {
        return mask;
    }

    bool CheckIfPosAvailable(Vector3 _position)
    {
        RaycastHit hit;
        if(Physics.Raycast(new Ray() { direction = Vector3.up, origin = _position + Vector3.up * 0.2f }, out hit, Mathf.Infinity, mask))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    private void Update()
    {
        if(player == null) { return; }

        if (player.enablePlayerMovement == false)
        {
            return;
        }
        else if (player.GetPlayerState() == Player.PLAYER_STATE.Driving)
        {
            return;
        }

        collCheckDelta += Time.deltaTime;

        if (collCheckDelta >= 0.3f)
        {
            collCheckDelta = 0f;

            CheckIfInCollider();
        }
        
    }
}
