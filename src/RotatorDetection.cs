/*
 * Adds this object to a Rotator's m_rotatingInteractables list when it enters a trigger tagged
 * "Rotator", and removes it on exit. GetInteractable exposes the linked pushable's
 * InteractableObject.
 */
using UnityEngine;

public class RotatorDetection : MonoBehaviour
{
    [SerializeField]
    private PushableObject pushableObject;

    private Rotator currentRotator;

    public InteractableObject GetInteractable()
    {
        return pushableObject.ReturnInteractable();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Rotator")
        {
            currentRotator = other.gameObject.GetComponent<Rotator>();
            if (currentRotator == null)
            {
                return;
            }
            // The Contains check keeps the object in the list only once if the trigger is entered
            // again.
            if (!currentRotator.m_rotatingInteractables.Contains(this))
            {
                currentRotator.m_rotatingInteractables.Add(this);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Rotator")
        {
            // Leaves the rotator whose trigger is left, which may not be the one entered last.
            currentRotator = other.gameObject.GetComponent<Rotator>();
            if (currentRotator != null)
            {
                currentRotator.m_rotatingInteractables.Remove(this);
            }
            // currentRotator is cleared after each exit.
            currentRotator = null;
        }
    }
}
