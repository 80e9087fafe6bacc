/*
 * Gives callers one inspector-assigned collider.
 */
using UnityEngine;

public class CraneRaillingBounds : MonoBehaviour
{
    [SerializeField] private Collider m_boundsCollider;

    public Collider ReturnBoundsCollider()
    {
        return m_boundsCollider;
    }
}
