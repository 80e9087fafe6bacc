/*
 * Launches boxes with a spring conveyor that a player can tune. While a player is constructing, up
 * and down input moves a 0–1 power fraction. That fraction sets a launch force, a trajectory
 * preview line, the player's power meter and the pitch of a looping tension sound. Install pauses
 * the sound and hands the camera back to the player. Any box that enters the trigger is thrown
 * along shootVector with the current power. The tension sound instances are static and shared, one
 * per player.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ConveyorSpring : MonoBehaviour
{
    private enum CONVEYOR_SPRING_STATE
    {
        IDLE,
        CONSTRUCTING,
        INSTALLED
    }
    
    private const string SPRING_TENSION_SOUND = "event:/Sound Effects/Crane/craneRopeLower";
    private const string SPRING_SHOOT_SOUND = "Conveyor/springConveyor";

    private const float MAX_SHOOT_POWER = 1500.0f;
    private const float MIN_SHOOT_POWER = 1000.0f;

    private const float PARABOLA_SAMPLE_X = 20.0f;

    /// <summary>
    /// Shared by all springs and indexed by player index. It is filled once by SetSoundInstances.
    /// </summary>
    public static List<FMOD.Studio.EventInstance> springTensionInstance;
    
    [SerializeField] private Animator m_animator;
    [SerializeField] private LineRenderer m_lineTrajectory;

    [SerializeField] private float preAdjustedPower;
    [SerializeField, Header("0 - default, > 0 - overwrites default (1500) max power")] private float customMaxShootPower;

    [SerializeField] private UnityEvent OnShoot;

    private Material m_lineMaterial;

    private Vector3 shootVector;
    private float shootingPowerDelta, shootingPower;
    private Player m_playerBinded;
    private RotationUI m_activeRotationUI;

    private FMOD.Studio.EventInstance currentSpringInstance;
    private float currentDelta;
    private CONVEYOR_SPRING_STATE state;

    #region initialization
    private void Start()
    {
        if (preAdjustedPower != 0)
        {
            // RefreshShootingVector below rebuilds shootingPower from the delta, so
            // preAdjustedPower in effect sets the fraction. For example, 0.5 gives 1000 + 500 *
            // 0.5 = 1250.
            shootingPower = preAdjustedPower;
            shootingPowerDelta = preAdjustedPower;
            state = CONVEYOR_SPRING_STATE.INSTALLED;
            m_animator.SetBool("Installed", true);
        }
        if (m_lineTrajectory != null)
        {
            m_lineTrajectory.enabled = false;
            m_lineMaterial = m_lineTrajectory.material;
        }
        RefreshShootingVector();
    }

    public static void SetSoundInstances()
    {
        if (springTensionInstance == null)
        {
            springTensionInstance = new List<FMOD.Studio.EventInstance>();
        }

        // Instances are made only once, one for each player present at that moment. A later player
        // whose index is past that count would index outside the list.
        if (springTensionInstance.Count != 0)
            return;

        for (int i = 0; i < PlayerManager.ReturnPlayers().Length; i++)
        {
            FMOD.Studio.EventInstance _instance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SPRING_TENSION_SOUND));
            // Also registered with GameManager's list of sound instances.
            GameManager.soundEventInstances.Add(_instance);
            springTensionInstance.Add(_instance);
        }

    }

    #endregion

    #region methods

    public void SetAsConstructing(bool _state, Player _playerConstructing)
    {
        if (_state)
        {
            m_activeRotationUI = RotationUI.ReturnRotationUIByPlayer(_playerConstructing);
            
            SetSoundInstances();
            currentSpringInstance = springTensionInstance[(int)_playerConstructing.playerIndex];
            currentSpringInstance.start();
        }

        m_playerBinded = _playerConstructing;
        // The state becomes CONSTRUCTING even when _state is false.
        state = CONVEYOR_SPRING_STATE.CONSTRUCTING;
        m_lineTrajectory.enabled = _state;
    }

    public void Install(bool _state)
    {
        state = CONVEYOR_SPRING_STATE.INSTALLED;
        // The camera call comes before SetAsConstructing(false, null) because that call clears
        // m_playerBinded, which the camera needs.
        currentSpringInstance.setPaused(true);

        CameraController.m_instance.SetSpringEdit(m_playerBinded, false);
        SetAsConstructing(false, null);
        m_animator.SetBool("Installed", _state);
    }

    #endregion

    #region expand

    #region update

    void Update()
    {
        switch (state)
        {
            case CONVEYOR_SPRING_STATE.CONSTRUCTING:

                // With no bound player, as left by Install, the constructing branch does nothing.
                if (m_playerBinded == null)
                    return;

                if (m_playerBinded.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.UP_ACTION))
                {
                    // Dividing by 2 means holding the button sweeps the full 0–1 range in two
                    // seconds. Up takes priority when both are held.
                    shootingPowerDelta = Mathf.Clamp01(shootingPowerDelta + Time.deltaTime/2);
                    currentDelta = 1;
                }
                else if (m_playerBinded.inputManager.ListenForClickAndHold(InputManager.PLAYER_ACTION.DOWN_ACTION))
                {
                    shootingPowerDelta = Mathf.Clamp01(shootingPowerDelta - Time.deltaTime/2);
                    currentDelta = -1;
                }
                else
                {
                    currentDelta = 0;
                }

                RefreshShootingVector();

                SetSpringTensionSound();
                
                CameraController.m_instance.SetSpringEdit(m_playerBinded, true);

                break;
        }
    }

    private void SetSpringTensionSound()
    {
        if (currentDelta == 0)
        {
            currentSpringInstance.setPaused(true);
        }
        else if(currentDelta == 1)
        {
            currentSpringInstance.setPaused(false);
            // Pitch rises from 1 to 1.4 with power. A delta of 0.5 gives 1.2.
            currentSpringInstance.setPitch(1f + shootingPowerDelta * 0.4f);
        }
        else if (currentDelta == -1)
        {
            currentSpringInstance.setPaused(false);
            currentSpringInstance.setPitch(1f + shootingPowerDelta * 0.4f);
        }
    }

    #endregion

    private void RefreshShootingVector()
    {
        float maxShootPower = MAX_SHOOT_POWER;
        if (customMaxShootPower > 0)
        {
            maxShootPower = customMaxShootPower;
        }

        float difference = 500.0f;

        // The 500 span is fixed, so a custom maximum above 1500 is never reached. A lower one caps
        // the power: with a maximum of 1200, a delta of 0.6 gives 1300, clamped to 1200.
        shootingPower = Mathf.Clamp(MIN_SHOOT_POWER + (difference * shootingPowerDelta), MIN_SHOOT_POWER, maxShootPower);
        // The vector is not normalised. It is straight up plus half of the parent's forward.
        shootVector = Vector3.up + transform.parent.forward / 2 ;

        if (m_lineMaterial != null)
        {
            // The line texture tiles 5 times at zero power and 30 times at full power.
            m_lineMaterial.SetTextureScale("_MainTex", new Vector2(5 + (shootingPowerDelta * 25), 1));
            if(m_activeRotationUI != null)
            {
                m_activeRotationUI.SetPowerMeterValue(shootingPowerDelta);
            }

            RepresentParabola();
        }
    }

    private void RepresentParabola()
    {
        List<Vector3> points = new List<Vector3>();
        // Gives a one-step velocity estimate from a third of the force.
        Vector3 velocityBeforeClamping = (shootVector * shootingPower / 3f) * Time.fixedDeltaTime;
        // This is the time step between samples: the full flight time 2·vy/g split into 20
        // samples. With downward gravity the step is negative, which is why each point is negated
        // before it is placed around the spring.
        float maxHeightTime = 2.0f * velocityBeforeClamping.y / Physics.gravity.y / PARABOLA_SAMPLE_X;
        for (int i = 0; i < PARABOLA_SAMPLE_X; i++)
        {
            float time = maxHeightTime * i;
            float height = velocityBeforeClamping.y * time - 0.5f * Physics.gravity.y * time * time;
            Vector3 position = new Vector3(velocityBeforeClamping.x * time, height, velocityBeforeClamping.z * time);
            // Tilts the preview vertically: the first point is raised by 1 and the offset falls
            // evenly to about -0.9 at the last sample.
            Vector3 offsetVector = Vector3.up * (1 - (i / PARABOLA_SAMPLE_X)) * 2 - Vector3.up;       
            points.Add(-position + transform.position + offsetVector);
        }

        m_lineTrajectory.positionCount = points.Count;
        m_lineTrajectory.SetPositions(points.ToArray());
    }

    #endregion

    #region trigger

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Box"))
        {
            LiftableBox _box = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);
            // Objects without a liftable box, boxes on cooldown and boxes held kinematic are ignored.
            if (_box == null || _box.isOnShootCooldown || _box.m_rigidbody != null && _box.m_rigidbody.isKinematic)
                return;
            
            m_animator.SetTrigger("Shoot");

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SPRING_SHOOT_SOUND);

            // The box is flagged as in the air 0.1 s after the shot.
            GameManager.m_instance.InvokeActionAfterTime(0.1f, () => { _box.SetShotInTheAir(); });

            if (_box.m_rigidbody == null) 
                return;

            OnShoot?.Invoke();

            _box.SetColliderActive(false);
            // Clearing the velocity first makes the launch the same whatever the box's incoming
            // motion was. The force adds 0.3 extra up to shootVector and scales by 86% of the
            // power.
            _box.m_rigidbody.velocity = Vector3.zero;
            _box.m_rigidbody.AddForce(((Vector3.up*0.3f) + shootVector) * shootingPower * 0.86f);
            _box.m_rigidbody.angularVelocity = transform.right * Random.Range(-2.0f, -2.0f) + transform.up * Random.Range(-2.0f, 2.0f);
        }
    }

    #endregion

}
