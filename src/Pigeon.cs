/*
 * Moves one pigeon between perches handed out by the zone manager. On Start it asks the manager
 * for a random available zone, which assigns a perch through SetTarget, and Start then snaps the
 * pigeon there, idle. When a zone later calls SetTarget again, Update climbs along a random
 * heading for two seconds, steers to the new perch, slows and lands, then keeps the body
 * container's yaw matched.
 */
using UnityEngine;

public class Pigeon : MonoBehaviour
{
    private enum PIGEON_STATE { FLYING_TO_SKY, ROTATING_TOWARDS_TARGET, IDLE }

    private const float MAX_SPEED = 10f;
    private const float BASE_MOVE_SPEED = 6f;
    private const float MAX_ACCELERATION = 5f;
    private const float ACCELERATION = 3f;
    private const float DECELERATION = 5f;
    private const float FLYING_TIME = 2f;


    [SerializeField] private PigeonZonesManager pigeonZonesManager;
    [SerializeField] private Animator animator;
    [SerializeField] private Transform cont;
    private Vector3 targetPos;
    private PIGEON_STATE state;

    /// <summary>
    /// Holds the climb heading, a rotation, which SetTarget picks.
    /// </summary>
    private Quaternion randomTargetPos;
    /// <summary>
    /// Extra speed on top of the base, kept between 0 and 5. It carries over from the climb into
    /// the landing approach.
    /// </summary>
    private float deltaSpeed = 0f;
    
    private float flyingTime;


    void Start()
    {
        pigeonZonesManager.GetPigeonZone().AddPigeon(this);
        // AddPigeon has already called SetTarget and set the flying state, so these lines override
        // it and the first perch is taken at once, without flight.
        transform.position = targetPos;
        transform.eulerAngles = new Vector3(0, Random.Range(-180,180), 0);
        state = PIGEON_STATE.IDLE;
        animator.speed = Random.Range(.9f,1.2f);
        animator.SetBool("Fly", false);
    }

    public void SetTarget(Vector3 _targetPos)
    {
        targetPos = _targetPos;
        // The y component is always positive, so the look rotation points upward.
        var thing = new Vector3(Random.Range(-1, 1), Random.Range(0.5f,1.5f), Random.Range(-1, 1));
        randomTargetPos = Quaternion.LookRotation(thing);
        animator.SetBool("Fly", true);
        state = PIGEON_STATE.FLYING_TO_SKY;
    }

    void Update()
    {
        switch (state)
        {
            case PIGEON_STATE.FLYING_TO_SKY:
                transform.rotation = Quaternion.Lerp(transform.rotation, randomTargetPos, Time.deltaTime * 4f);
                deltaSpeed = Mathf.Clamp(deltaSpeed + (Time.deltaTime * ACCELERATION), 0, MAX_ACCELERATION);
                transform.position += transform.forward * Time.deltaTime * (BASE_MOVE_SPEED + deltaSpeed);
                flyingTime += Time.deltaTime;
                // flyingTime is cleared only on landing, so a pigeon that is retargeted before it
                // lands leaves the climb after one frame.
                if (flyingTime >= FLYING_TIME) state = PIGEON_STATE.ROTATING_TOWARDS_TARGET;
                break;
            case PIGEON_STATE.ROTATING_TOWARDS_TARGET:
                var remainingDist = Vector3.SqrMagnitude(targetPos - transform.position);
                // These are squared distances: 3 is about 1.73 units and 0.1 is about 0.32 units.
                if (remainingDist > 3f)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(targetPos - transform.position), Time.deltaTime * 8f);
                    transform.position += transform.forward * Time.deltaTime * 8f;
                }
                else if (remainingDist < 3f && remainingDist > 0.1f)
                {
                    // Inside the landing radius deltaSpeed drains at 5 per second, so the speed
                    // MAX_SPEED - deltaSpeed rises. Arriving with deltaSpeed 5, the pigeon starts
                    // at 5 and reaches 10 after one second.
                    deltaSpeed = Mathf.Clamp(deltaSpeed - (Time.deltaTime * DECELERATION), 0, MAX_ACCELERATION);
                    transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * (MAX_SPEED - deltaSpeed));
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, transform.eulerAngles.y, 0), Time.deltaTime * 2f);
                }
                else
                {
                    animator.SetBool("Fly", false);
                    transform.position = targetPos;
                    deltaSpeed = 0;
                    flyingTime = 0f;
                    state = PIGEON_STATE.IDLE;
                }
                break;
        }

        // The body container keeps the pigeon's yaw, with its pitch and roll clamped to plus or
        // minus 7 degrees; eulerAngles reads 0..360, so angles past 180 are taken as negative.
        cont.eulerAngles = new Vector3(
            Mathf.Clamp(cont.eulerAngles.x > 180 ? cont.eulerAngles.x - 360 : cont.eulerAngles.x,-7,7),
            transform.eulerAngles.y,
            Mathf.Clamp(cont.eulerAngles.z > 180 ? cont.eulerAngles.z - 360 : cont.eulerAngles.z, -7, 7)
            );
    }
}
