/*
 * A wall-mounted laser that tracks one player and kills whoever its beam hits. StartLaser opens
 * four doors and starts a one-second delay, after which SetLaserActive(true) switches the beam on.
 * Update then steers arm1 (yaw) and laser (pitch) toward the target for eight seconds, raycasting
 * each frame. A kill calls StopLaser and SetLaserActive(false), while reaching the follow duration
 * calls only SetLaserActive(false). deltaTimer is shared by the delay and follow phases and is
 * reset between them.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.Events;

public class LaserWall : MonoBehaviour
{
    //------------------------------ CONST FIELDS ------------------------------//
    private const float LASER_DELAY = 1f;
    private const float LASER_FOLLOW_DURATION = 8f;
    private const string LASER_KILL_SOUND = "electricityOff";
    private const string LASER_SOUND = "Forklift/forkliftDown";

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    private Door wallDoors;

    [SerializeField]
    private Door wallHolder1, wallCont;

    [SerializeField]
    private Transform arm1;

    [SerializeField]
    private Door arm2;

    [SerializeField]
    private Transform laser;

    [SerializeField]
    private LineRenderer laserLine;

    [SerializeField]
    private ParticleSystem particlesLaserEnd;

    [SerializeField]
    private GameObject particlesTurret;

    [SerializeField]
    private UnityEvent OnPlayerKill = null;

    [SerializeField]
    private int playerIndexToFocus;

    //------------------------------ NF FIELDS ------------------------------//
    float angleY, angleZ;
    bool isActive;
    Transform target;

    EventInstance laserInstance;

    bool isOnDelay;
    float deltaTimer;
    float increaseSpeedDelta;

    private void Start()
    {
        // With a second player joined, the configured index picks the target; otherwise it is the
        // first player. The target is only assigned here, so it stays fixed for the component's
        // lifetime.
        if (GameSettings.isP2Joined)
        {
            target = PlayerManager.ReturnPlayers()[playerIndexToFocus].transform;
        }
        else
        {
            target = PlayerManager.ReturnPlayers()[0].transform;
        }

        // 90 is the rest pitch. Update writes angleZ to the laser every frame, so StopLaser's
        // reset to 90 also swings the laser back.
        angleZ = 90f;
    }

    public void StartLaser()
    {
        deltaTimer = 0f;
        wallDoors.OpenDoor(transform);
        wallCont.OpenDoor(transform);
        wallHolder1.OpenDoor(transform);
        arm2.OpenDoor(transform);
        isOnDelay = true;
    }

    public void StopLaser()
    {
        wallDoors.CloseDoor(transform);
        wallCont.CloseDoor(transform);
        wallHolder1.CloseDoor(transform);
        arm2.CloseDoor(transform);
        angleZ = 90f;
    }

    /// <summary>
    /// Clearing isOnDelay and deltaTimer here hands activation over to the follow phase with a
    /// fresh timer.
    /// </summary>
    private void SetLaserActive(bool _state)
    {
        isActive = _state;
        particlesTurret.SetActive(_state);
        isOnDelay = false;
        
        if (!_state)
        {
            particlesLaserEnd.Stop();
            laserLine.enabled = false;
        }

        if (!laserInstance.isValid())
        {
            laserInstance = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + LASER_SOUND));
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(laserInstance, transform, false);
            GameManager.soundEventInstances.Add(laserInstance);
            laserInstance.start();
        }

        if (!isActive)
        {
            laserInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        deltaTimer = 0f;
    }

    private void RaycastCheck()
    {
        RaycastHit _hit;
        // The ray starts at the line renderer and has no length limit; when nothing is hit, the
        // beam is hidden.
        if (Physics.Raycast(laserLine.transform.position, laserLine.transform.forward, out _hit))
        {
            if (!particlesLaserEnd.isPlaying)
                particlesLaserEnd.Play();

            laserLine.enabled = true;
            // Lifting the impact particles 0.2 units along the surface normal keeps them outside
            // the hit surface, facing away from it.
            particlesLaserEnd.transform.position = _hit.point + _hit.normal * 0.2f;
            particlesLaserEnd.transform.forward = _hit.normal;
            laserLine.SetPosition(0, laserLine.transform.position);
            laserLine.SetPosition(1, _hit.point);

            //--- FIND THE PLAYER TO KILL
            Player[] _playerArray = PlayerManager.ReturnPlayers();
            for (int i = 0; i < _playerArray.Length; i++)
            {
                // Only a hit on a player's own collider object counts. The kill also closes the
                // doors and ends the beam before the event fires.
                if (_playerArray[i].gameObject == _hit.collider.gameObject)
                {
                    FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + LASER_KILL_SOUND, new Vector3());
                    if (BossLevelMgr.instance != null)
                    {
                        BossLevelMgr.instance.SetDeadForAchievement();
                    }
                    _playerArray[i].Die();
                    StopLaser();
                    SetLaserActive(false);
                    OnPlayerKill?.Invoke();
                    return;
                }
            }
            //---
        }
        else
        {
            laserLine.enabled = false;
        }
    }

    private void Update()
    {
        // While input is disabled or the game is paused, no timer advances, so the delay and
        // follow durations count only unpaused play time.
        if (!GameManager.enablePlayerInput || GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED) return;


        if (isOnDelay)
        {
            deltaTimer += Time.deltaTime;
            if(deltaTimer >= LASER_DELAY)
            {
                SetLaserActive(true);
            }
        }

        laser.rotation = Quaternion.Euler(laser.eulerAngles.x, laser.eulerAngles.y, angleZ);

        if (!isActive) return;

        deltaTimer += Time.deltaTime;
        // Ramps from 0 to 1 over the whole follow duration.
        increaseSpeedDelta = Mathf.Clamp01(deltaTimer / LASER_FOLLOW_DURATION);


        if (deltaTimer >= LASER_FOLLOW_DURATION)
        {
            SetLaserActive(false);
            return;
        }

        RaycastCheck();

        float _value = Random.Range(0.3f, 0.5f);
        laserLine.startWidth = _value;

        //--- YLine
        float _angle = Mathf.Atan2(arm1.position.x - target.position.x, arm1.position.z - target.position.z) * Mathf.Rad2Deg;

        //--- ZLine
        var _dist = Vector2.Distance(new Vector2(target.position.x, target.position.z), new Vector2(laser.position.x, laser.position.z));
        // Pitch is the angle whose tangent is the laser's height above a point 0.1 over the
        // target, divided by their horizontal distance; for example, 3 units higher at 3 units
        // away gives 45 degrees.
        var _simpleAngleLine = Mathf.Atan2(laser.position.y - (target.position.y + 0.1f), _dist) * Mathf.Rad2Deg;

        // The Lerp factor per second grows from 1 to 2 as increaseSpeedDelta ramps, so the aim
        // closes in on the target faster toward the end of the eight seconds.
        angleY = Mathf.Lerp(angleY, _angle - 90f, (1f + increaseSpeedDelta) * Time.deltaTime);
        angleZ = Mathf.Lerp(angleZ, _simpleAngleLine, (1f + increaseSpeedDelta) * Time.deltaTime);

        arm1.rotation = Quaternion.Euler(arm1.eulerAngles.x, angleY, arm1.eulerAngles.z);
    }
}
