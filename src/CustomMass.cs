using UnityEngine;

[RequireComponent(typeof(Rigidbody))]

public class CustomMass : MonoBehaviour
{
    [SerializeField] private Vector3 centerOfMass;
    [SerializeField] private Rigidbody rb;

    // Start is called before the first frame update
    void Start()
    {
        rb.centerOfMass = centerOfMass;

        // The center of mass only needs setting once, so the component removes itself afterwards.
        Destroy(this);
    }
}
