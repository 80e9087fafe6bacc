/*
 * When its trigger touches an object tagged "Truck", the box is put back at the start point's
 * position and rotation and its velocity is zeroed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoxMenu : MonoBehaviour {
    [SerializeField]
    private Transform m_startPoint;
    [SerializeField]
    private Rigidbody m_rigidbody;

    private void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Truck") {
            transform.position = m_startPoint.position;
            transform.eulerAngles = m_startPoint.eulerAngles;
            m_rigidbody.velocity = Vector3.zero;
        }
    }
}
