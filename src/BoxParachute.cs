/*
 * Drives a crate's parachute exit: once OpenParachute succeeds, Update turns the object toward a
 * random yaw over one second, then spins and drifts it away until it destroys itself six seconds
 * after opening. SetMeshActive decides whether opening can happen at all.
 */
using UnityEngine;

public class BoxParachute : MonoBehaviour
{
    //------------------------------ CONST FIELDS ------------------------------//
    private const float TIME_TO_DESTROY = 6f;

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    Animator parachuteAnimator;

    [SerializeField]
    GameObject parachuteMesh;

    //------------------------------ NF FIELDS ------------------------------//
    float destroyTimer;
    float rotationFlyY;
    bool isOpenedParachute;
    float flyAwaySpeed;
    Vector3 forceFlyRandom;
    Quaternion startRotation;
    float rotationDelta;

    private void Start()
    {
        // Random drift per crate; because Update subtracts this vector, the crate moves toward
        // negative x and downward, with a random sideways part.
        forceFlyRandom = new Vector3(Random.Range(0.4f, 1f), Random.Range(0.1f, 0.5f), Random.Range(-0.5f, 0.5f));
        rotationFlyY = Random.Range(-90f, 90f);
        flyAwaySpeed = Random.Range(6f, 9f);
    }

    public void SetMeshActive(bool _state)
    {
        parachuteMesh.SetActive(_state);
    }

    public void OpenParachute()
    {
        // With the mesh hidden the call is ignored, so the crate never flies off.
        if (!parachuteMesh.activeInHierarchy) return;

        parachuteAnimator.SetTrigger("Open");
        startRotation = transform.rotation;
        isOpenedParachute = true;
    }

    private void Update()
    {
        if (!isOpenedParachute) return;

        // Clamp01 lands exactly on 1 after about one second of frames, so this exact comparison
        // reliably switches from the turn to the spin.
        if (rotationDelta != 1f)
        {
            rotationDelta = Mathf.Clamp01(rotationDelta + Time.deltaTime);
            transform.rotation = Quaternion.Lerp(startRotation, Quaternion.Euler(0f, rotationFlyY, 0f), rotationDelta);
        }
        else
        {
            transform.Rotate(Mathf.Sin(destroyTimer), (flyAwaySpeed * Time.deltaTime) * 5f, Mathf.Cos(destroyTimer));
        } 


        transform.position -= forceFlyRandom * (Time.deltaTime * flyAwaySpeed);

        destroyTimer += Time.deltaTime;

        if (TIME_TO_DESTROY < destroyTimer)
        {
            Destroy(this.gameObject);
        }
    }
}
