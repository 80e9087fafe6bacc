/*
 * Moves and animates the boss body each unpaused frame. It either patrols a loop of transforms or,
 * after a short pause, slides along x to a requested position and then fires a one-shot callback.
 * It also feeds animator parameters for sideways motion and damage, staggers the three monitor
 * animators for two seconds before syncing them, triggers a periodic look-around, and turns the
 * round part toward the first player. Boss and BossMissZone drive it through MoveToPosition,
 * SetOnPatrool and the damage and laugh triggers.
 */
using UnityEngine;

public class BossPhysics : MonoBehaviour
{
    public delegate void OnActionComplete();
    [SerializeField] Boss boss;
    [SerializeField] Transform round;
    [SerializeField] Transform target;

    [SerializeField] Animator mainAnim;
    [SerializeField] Animator monitorLeft;
    [SerializeField] Animator monitorCenter;
    [SerializeField] Animator monitorRight;

    const float LOOK_AROUND_ANIMATION_FREQUENCY = 6f;
    /// <summary>
    /// Used as a duration: every slide takes 0.5 seconds whatever its distance.
    /// </summary>
    const float MOVEMENT_SPEED = 0.5f;
    const float MOVEMENT_DELAY_DURATION = 0.75f;

    [SerializeField] Transform[] patroolPositions;

    int patroolIndex = 0;
    float deltaMovementX = 0f;
    float lookAroundAnimationTarget = 0f;
    bool isSpeedRandomized;

    bool isOnPatrool = false;

    /// <summary>
    /// Shared timer: it first counts the 2-second desync period, then times look-around intervals.
    /// </summary>
    float animatorSpeedsRandomizerDelta = 0f;

    //Position change animation vars
    bool isChanginPos =false;
    float positionDeltaTime;
    float positionStartX;
    float positionTargetX;
    float delayDelta;
    bool isOnDelay;
    /// <summary>
    /// Each MoveToPosition call replaces this, so a newer move drops the older callback without
    /// firing it.
    /// </summary>
    OnActionComplete OnPositionChangeFinished;

    private void Start()
    {
        target = PlayerManager.ReturnPlayers()[0].transform;
        monitorCenter.speed = 1f;
        monitorRight.speed = .8f;
        monitorLeft.speed = 1.2f;
        // The look-around interval falls between 6 and 10.5 seconds.
        lookAroundAnimationTarget = LOOK_AROUND_ANIMATION_FREQUENCY + Random.Range(0f, LOOK_AROUND_ANIMATION_FREQUENCY - 1.5f);
    }


    public void MoveToPosition(float _posX, OnActionComplete _onComplete)
    {
        OnPositionChangeFinished = _onComplete;

        isChanginPos = true;
        // Every move begins with a 0.75-second pause before sliding.
        isOnDelay = true;
        delayDelta = 0f;
        positionStartX = transform.position.x;
        positionTargetX = _posX;
        positionDeltaTime = 0f;
    }

    public void SetHappy()
    {
        monitorCenter.SetTrigger("Laugh");
        monitorRight.SetTrigger("Laugh");
        monitorLeft.SetTrigger("Laugh");
        mainAnim.SetTrigger("Laugh");
    }

    public void SetDmgAnimation()
    {
        isOnPatrool = false;
        monitorCenter.SetTrigger("GetDmg");
        monitorRight.SetTrigger("GetDmg");
        monitorLeft.SetTrigger("GetDmg");
        mainAnim.SetTrigger("GetDmg");
        // Passing null here also discards any callback pending from an earlier move.
        MoveToPosition(0f, null);
    }

    public void SetOnPatrool(bool _state = true)
    {
        isOnPatrool = _state;
    }

    public void ApplyDamage(float _damage01)
    {
        mainAnim.SetFloat("Damage", _damage01);   
    }

    public void SetLeaveStageAnim()
    {
        mainAnim.SetTrigger("Leave");
        // With no target LookAt eases the yaw to 90 degrees.
        target = null;
    }
    void PatroolUpdate()
    {
        // Patrol moves at 3 units per second and heads for the next point once within 0.5 units,
        // wrapping back to the first.
        transform.position = Vector3.MoveTowards(transform.position, patroolPositions[patroolIndex].position, Time.deltaTime * 3f);

        if(Vector3.Distance(transform.position, patroolPositions[patroolIndex].position) < 0.5f)
        {
            if(patroolIndex + 1 == patroolPositions.Length)
            {
                patroolIndex = 0;
            }
            else
            {
                patroolIndex++;
            }
        }
    }

    void UpdateMovement()
    {
        // Patrol takes priority; a pending position change stays frozen until patrol is turned
        // off.
        if(isOnPatrool)
        {
            PatroolUpdate();
            return;
        }   

        if(!isChanginPos)
        {
            return;
        }

        if(isOnDelay)
        {
            delayDelta += Time.deltaTime;
            if(delayDelta > MOVEMENT_DELAY_DURATION)
            {
                isOnDelay = false;
            }
            return;
        }

        // Clamp01 lets the value land exactly on 1, so the equality check below does end the move;
        // at 60 fps each frame adds about 0.033.
        positionDeltaTime = Mathf.Clamp01(positionDeltaTime + Time.deltaTime / MOVEMENT_SPEED);
        transform.position = new Vector3(Mathf.Lerp(positionStartX, positionTargetX, positionDeltaTime), transform.position.y, transform.position.z);
        if(positionDeltaTime == 1f)
        {
            isChanginPos = false;
            delayDelta = 0f;
            if (OnPositionChangeFinished != null)
            {
                OnPositionChangeFinished();
                OnPositionChangeFinished = null;
            }
        }
    }

    void AnimatorSpeedOffset()
    {
        if(isSpeedRandomized)
        {
            return;
        }

        animatorSpeedsRandomizerDelta += Time.deltaTime;
        if(animatorSpeedsRandomizerDelta >= 2f)
        {
            isSpeedRandomized = true;
            // After 2 seconds the staggered speeds from Start are evened out to 1.
            monitorCenter.speed = monitorRight.speed = monitorLeft.speed = 1f;
        }


    }

    void SuspiciousAnimation()
    {

        // Runs only after speeds are synced and while the boss is not offensive. The timer is not
        // reset after the desync, so the first look-around comes about 2 seconds early.
        if (!isSpeedRandomized || boss.state == Boss.BOSS_STATE.OFFENSIVE)
        {
            return;
        }

        animatorSpeedsRandomizerDelta += Time.deltaTime;
        if (animatorSpeedsRandomizerDelta >= lookAroundAnimationTarget)
        {
            monitorCenter.SetTrigger("Sus");
            animatorSpeedsRandomizerDelta = 0f;
        }
    }

    void UpdateDeltaMovementAnimator()
    {
        // deltaMovementX holds last frame's x, so this yields last minus current; negated and
        // scaled by 7 it is eased into XDelta.
        deltaMovementX -= transform.position.x;
        mainAnim.SetFloat("XDelta", Mathf.Lerp(mainAnim.GetFloat("XDelta"), -deltaMovementX * 7f,Time.deltaTime * 2f));
        deltaMovementX = transform.position.x;
    }

    void LookAt()
    {
        float _currentAngle = 90;
        if(target != null)
        {
            // The angle from the x and z offsets to the target, in degrees and shifted by 90, is
            // clamped to 45–125 so the part stays within that arc.
            _currentAngle = Mathf.Atan2(round.position.x - target.position.x, round.position.z - target.position.z) * 180 / Mathf.PI + 90;
            _currentAngle = Mathf.Clamp(_currentAngle, 45, 125);
        }
        round.eulerAngles = new Vector3(round.eulerAngles.x, Mathf.Lerp(round.eulerAngles.y, _currentAngle, Time.deltaTime * 7), round.eulerAngles.z);
    }

    private void Update()
    {
        if (Dialog.isDialogEnabled || GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED)
        {
            return;
        }


        AnimatorSpeedOffset();
        SuspiciousAnimation();
        UpdateMovement();
        UpdateDeltaMovementAnimator();
        LookAt();
    }
}
