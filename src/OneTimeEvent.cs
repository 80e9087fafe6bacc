/*
 * Fires its UnityEvent and its non-null one-shot sounds on the first CallEvent only; later calls
 * return immediately.
 */
using UnityEngine;
using FMODUnity;

public class OneTimeEvent : MonoBehaviour
{
    private bool isHappened;

    [SerializeField] UnityEngine.Events.UnityEvent eventsToCall;


    [SerializeField] private EventReference[] soundsToCall;

    public void AddForceForRb(Rigidbody _rb)
    {
        // The explosion is centred on the body's own position with force 1800 and radius 2. It is
        // followed by a random spin of -10 to 9 on each axis, since the int overload excludes its
        // maximum.
        _rb.AddExplosionForce(1800f, _rb.position, 2f);
        _rb.angularVelocity = new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), Random.Range(-10, 10));
    }
    public void CallEvent()
    {
        if (isHappened)
        {
            return;
        }

        eventsToCall.Invoke();
        isHappened = true;


        for (int i = 0; i < soundsToCall.Length; i++)
        {
            if(!soundsToCall[i].IsNull)
            {
                RuntimeManager.PlayOneShot(soundsToCall[i]);
            }
        }

    }
}
