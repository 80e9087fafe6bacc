/*
 * Returns an object to the pose it had on Start. After Respawn it waits one second, snaps back
 * with zero scale and a particle effect, then grows to its original scale over a quarter second.
 */
using UnityEngine;

public class Respawnable : MonoBehaviour
{
    private const float APPEAR_TIME = 0.25f;
    private const float RESPAWN_DELAY = 1f;

    private Vector3 startPos, startEulerAngles, startLocalScale;

    private float respawnDelayTime = 0, appearDeltaTime = 0;
    private bool isAppearing = false, isRespawning = false;

    private void Start()
    {
        startPos = transform.position;
        startEulerAngles = transform.eulerAngles;
        startLocalScale = transform.localScale;
    }

    private void Update()
    {
        if (isRespawning)
        {
            respawnDelayTime += Time.deltaTime;

            if(respawnDelayTime >= RESPAWN_DELAY)
            {
                transform.position = startPos;
                transform.eulerAngles = startEulerAngles;
                transform.localScale = Vector3.zero;

                GameManager.CreateFX("DieParticle", startPos);

                isRespawning = false;
                isAppearing = true;
            }

            // Returning here keeps the growth from starting in the same frame as the snap.
            return;
        }

        if (isAppearing)
        {
            appearDeltaTime += Time.deltaTime;

            // Mathf.Lerp clamps its factor, so an overshooting last frame still lands exactly on
            // the start scale.
            transform.localScale = new Vector3(Mathf.Lerp(0, startLocalScale.x, appearDeltaTime / APPEAR_TIME), Mathf.Lerp(0, startLocalScale.y, appearDeltaTime / APPEAR_TIME), Mathf.Lerp(0, startLocalScale.z, appearDeltaTime / APPEAR_TIME));

            if(APPEAR_TIME <= appearDeltaTime)
            {
                isAppearing = false;

                appearDeltaTime = 0;
            }
        }
    }

    public void Respawn()
    {
        // Repeated calls during the wait don't restart the delay.
        if (isRespawning) return;

        isRespawning = true;
        respawnDelayTime = 0;
    }
}
