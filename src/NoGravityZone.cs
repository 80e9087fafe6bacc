/*
 * Keeps a list of the rigidbodies inside its trigger and sets their useGravity flag. SetZoneActive
 * applies the zone state to every listed body, while the trigger callbacks add or remove single
 * bodies and set each one's flag as it enters or leaves.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Volume that disables gravity for rigidbodies inside while active and restores it on exit or
/// when switched off.
/// </summary>
public class NoGravityZone : MonoBehaviour
{
    [SerializeField] private bool isActive;

    /// <summary>
    /// Initialized inline because Awake calls SetZoneActive, which loops over this list while it is
    /// still empty.
    /// </summary>
    List<Rigidbody> rigidbodies = new List<Rigidbody>();
    private void Awake()
    {
        SetZoneActive(isActive);
    }
    public void SetZoneActive(bool active)
    {
        isActive = active;
        if (isActive)
        {
            for (int i = 0; i < rigidbodies.Count; i++)
            {
                if(rigidbodies[i] == null)
                {
                    continue;
                }
                rigidbodies[i].useGravity = false;
                // Random.Range with int arguments excludes the maximum, so each axis gets -1 or 0,
                // a small nudge when gravity turns off.
                rigidbodies[i].AddForce(new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1)), ForceMode.Impulse);
            }
        }
        else
        {
            for (int i = 0; i < rigidbodies.Count; i++)
            {
                if(rigidbodies[i] == null)
                {
                    continue;
                }
                rigidbodies[i].useGravity = true;
            }
        }
    }


    private void OnTriggerEnter(Collider other)
    {
        Rigidbody rb = null;
        // A parent's rigidbody takes precedence over one on the collider itself, so an object
        // whose Rigidbody sits on the collider's parent is tracked as that one body.
        if (other.transform.parent != null)
        {
            rb = other.transform.parent.GetComponent<Rigidbody>();
        }
        if (rb == null)
        {
            rb = other.transform.GetComponent<Rigidbody>();
        }
        if (rb != null)
        {
            if (!rigidbodies.Contains(rb))
            {
                rigidbodies.Add(rb);
                // Bodies entering while inactive are tracked and keep gravity until the zone turns on.
                if (isActive)
                {
                    rb.useGravity = false;
                }
            }
        }
    }


    private void OnTriggerExit(Collider other)
    {
        Rigidbody rb = null;
        if (other.transform.parent != null)
        {
            rb = other.transform.parent.GetComponent<Rigidbody>();
        }
        if (rb == null)
        {
            rb = other.transform.GetComponent<Rigidbody>();
        }

        if (rb != null)
        {
            if (rigidbodies.Contains(rb))
            {
                rigidbodies.Remove(rb);
                // Gravity is restored on exit even when the zone is off.
                rb.useGravity = true;
            }
        }
    }
}
