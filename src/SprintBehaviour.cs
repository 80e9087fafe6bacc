/*
 * Drives a player's sprint stamina every frame. While sprint is held or a coffee boost is active,
 * and the player moves in a valid state, stamina is consumed and sprintSpeed eases toward the
 * current speed. Otherwise stamina refills and sprintSpeed eases toward zero. Running out starts a
 * fixed cooldown, marks the player tired and sets indicator animator flags. Init must run first:
 * UpdateBehaviour returns early until a player is assigned, and Init caches the emission modules
 * the sweat and run effects use. A coffee boost swaps the stamina drain for a timed countdown, and
 * a fifth cup kills the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class SprintBehaviour : MonoBehaviour
{
    [SerializeField] private Animator sprintIndicator; 
    [SerializeField] private Image sprintBubbleFill;
    [SerializeField] private ParticleSystem runParticle;
    [SerializeField] private Gradient colorGradient;
    [SerializeField] private ParticleSystem[] sweatParticles;
    [SerializeField] private AnimationCurve sweatEmissionCurve;
    [SerializeField] private Image boostCDFill;

    /// <summary>
    /// Smoothed sprint speed that other code reads. Inside this class it is written only through
    /// LerpSprintValue.
    /// </summary>
    public float sprintSpeed { get; set; }
    public const float SPRINT_SPEED_MULTIPLIER = 0.3f;

    // Duration
    [SerializeField] private float sprintCurrentDuration;

    // Cooldown
    private float cooldownCurrentTime;
    private bool isOnCooldown;

    private const float SPRINT_DURATION = 4f;
    /// <summary>
    /// Stamina capacity in seconds: 4, or infinity under unlimited sprint. With infinity the clamp
    /// never reaches the cap, so the cooldown never starts.
    /// </summary>
    private float currentSprintDuration;
        
    /// <summary>
    /// Emission modules are structs that forward to their particle system, so setting rates on
    /// these cached copies still changes the live effect.
    /// </summary>
    private ParticleSystem.EmissionModule[] sweatEmissionModule;
    private const float MAX_SWEAT_EMISSION = 1.5f;
    
    private ParticleSystem.EmissionModule runParticleEmission;

    // Refs
    private Player player;

    private bool isPushingOrPulling;
    private bool isPlayerHoldingBox;

    private const float SPRINT_COOLDOWN_ALL = 2f;
    private const float SPRINT_ANIMATION_SPEED_INCREASE = 1.4f;
    /// <summary>
    /// Used both as the drain rate and as the target-speed factor while pushing, pulling or holding
    /// a box. Stamina drains 1.5 seconds per second there, so a full 4-second bar lasts about 2.7
    /// seconds.
    /// </summary>
    private const float SPRINT_DRAGGING_DEPLETION_RATE = 1.5f;

    private bool isOnCoffeeBoost;
    /// <summary>
    /// The countdown advances only in frames where UpdateBehaviour reaches DurationUpdate, so
    /// cooldown time does not count toward the 45 seconds.
    /// </summary>
    private const float COFFEE_BOOST_DURATION = 45f;
    private float coffeeBoostDelta = 0f;
    private int coffeeCupsDrank = 0;

    private Coroutine currentSprintRumble = null;

    /// <summary>
    /// Sets the capacity, caches the emission modules, hides the boost fill and stores the player.
    /// The player is stored last, and that assignment is what lets UpdateBehaviour start running.
    /// </summary>
    public void Init( Player _player )
    {
        if ( GameManager.m_instance.UnlimitedSprint )
            currentSprintDuration = float.PositiveInfinity;
        else
            currentSprintDuration = SPRINT_DURATION;

        sweatEmissionModule = new ParticleSystem.EmissionModule[sweatParticles.Length];
        
        for (int i = 0; i < sweatParticles.Length; i++)
            sweatEmissionModule[i] = sweatParticles[i].emission;

        runParticleEmission = runParticle.emission;

        boostCDFill.fillAmount = 0f; 
        player = _player;
    }

    public ParticleSystem GetRunParticle()
    {
        return this.runParticle;
    }

    public void UpdateBehaviour( float _currentSpeed ) // always running
    {
        if ( player == null )
        {
            return;
        }

        // Stamina, speed and effects update only while the level is in its IDLE state.
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
            return;

        // Tilts the indicator about X to face the camera, using atan2 of the z and y offsets
        // between player and camera, minus 90 degrees.
        if (player.currentCamera != null)
            transform.eulerAngles = new Vector3( Mathf.Atan2(player.transform.position.z - player.currentCamera.transform.position.z, player.transform.position.y - player.currentCamera.transform.position.y) * Mathf.Rad2Deg - 90, 0f, 0f);

        // During cooldown the sprint input is ignored, the speed decays and run particles stop.
        // After 2 seconds the tired and RanOut flags are cleared.
        if ( isOnCooldown )
        {
            cooldownCurrentTime = Mathf.Clamp(cooldownCurrentTime + Time.deltaTime, 0f, SPRINT_COOLDOWN_ALL);
            sprintSpeed = LerpSprintValue(0f);
            runParticleEmission.rateOverDistance = 0f;

            if ( cooldownCurrentTime < SPRINT_COOLDOWN_ALL )
            {
                return;
            }

            cooldownCurrentTime = 0f;
            isOnCooldown = false;

            player.SetTired( false );
            sprintIndicator.SetBool("RanOut", false);
            return;
        }

        // Because && short-circuits, IsStateValid runs only when sprint is held or a boost is
        // active. That means the push, pull and holding flags checked below are refreshed only in
        // those frames.
        if ( (player.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT) || isOnCoffeeBoost)
            && IsStateValid() && _currentSpeed != 0f )
        {
            sprintIndicator.SetBool("SprintActive", true);

            if ( isPushingOrPulling )
            {
                DurationUpdate(Time.deltaTime * SPRINT_DRAGGING_DEPLETION_RATE);
                player.GetAnimator().speed = SPRINT_ANIMATION_SPEED_INCREASE;
                SetSweatEmission(1f);

                sprintSpeed = LerpSprintValue(_currentSpeed * SPRINT_DRAGGING_DEPLETION_RATE);
            }
            else if ( isPlayerHoldingBox )
            {
                DurationUpdate(Time.deltaTime * SPRINT_DRAGGING_DEPLETION_RATE);
                SetSweatEmission(1f);

                player.GetAnimator().speed = SPRINT_ANIMATION_SPEED_INCREASE; 

                sprintSpeed = LerpSprintValue(_currentSpeed * SPRINT_DRAGGING_DEPLETION_RATE);
            }
            else
            {
                DurationUpdate(Time.deltaTime);
                player.GetAnimator().speed = 1f;
                SetSweatEmission(0.75f);

                sprintSpeed = LerpSprintValue(_currentSpeed);
            }

            runParticleEmission.rateOverDistance = 2f;
        }
        else
        {
            // When not sprinting, DurationUpdate gets a negative delta, so stamina refills at one
            // second per second. A fully drained 4-second bar therefore refills in 4 seconds.
            player.inputManager.SetSprinting( 0f, false );

            SetSweatEmission(0f);
            DurationUpdate(-Time.deltaTime);
            sprintSpeed = LerpSprintValue(0f);

            runParticleEmission.rateOverDistance = 1f;
        }
    }

    /// <summary>
    /// Each cup refills stamina and restarts the 45-second countdown. The cup count resets only
    /// when a boost expires or at the fifth cup, which kills the player and clears every boost
    /// field.
    /// </summary>
    public void SetOnCoffeeBoost()
    {
        isOnCoffeeBoost = true;
        coffeeCupsDrank++;
        if ( coffeeCupsDrank == 5 )
        {
            player.Die();
            boostCDFill.fillAmount = 0f;
            isOnCoffeeBoost = false;
            sprintCurrentDuration = 0f;
            coffeeBoostDelta = 0f;
            coffeeCupsDrank = 0;
            return;
        }
        sprintCurrentDuration = 0f;
        coffeeBoostDelta = 0f;
        sprintIndicator.SetBool("SprintActive", true);
        sprintIndicator.SetBool("RanOut", false);

    }

    /// <summary>
    /// Maps a 0 to 1 sweat level through the curve and scales it by 1.5 into each sweat system's
    /// rate over time. The callers pass 0, 0.75 or 1.
    /// </summary>
    private void SetSweatEmission( float _01Val )
    {
        for (int i = 0; i < sweatEmissionModule.Length; i++)
            sweatEmissionModule[i].rateOverTime = sweatEmissionCurve.Evaluate(_01Val) * 1.5f;
    }

    /// <summary>
    /// Pulling and pushing always allow sprint. Running allows it only while holding something or
    /// able to interact, and every other state disallows it. isPlayerHoldingBox is refreshed only
    /// in the Running case.
    /// </summary>
    private bool IsStateValid()
    {
        switch ( player.GetPlayerState() )
        {
            case Player.PLAYER_STATE.Pulling:
                isPushingOrPulling = true;
                return true;

            case Player.PLAYER_STATE.Pushing:
                isPushingOrPulling = true;
                return true;

            case Player.PLAYER_STATE.Running:
                isPushingOrPulling = false;
                isPlayerHoldingBox = player.GetGrabBehaviour().isHolding;
                return isPlayerHoldingBox || player.canPlayerInteract;

            default:
                return false;
        }
    }

    /// <summary>
    /// A positive _delta consumes stamina and a negative one refills it. Internally,
    /// sprintCurrentDuration stores stamina used, not stamina left.
    /// </summary>
    private void DurationUpdate( float _delta )
    {
        // For small per-frame deltas the sine has the same sign as _delta. For example, 0.0167
        // gives sin(0.167) > 0, so consuming reports sprinting and refilling does not.
        if (Mathf.Sin(_delta * 10) > 0)
        {
            player.inputManager.SetSprinting(_delta, true);
        }
        else
        {
            player.inputManager.SetSprinting(_delta, false);
        }

        

        // While boosted, the normal bar is frozen and the boost fill shows the remaining time. For
        // example, 9 seconds in gives 1 - 9/45 = 0.8. On expiry, used stamina resets to 0, which
        // means a full bar.
        if (isOnCoffeeBoost )
        {
            coffeeBoostDelta += Time.deltaTime;
            boostCDFill.fillAmount = 1 - coffeeBoostDelta / COFFEE_BOOST_DURATION;
            if (coffeeBoostDelta >= COFFEE_BOOST_DURATION)
            {
                boostCDFill.fillAmount = 0f;
                isOnCoffeeBoost = false;
                coffeeBoostDelta = 0f;
                coffeeCupsDrank = 0;
                sprintCurrentDuration = 0f;
            }
            return;
        }

        sprintCurrentDuration = Mathf.Clamp(sprintCurrentDuration + _delta, 0f, currentSprintDuration);


        // This is the remaining fraction of stamina. For example, 3 of 4 seconds used gives 0.25
        // for the bubble fill, and the gradient is evaluated at 0.75.
        float rumbleStrength = 1f - (sprintCurrentDuration / currentSprintDuration);

        // Only one rumble coroutine runs at a time, and only while draining. Its delay is the
        // remaining fraction × 0.3 s, so pulses come faster as stamina runs low: half a bar gives
        // 0.15 s.
        if ( _delta > 0f && currentSprintRumble == null )
            currentSprintRumble = StartCoroutine( SprintRumble ( rumbleStrength * SPRINT_SPEED_MULTIPLIER ) );

        sprintBubbleFill.fillAmount = rumbleStrength;
        sprintBubbleFill.color = colorGradient.Evaluate(1f - rumbleStrength);

        if ( sprintCurrentDuration == 0f )
        {
            sprintIndicator.SetBool("SprintActive", false);
        }

        // Reaching the cap starts the cooldown handled at the top of UpdateBehaviour.
        if ( sprintCurrentDuration >= currentSprintDuration )
        {
            isOnCooldown = true;

            SetSweatEmission(0f);
            player.SetTired( true );
            player.GetAnimator().speed = 1f;
            sprintIndicator.SetBool("RanOut", true);
        }
    }

    /// <summary>
    /// Frame-rate-scaled easing that moves sprintSpeed 10·deltaTime of the way to the target, about
    /// 17% per frame at 60 fps.
    /// </summary>
    private float LerpSprintValue( float _target )
    {
        return Mathf.Lerp(sprintSpeed, _target, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Waits, pulses the controller once, then clears the handle so DurationUpdate can start the
    /// next pulse.
    /// </summary>
    private IEnumerator SprintRumble( float _secDelay )
    {
        yield return new WaitForSeconds(_secDelay);

        player.inputManager.Rumble ( true, 0.05f, 0.123f, 0.222f );

        currentSprintRumble = null;
    }
}
