/*
 * Picks up a part, carries it above the player and throws it with a power that is charged while
 * the cancel action is held. GrabBox strips the part's collider and rigidbody and starts a short
 * settle in which Update eases it toward boxPlaceholder; SetBoxTargetParent then snaps and parents
 * it. Releasing the cancel action calls Throw, which restores the collider and starts the throw
 * delay; when that ends, ClearBoxParent unparents the part, applies an impulse scaled by
 * currentForce and starts the grab cooldown. currentBox, currentForce and the phase flags are
 * shared by all of these steps.
 */
using System.Collections;

using UnityEngine;

using FMODUnity;
using DualSenseSample.Inputs;



/// <summary>
/// Holds a part above the player's hands and drives the throw power meter; Update runs at most one
/// phase per frame, in order: grab settle (easing the part into the hands), throw delay, grab
/// cooldown, then holding.
/// </summary>
public class GrabBoxesBehaviour : MonoBehaviour
{
    [SerializeField] private Transform boxPlaceholder;
    [SerializeField] private CapsuleCollider grabColl;
    [SerializeField] private GameObject throwParticle;

    private const string BOX_GRAB_SOUND = "boxGrab";
    private const string THROW_SOUND = "playerThrow";
    private const string GRAB_ANIMATOR_LAYER_NAME = "BoxHolding";
    private const float THROW_DELAY = 0.15f;
    private const float GRAB_DELAY = 0.8f;
    private const float THROW_VELOCITY = 25.0f;
    private const float THROW_FORCE_THRESHOLD_FOR_ACHV = 0.25f;
    private const float DEFAULT_COLLIDER_RADIUS = 0.3f;
    private const float GRAB_COLLIDER_RADIUS = 0.42f;
    private const float GRAB_BOX_DELAY = 0.1f;
    private bool isOnGrab = false;
    private float grabbingBoxDelta = 0;
    private Player player;
    private ManufacturingPart currentBox;
    public ManufacturingPart currentBoxInRange {get; set;}
    private bool isBoxMovingToHands = false;
    private bool isOnThrowDelay;
    public bool isOnGrabDelay { get; protected set; }
    public bool isHolding { get; protected set; }
    private float currentForce = 0; // 0 to 1
    private float throwDelay;
    private float grabDelay;
    private int powerIncreaseDirection; // 1 or -1
    private bool isPowerIncreasing;

    private void Start()
    {
        player = GetComponent<Player>();
        // Replaces the prefab reference with a scene instance, kept hidden until a charge starts.
        throwParticle = Instantiate(throwParticle);
        throwParticle.SetActive(false);
    }

    public void Throw()
    {
        if (currentBox == null)
            return;

        grabColl.radius = DEFAULT_COLLIDER_RADIUS;
        isHolding = false;
        currentBox.GetCollider().enabled = true;
        player.GetAnimator().SetTrigger("ThrowBox");
        player.GetAnimator().SetFloat("ThrowPower", currentForce);
        currentBox.SetRigidbody();
        player.m_keybindPopUp.SetActiveAndUpdate(false, transform);
        throwDelay = 0;
        isOnThrowDelay = true;
        // Above 0.25 the throw plays its sound and counts toward the achievement; a weaker throw
        // only lifts the part 0.3 units so it clears the hands.
        if (currentForce > THROW_FORCE_THRESHOLD_FOR_ACHV)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + THROW_SOUND, Vector3.zero);
            AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.ITS_OUR_PROTOCOL)?.HandleStats(1);
        }
        else
        {
            currentBox.m_rigidbody.MovePosition(currentBox.m_rigidbody.position + Vector3.up * 0.3f);
        }
    }

    public void ReleaseBox()
    {
        // With no part held, nothing is thrown and the animator layer is left as it is.
        if (currentBox == null)
            return;

        if (isHolding || currentBox != null)
        {
            // Throw and ClearBoxParent run back to back, so the part leaves at once instead of
            // waiting out the throw delay.
            Throw();
            ClearBoxParent();
        }
        ClearGrabState();
    }

    public void ClearGrabState()
    {
        // Turning the layer weight to 0 undoes the weight of 1 that GrabBox sets.
        Animator a = player.GetAnimator();
        a.SetLayerWeight(a.GetLayerIndex(GRAB_ANIMATOR_LAYER_NAME), 0);
    }

    public void SetBoxTargetParent()
    {
        isBoxMovingToHands = false;
        currentBox.transform.SetParent(boxPlaceholder);
        // The chained assignment zeroes both the local position and the local rotation, snapping
        // the part onto the placeholder.
        currentBox.transform.localEulerAngles = currentBox.transform.localPosition = Vector3.zero;
        isHolding = true;
    }

    public void GrabBox(ManufacturingPart _boxToGrab)
    {
        // Each grab starts the meter at 0 and rising (see the direction reset at the end).
        currentForce = 0;
        _boxToGrab.GetLiftable().ReleaseFromPliers();
        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BOX_GRAB_SOUND, Vector3.zero);
        isPowerIncreasing = false;
        // The grab collider is widened from 0.3 to 0.42 while holding; Throw and ClearBoxParent
        // shrink it back.
        grabColl.radius = GRAB_COLLIDER_RADIUS;
        player.m_keybindPopUpExtra.SetActiveAndUpdate(false);
        player.m_keybindPopUp.ChangeTargetAndIcon(transform, KeyBindPopup.ACTION.CANCEL);
        player.m_keybindPopUp.ChangeButton(player.inputManager.GetAction(InputManager.PLAYER_ACTION.CANCEL), player.inputManager.controllerType);
        Animator a = player.GetAnimator();
        a.SetLayerWeight(a.GetLayerIndex(GRAB_ANIMATOR_LAYER_NAME), 1);
        a.SetTrigger("GrabBox");
        isOnGrab = true;
        player.canPlayerInteract = false;
        currentBox = _boxToGrab;
        currentBox.GetCollider().enabled = false;
        // The rigidbody is destroyed while carried; ClearBoxParent returns early when the part has
        // none.
        Destroy(currentBox.m_rigidbody);
        isBoxMovingToHands = true;

        // Catching a part that is still in the air counts toward an achievement.
        if (currentBox.isInAir)
            AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.BUTTERFINGERS)?.HandleStats();

        powerIncreaseDirection = 1;
    }
    
    public void ClearBoxParent()
    {
        isBoxMovingToHands = false;
        isOnGrab = false;
        currentBoxInRange = null;
        // Starts the 0.8 second cooldown that Update counts down before the holding logic runs
        // again.
        isOnGrabDelay = true;
        grabDelay = 0;
        player.canPlayerInteract = true;
        player.enablePlayerMovement = true;
        grabColl.radius = DEFAULT_COLLIDER_RADIUS;

        if (currentBox != null)
            player.m_keybindPopUp.SetActiveAndUpdate(false, currentBox.transform);

        if (currentBox == null || currentBox.transform == null)
            return;

        currentBox.transform.SetParent(null);

        // Without a rigidbody the part is only unparented and stays in currentBox.
        if (currentBox.m_rigidbody == null)
            return;

        currentBox.SetInAir();
        currentBox.m_rigidbody.velocity = Vector3.zero;
        // The impulse is (forward*0.5 + up*0.7) * 25 * currentForce; at a force of 0.5 that is
        // 6.25 forward and 8.75 up, and at 0 the part just drops.
        currentBox.m_rigidbody.AddForce((transform.forward * 0.5f + transform.up * 0.7f) * THROW_VELOCITY * currentForce, ForceMode.Impulse);
        currentBox = null;
    }

    /// <summary>
    /// The throw delay, the cooldown and the frame that ends a settle return early, so the holding
    /// logic below never runs on the same frame as a settle, throw delay or cooldown.
    /// </summary>
    void Update()
    {
        // Pause actions
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
            return;

        if (isOnGrab)
        {
            grabbingBoxDelta += Time.deltaTime;

            // GRAB_BOX_DELAY is 0.1 s; until it passes, the easing further down moves the part
            // about a sixth of the remaining distance per frame at 60 fps.
            if (grabbingBoxDelta >= GRAB_BOX_DELAY)
            {
                SetBoxTargetParent();
                isOnGrab = false;
                grabbingBoxDelta = 0;
                return;
            }
        }

        if (isOnThrowDelay)
        {
            throwDelay += Time.deltaTime;

            if (throwDelay >= THROW_DELAY)
            {
                isOnThrowDelay = false;
                ClearBoxParent();
            }
            return;
        }
        
        if (isOnGrabDelay)
        {
            grabDelay += Time.deltaTime;
            if (grabDelay >= GRAB_DELAY)
            {
                isOnGrabDelay = false;
            }
            return;
        }

        if (currentBox == null)
            return;
        
        if (isBoxMovingToHands)
        {
            currentBox.transform.position = Vector3.Lerp(currentBox.transform.position, boxPlaceholder.position, Time.deltaTime * 10);
            currentBox.transform.rotation = Quaternion.Lerp(currentBox.transform.rotation, boxPlaceholder.rotation, Time.deltaTime * 10);

            // A player who dies mid-settle drops the part instead of finishing the grab.
            if (player.GetPlayerState() == Player.PLAYER_STATE.Dead)
            {
                ReleaseBox();
                return;
            }
        }

        if (isHolding)
        {
            if (player.GetPlayerState() == Player.PLAYER_STATE.Dead)
            {
                ReleaseBox();
                return;
            }

            // The prompt is re-pointed at the part every frame it is held, so it follows the part.
            player.m_keybindPopUp.ChangeTargetAndIcon(currentBox.transform, KeyBindPopup.ACTION.CANCEL);
            player.m_keybindPopUp.ChangeButton(player.inputManager.GetAction(InputManager.PLAYER_ACTION.CANCEL), player.inputManager.controllerType);
            player.m_keybindPopUp.SetActiveAndUpdate(true, currentBox.transform);
            player.m_keybindPopUp.SetPopUpFlipped(false);

            if (isPowerIncreasing)
            {
                // The force changes by 0.5 per second, so a full sweep from 0 to 1 takes two
                // seconds; Clamp01 lands exactly on 0 or 1, which is what lets the equality test
                // below reverse the direction.
                currentForce = Mathf.Clamp01(currentForce + Time.deltaTime * powerIncreaseDirection * 0.5f);
                // The particle marks the throw reach, up to 6 units ahead of the player at full
                // power.
                throwParticle.transform.position = player.ReturnPosition() + player.m_playerTransform.forward * currentForce * 6;

                // Power loop logic
                if (currentForce == 1 || currentForce == 0)
                    powerIncreaseDirection *= -1;
            }

            // Power up logic
            if (!isPowerIncreasing)
            {
                // A press starts charging; the throw itself happens on release, in the branch
                // below.
                if (player.inputManager.ListenForClick(InputManager.PLAYER_ACTION.CANCEL))
                {
                    isPowerIncreasing = true;
                    throwParticle.SetActive(true);
                    throwParticle.transform.position = player.ReturnPosition() + player.m_playerTransform.forward * currentForce * 6;
                }
            }
            else if (isPowerIncreasing && !player.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.CANCEL))
            {
                // Movement stays off until ClearBoxParent turns it back on after the throw delay.
                player.enablePlayerMovement = false;
                throwParticle.SetActive(false);
                isPowerIncreasing = false;
                Throw();
                // The holding layer is cleared 0.6 s later so the throw animation can play first.
                StartCoroutine(ClearGrabAnimator());
                throwDelay = 0;
            }
        }
    }

    IEnumerator ClearGrabAnimator()
    {
        yield return new WaitForSeconds(0.6f);
        ClearGrabState();
    }
}
