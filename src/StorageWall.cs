/*
 * Opens and closes a storage door by setting the animator's Opened flag while scrolling a chain
 * texture over one second. Open and close calls are ignored until the scroll ends.
 * LaunchRigidbodies throws the listed bodies outward once.
 */
using UnityEngine;

public class StorageWall : MonoBehaviour
{
    private const float CHAINS_OPEN_OFFSET = 10;

    private const string DOOR_OPEN_SOUND = "garageDoorOpen";
    private const string DOOR_CLOSE_SOUND = "garageDoorClose";

    private Animator doorAnim;
    private Material chanisMaterial;
    [SerializeField] private Renderer chainsRenderer;
    [SerializeField] private Rigidbody[] rigidbodiesOnOpen;

    private bool isInTransition = false;
    private float chainsOffsetDelta01 = 0, chainsMatOffsetTarget = 0, currentOffset = 0;

    private void Start()
    {
        doorAnim = GetComponent<Animator>();
        if (chanisMaterial == null)
        {
            // Reading material makes a copy for this renderer, so scrolling doesn't touch other
            // objects that use the same material.
            chanisMaterial = chainsRenderer.material;
        }
    }

    public void OpenDoor()
    {
        if (isInTransition) return;

        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DOOR_OPEN_SOUND);

        doorAnim.SetBool("Opened", true);

        isInTransition = true;

        chainsOffsetDelta01 = 0;
        // Opening scrolls the offset from 0 to 10; closing runs it back.
        chainsMatOffsetTarget = CHAINS_OPEN_OFFSET;
        currentOffset = 0;
    }

    public void CloseDoor()
    {
        if (isInTransition) return;

        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DOOR_CLOSE_SOUND);

        doorAnim.SetBool("Opened", false);

        isInTransition = true;

        chainsOffsetDelta01 = 0;
        chainsMatOffsetTarget = 0;
        currentOffset = CHAINS_OPEN_OFFSET;
    }

    public void LaunchRigidbodies()
    {
        if(rigidbodiesOnOpen != null)
        {
            for (int i = 0; i < rigidbodiesOnOpen.Length; i++)
            {
                if (rigidbodiesOnOpen[i] == null) continue;

                // VelocityChange ignores mass: each body gets 2 to 4 units per second forward and
                // upward, plus a random spin.
                rigidbodiesOnOpen[i].AddForce((transform.forward * Random.Range(2f, 4f)) + (Vector3.up * Random.Range(2f, 4f)), ForceMode.VelocityChange);
                rigidbodiesOnOpen[i].AddRelativeTorque(new Vector3(Random.Range(-4f,4f), Random.Range(-4f,4f), Random.Range(-4f,4f)), ForceMode.VelocityChange);
            }
        }

        // Clearing the array makes later calls do nothing.
        rigidbodiesOnOpen = null;
    }

    private void Update()
    {
        if (chanisMaterial == null) return;
 
        if (isInTransition)
        {
            // Progress grows by elapsed seconds, so the scroll takes one second; at 0.5 s an
            // opening door's offset is 5.
            chainsOffsetDelta01 = Mathf.Clamp01(chainsOffsetDelta01 + Time.deltaTime);

            chanisMaterial.SetTextureOffset("_MainTex", new Vector2(0, Mathf.Lerp(currentOffset, chainsMatOffsetTarget, chainsOffsetDelta01)));
            
            if(chainsOffsetDelta01 == 1)
            {
                isInTransition = false;
            }
        }
    }
}
