using FMODUnity;
using UnityEngine;

/// <summary>
/// Class to control all kinds of wind areas inside the game.
/// </summary>
public class WindArea : MonoBehaviour
{
    // CONSTANTS
    private const float PARTICLE_MIN_LIFETIME = 0.2f;       // The minimal lifetime value of all wind related particles.
    /// <summary>
    /// Base height for the trajectory line, added on top of the power term.
    /// </summary>
    private const float LINE_RENDEERER_MIN_POS_Y = 1.2f;    // Min value.
    /// <summary>
    /// Also serves as the cap on upward speed and as the rate used for velocity smoothing.
    /// </summary>
    private const float MAX_POWER = 3f;                     // Upper limit of power curve.

    public WIND_TYPE WindType { get; protected set; }               // Enum defining the type of wind (vertical or horizontal).

    [SerializeField] private bool isActiveFromStart;            // True if the wind conveyor should be active from the start. False to stay inactive until playing the next defined stage.
    [SerializeField] private WIND_TYPE windType;                //Enum defining the type of wind (VERTICAL OR HORIZONTAL).
    [SerializeField] private float windStrength;                //The strenght of the wind effect (This must be balanced for each wind area).
    [SerializeField] private Animator fanAnimator;
    [SerializeField] private ParticleSystem windParticles;      //The VFX of the wind area.
    [SerializeField] private ParticleSystem[] affectedParticles;//The particles that are affected by the wind.
    [SerializeField] private BoxCollider area;                  //The area of effect for the wind area.

    [SerializeField] private LineRenderer trajectoryLine;       //Just to check the trajectory of the wind in the editor.

    [SerializeField] private bool isEnviromental;       //Toggle to see if this is an environmental wind area, this will toggle the on/off system.
    [SerializeField] private float startDelay;          //The delay before the conveyor effect starts affecting the rigidbodies.
    [SerializeField] private float activeDuration;      //The time the conveyor is active.
    [SerializeField] private float cooldownDuration;    //The time the conveyor is inactive.
    private float enviromentCycleDelta;                 //Delta variable to store the time that has passed in the cycle.

    //  Wind related particle's info.
    private ParticleSystem.MainModule[] affectedParticlesMainModules;   //The main module of the affected particles.
    private float[] affectedParticlesLifetimes;                         //The lifetimes of the affected particles.
    private float currentPower;                                         //The power of the wind.

    //  Player info.
    private Player playerInteracting;   // Player that is interacting/controlling the power meter.
    private bool isInteracting;         // Boolean stating if someone is interacting with the wind area.

    //  Rigidbody info.
    private System.Collections.Generic.List<Rigidbody> affectedRigidbodies;    // A collection of rigidbodies that are affected at the moment.

    //  Misc
    private bool isActive;                  // Boolean stating if the wind area is on/active.

    private RotationUI activeRotationUI;    // The RotationUI that belongs to the player that is interacting with the wind area.
    private FMOD.Studio.EventInstance currentInstance; // The running instance to control pausing upon entering the pause menu

    /// <summary>
    /// Method that starts the object.
    /// </summary>
    private void Start()
    {
        WindType = windType;

        if (windParticles != null)
        {
            // Built only when windParticles is set; UpdateParticlesEmitter reads these arrays, so
            // interaction needs windParticles assigned.
            affectedParticlesLifetimes = new float[affectedParticles.Length];
            affectedParticlesMainModules = new ParticleSystem.MainModule[affectedParticles.Length];

            for (int i = 0; i < affectedParticlesLifetimes.Length; i++)
            {
                affectedParticlesMainModules[i] = affectedParticles[i].main;
                // The configured maximum lifetime is kept as the full-power value that the current
                // power scales down.
                affectedParticlesLifetimes[i] = affectedParticlesMainModules[i].startLifetime.constantMax;
            }
        }

        affectedRigidbodies = new System.Collections.Generic.List<Rigidbody>();

        // check if the wind conveyor should be active from the start (this will override enviromental)
        if (isActiveFromStart)
        {
            // Areas active from the start skip SetActive and the pause hook, so their collider and
            // particles stay as set in the scene.
            isActive = true;
        }
        else
        {
            SetActive(false);
            PauseScreen.AddEventToGamePause(PauseSounds);
            if (trajectoryLine != null)
                trajectoryLine.gameObject.SetActive(false);

            // Environmental areas keep the trigger enabled after SetActive(false) so bodies are
            // still gathered for their timed cycle.
            if (isEnviromental)
                area.enabled = true;
        }
    }

    /// <summary>
    /// Method that sets the activation effect of the wind area.
    /// </summary>
    /// <param name="active">Boolean active state.</param>
    public void SetActive(bool active)
    {
        area.enabled = active;
        // Puts the area on Ignore Raycast so raycasts pass through the wind volume.
        area.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        isActive = active;
        fanAnimator.SetBool("IsActive", active);

        if (active)
        {
            windParticles.Play();
        }
        else
        {
            if (affectedRigidbodies != null)
                affectedRigidbodies.Clear();

            windParticles.Stop();
        }
    }

    /// <summary>
    /// Method to control the interacting state of the wind area.
    /// </summary>
    /// <param name="_isInteracting">To check if it should be interacting or not.</param>
    /// <param name="_player">Player that is interacting.</param>
    public void SetInteracting(bool _isInteracting = true, Player _player = null)
    {
        isInteracting = _isInteracting;
        playerInteracting = _player;
        // Looked up before the null check, so it also runs with a null player when interaction
        // ends.
        activeRotationUI = RotationUI.ReturnRotationUIByPlayer(playerInteracting);
        UpdateParticlesEmitter();

        if (_isInteracting && _player != null)
        {
            activeRotationUI.SetPowerMeterValue(currentPower);

            ConveyorSpring.SetSoundInstances();
            // Uses the spring tension instance indexed by the player, shared through
            // ConveyorSpring.
            currentInstance = ConveyorSpring.springTensionInstance[(int)playerInteracting.playerIndex];
            currentInstance.start();
        }

        trajectoryLine.gameObject.SetActive(_isInteracting);

        if (!_isInteracting)
        {
            currentInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            playerInteracting = null;
        }
    }

    private void SetSpringTensionSound(float _delta)
    {
        // 0 means no input this frame and pauses the sound; 1 and -1 are up and down, and both
        // resume with a pitch that rises with power, from 1 at power 0 to 1.4 at full.
        if (_delta == 0f)
        {
            currentInstance.setPaused(true);
        }
        else if (_delta == 1)
        {
            currentInstance.setPaused(false);
            currentInstance.setPitch(1f + currentPower * 0.4f);
        }
        else if (_delta == -1)
        {
            currentInstance.setPaused(false);
            currentInstance.setPitch(1f + currentPower * 0.4f);
        }
    }

    private void PauseSounds()
    {
        if (currentInstance.isValid())
            currentInstance.setPaused(true);
    }

    /// <summary>
    /// Method to manage the handling of the particles.
    /// </summary>
    private void UpdateParticlesEmitter()
    {
        for (int i = 0; i < affectedParticlesMainModules.Length; i++)
            affectedParticlesMainModules[i].startLifetime = currentPower * affectedParticlesLifetimes[i] + PARTICLE_MIN_LIFETIME;

        UpdateLinePos();
    }

    /// <summary>
    /// Method to Update the end position of the line renderer.
    /// </summary>
    private void UpdateLinePos()
    {
        // At power 0 the line end sits at 3 * 0.2 + 1.2 = 1.8 up; at full power at 3 * 1.2 + 1.2 =
        // 4.8.
        trajectoryLine.transform.localPosition = Vector3.up * (MAX_POWER * (currentPower + PARTICLE_MIN_LIFETIME) + LINE_RENDEERER_MIN_POS_Y);
        trajectoryLine.SetPosition(0, transform.position);
        trajectoryLine.SetPosition(1, trajectoryLine.transform.position);

        // The collider height follows power, 1.2 at power 0 and 4.2 at full, and the center is
        // raised so the box grows only upwards from the base.
        area.size = new Vector3(area.size.x, MAX_POWER * (currentPower + .4f), area.size.z);
        area.center = new Vector3(area.center.x, area.size.y / 2, area.center.z);
    }

    /// <summary>
    /// Method to affect rigidbodies inside the area.
    /// </summary>
    private void AffectRigidbodies()
    {
        if (affectedRigidbodies == null)
            return;

        for (int i = 0; i < affectedRigidbodies.Count; i++)
        {
            if (affectedRigidbodies[i] == null)
            {
                // Removes one destroyed body and stops for this step; the rest are handled on the
                // next physics step.
                affectedRigidbodies.Remove(affectedRigidbodies[i]);
                return;
            }

            // Only bodies moving up along the fan axis slower than MAX_POWER are pushed, which
            // caps their lift.
            if (Vector3.Dot(affectedRigidbodies[i].velocity, transform.up) < MAX_POWER)
            {
                Vector3 targetVel = new Vector3(affectedRigidbodies[i].velocity.x, windStrength, affectedRigidbodies[i].velocity.z);
                // windStrength is applied twice: once as the world y value and once along the
                // fan's up axis.
                targetVel += transform.up * windStrength;

                // Eases toward the target instead of setting it at once; each FixedUpdate covers
                // about Time.deltaTime * 3 of the remaining gap.
                affectedRigidbodies[i].velocity = Vector3.Lerp(new Vector3(affectedRigidbodies[i].velocity.x, affectedRigidbodies[i].velocity.y, affectedRigidbodies[i].velocity.z), targetVel, Time.deltaTime * MAX_POWER);
                // The ranges run from -0.2 to 0.2, so the added spin is a small random wobble.
                affectedRigidbodies[i].angularVelocity += new Vector3(Random.Range(-0.2F, PARTICLE_MIN_LIFETIME), Random.Range(-0.2F, PARTICLE_MIN_LIFETIME), Random.Range(-0.2F, PARTICLE_MIN_LIFETIME));
            }
        }
    }

    /// <summary>
    /// Method to cycle the wind area.
    /// </summary>
    private void EnviromentalUpdate()
    {
        enviromentCycleDelta += Time.deltaTime;

        if (isActive)
        {
            // startDelay runs once; it is set to 0 afterwards, so later cycles run straight
            // through.
            if (startDelay != 0)
            {
                if (startDelay <= enviromentCycleDelta)
                {
                    startDelay = 0;
                    enviromentCycleDelta = 0;
                }

                return;
            }

            // Bodies are not pushed during the first second of each active phase.
            if (enviromentCycleDelta >= 1)
                AffectRigidbodies();

            if (enviromentCycleDelta >= activeDuration)
            {
                isActive = false;
                enviromentCycleDelta = 0;
                windParticles.Stop();
            }
        }
        else
        {
            if (enviromentCycleDelta >= cooldownDuration)
            {
                isActive = true;
                enviromentCycleDelta = 0;
                windParticles.Play();
            }
        }
    }

    /// <summary>
    /// Method that Updates the object.
    /// </summary>
    private void FixedUpdate()
    {
        if (isEnviromental)
        {
            EnviromentalUpdate();
            return;
        }

        if (isInteracting)
        {
            // The collider is resized while the power is being adjusted, even when the area is
            // off.
            UpdateLinePos();
        }

        if (!isActive)
        {
            return;
        }

        AffectRigidbodies();
    }

    private void Update()
    {
        // nothing to do in these conditions
        if (!isInteracting || playerInteracting == null || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
            return;

        float currentDelta = 0;

        if (playerInteracting.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.UP_ACTION))
        {
            // Power changes at half a unit per second, so going from 0 to 1 takes two seconds of
            // holding.
            currentPower = Mathf.Clamp01(currentPower + Time.deltaTime / 2f);
            UpdateParticlesEmitter();
            currentDelta = 1;
            activeRotationUI.SetPowerMeterValue(currentPower);
        }
        else if (playerInteracting.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.DOWN_ACTION))
        {
            currentPower = Mathf.Clamp01(currentPower - Time.deltaTime / 2f);
            UpdateParticlesEmitter();
            currentDelta = -1;
            activeRotationUI.SetPowerMeterValue(currentPower);
        }
        SetSpringTensionSound(currentDelta);
    }

    /// <summary>
    /// Method that activates the object.
    /// </summary>
    /// <param name="other">The object that entered the trigger.</param>
    private void OnTriggerEnter(Collider other)
    {
        if (affectedRigidbodies == null)
            return;

        Rigidbody rigidbody = null;

        // Box colliders often sit on children, so the parent's Rigidbody is tried first and then
        // the collider's own.
        if (other.transform.parent != null)
            rigidbody = other.transform.parent.GetComponent<Rigidbody>();

        // Belongs to an independant box
        if (rigidbody == null)
            rigidbody = other.transform.GetComponent<Rigidbody>();

        // Each body is stored only once, even if several of its colliders enter the trigger.
        if (rigidbody != null && !affectedRigidbodies.Contains(rigidbody))
            affectedRigidbodies.Add(rigidbody);
    }

    /// <summary>
    /// Method that de-activates the object.
    /// </summary>
    /// <param name="other">The object that exited the trigger.</param>
    private void OnTriggerExit(Collider other)
    {
        if (affectedRigidbodies == null)
            return;

        Rigidbody rigidbody = null;

        if (other.transform.parent != null)
            rigidbody = other.transform.parent.GetComponent<Rigidbody>();

        // Belongs to an independant box
        if (rigidbody == null)
            rigidbody = other.transform.GetComponent<Rigidbody>();

        if (rigidbody != null && affectedRigidbodies.Contains(rigidbody))
            affectedRigidbodies.Remove(rigidbody);
    }

    /// <summary>
    /// Enum setting the two different scenarios of the wind areas.
    /// </summary>
    public enum WIND_TYPE
    {
        VERTICAL,
        HORIZONTAL
    }
}
