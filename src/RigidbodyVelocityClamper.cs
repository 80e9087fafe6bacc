/*
 * Each physics step compares the rigidbody's velocity with the previous step's. On any axis that
 * rose too sharply, it replaces that component with a small fixed value.
 */
using UnityEngine;

public class RigidbodyVelocityClamper : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;
    private Vector3 rbVelocityLastFrame;
    private Vector3 rbVelocityDelta;

    public bool ignore = false;

    public void SetRb(Rigidbody _rb)
    {
        rb = _rb;
    }

    void FixedUpdate()
    {
        if(ignore) return;

        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
            // The step that finds the body skips checking, so measuring starts on the next step.
            return;
        }

        // The delta is measured before any clamping, and the velocity after clamping becomes next
        // step's baseline.
        rbVelocityDelta = rb.velocity - rbVelocityLastFrame;

        // Only increases count: a y jump from 0 to 3 becomes 0.5, while a drop of any size passes.
        if (rbVelocityDelta.y > 2)
        {
            rb.velocity = new Vector3(rb.velocity.x, 0.5f, rb.velocity.z);
        }
        if (rbVelocityDelta.x > 1f)
        {
            rb.velocity = new Vector3(0.25f, rb.velocity.y, rb.velocity.z);
        }
        if(rbVelocityDelta.z > 1)
        {
            rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, 0.25f);
        }

        rbVelocityLastFrame = rb.velocity;
    }
}
