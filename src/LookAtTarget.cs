/*
 * Turns this object toward a target once at Start when lookOnStart is set, and then every
 * LateUpdate while SetLookingAt(true) is in effect, using world up as the up vector.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
    public enum AXIS { X =0, Y=1, Z=2}
    [SerializeField] private Transform targetToLookAt;
    [SerializeField] private bool lookOnStart;
    private bool isLookingAt;

    private void Start()
    {
        if (lookOnStart)
        {
            transform.LookAt(targetToLookAt.position, Vector3.up);
        }
    }


    public void SetLookingAt(bool _state)
    {
        isLookingAt = _state;
    }

    void LateUpdate()
    {
        if (!isLookingAt)
        {
            return;
        }
        transform.LookAt(targetToLookAt.position, Vector3.up);
    }
}
