using UnityEngine;

/// <summary>
/// Cargo container with a capacity and a part type to spawn; it can be bound to a ship, reset to
/// its start, and plays a heavy-hit sound on hard impacts.
/// </summary>
public class BoxCapacity : MonoBehaviour, ICapacityBox
{
    //------------------------------ CONST FIELDS ------------------------------//
    private const string BIG_HIT = "heavyItemHit";

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    private int capacity;
    [SerializeField]
    private ManufacturingPart boxToSpawn;

    [SerializeField]
    private bool canDeliverToTruck;

    [SerializeField]
    private Vector3 customCenterOfMass;

    //------------------------------ NF FIELDS ------------------------------//
    Vector3 startPos;
    Rigidbody rb;
    bool isCompleted;

    FMOD.Studio.EventInstance heavyHitInstance;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        // The reset position is raised 0.5 units so the box is placed above its start point.
        startPos = transform.position + Vector3.up * 0.5f;
        if(customCenterOfMass != Vector3.zero)
        {
            rb.centerOfMass = customCenterOfMass;
        }
        
    }

    /// <summary>
    /// Gets the BoxCapacity reference of this part container
    /// </summary>
    public BoxCapacity GetBoxCapacityRef()
    {
        return this;
    }

    // returns "isCompleted" value
    public bool IsCompleted()
    {
        return isCompleted;
    }

    // sets "isCompleted" value
    public void SetCompleted()
    {
        isCompleted = true;
    }

    // returns "canDeliverToTruck" value
    public bool CanDeliverToTruck()
    {
        return canDeliverToTruck;
    }


    // set the capacity empty
    public void SetEmpty()
    {
        capacity = 0;
    }

    // set the ship as parent and destroy the rigidbody component
    public void SetBindedToShip(Transform _ship)
    {
        transform.SetParent(_ship);
        // Once the rigidbody is removed, ResetToStart moves the transform directly and impact
        // sounds stop.
        Destroy(rb);
    }

    // reset the container to the startPos
    // if the box is completed the object removes itself
    public void ResetToStart()
    {
        // Destroy takes effect at the end of the frame, so the reset below still runs on a
        // completed box.
        if (isCompleted) Destroy(gameObject);
        if (rb == null)
        {
            transform.position = startPos;
            return;
        }
        rb.MovePosition(startPos);
        rb.velocity = Vector3.zero;
    }

    /// <summary>
    /// Returns the capacity of the container
    /// </summary>
    public int GetCapacity()
    {
        return capacity;
    }

    // returns the boxToSpawn variable
    public ManufacturingPart GetBoxToSpawn()
    {
        return boxToSpawn;
    }

    // when the object has collided check the velocity to start the spatial sound
    // and for the force to start FMOD instance
    private void OnCollisionEnter(Collision collision)
    {
        // Only boxes with a capacity of 4 or more make impact sounds.
        if (capacity < 4) return;

        if(rb != null)
        {
            // A squared relative speed above 10 means faster than about 3.16 units per second.
            if (collision.relativeVelocity.sqrMagnitude > 10f)
            {
                // One instance per box is created lazily at half volume and restarted on each hard
                // hit.
                if (!heavyHitInstance.isValid())
                {
                    heavyHitInstance = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + BIG_HIT));
                    FMODUnity.RuntimeManager.AttachInstanceToGameObject(heavyHitInstance, transform, false);
                    GameManager.soundEventInstances.Add(heavyHitInstance);
                    heavyHitInstance.setVolume(0.5f);
                }
                heavyHitInstance.start();
            }
        }
    }
}
