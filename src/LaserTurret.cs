/*
 * A stationary laser that kills a player entering its trigger while switched on. SetTurretActive
 * toggles the beam, particles and looping hum together and sets the isActive flag read by
 * OnTriggerEnter. Update jitters beam width and hum pitch every frame, and ResetLaser returns the
 * turret to the position captured in Start.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.Events;

public class LaserTurret : MonoBehaviour
{
    //------------------------------ CONST FIELDS ------------------------------//
    private const string LASER_KILL_SOUND = "electricityOff";
    private const string LASER_SOUND = "Forklift/forkliftDown";

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    GameObject laserTurretParticles;

    [SerializeField]
    LineRenderer lineRenderer;

    [SerializeField]
    private UnityEvent OnPlayerKill = null;

    //------------------------------ NF FIELDS ------------------------------//
    EventInstance laserInstance;

    Vector3 turretPosStart;

    bool isActive;

    private void Start()
    {
        turretPosStart = transform.position;
    }

    /// <summary>
    /// Restores the position taken in Start, so it only undoes movement made after Start ran.
    /// </summary>
    public void ResetLaser()
    {
        transform.position = turretPosStart;
    }

    public void SetTurretActive(bool _state)
    {
        // The hum instance is created and started once, on the first call of either state, and
        // then reused; switching on after off starts it again.
        if (!laserInstance.isValid())
        {
            laserInstance = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + LASER_SOUND));
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(laserInstance, transform, false);
            GameManager.soundEventInstances.Add(laserInstance);
            laserInstance.start();
        }
        else if (_state && !isActive)
        {
            laserInstance.start();
        }
        isActive = _state;
        if (!isActive)
        {
            // Switching off only fades the hum out; the instance stays valid for the next switch on.
            laserInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        lineRenderer.enabled = _state;
        laserTurretParticles.SetActive(_state);
    }

    private void Update()
    {
        // Width varies between 0.3 and 0.5 and pitch between 0.8 and 1.2 each frame, giving a
        // flicker whether or not the turret is active.
        float _value = Random.Range(0.3f, 0.5f);

        laserInstance.setPitch(1f + Random.Range(-0.2f, 0.2f));

        lineRenderer.startWidth = _value;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isActive) return;

        //--- FIND THE PLAYER TO KILL
        Player[] _playerArray = PlayerManager.ReturnPlayers();
        for (int i = 0; i < _playerArray.Length; i++)
        {
            // Only a collider on a player's own GameObject matches here; a collider on a child
            // object of the player is not recognized.
            if (_playerArray[i].gameObject == other.gameObject)
            {
                if (BossLevelMgr.instance != null)
                {
                    BossLevelMgr.instance.SetDeadForAchievement();
                }

                // The kill sound plays at the world origin rather than at the turret, and the
                // return stops after the first matched player.
                _playerArray[i].Die();
                FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + LASER_KILL_SOUND, new Vector3());
                OnPlayerKill?.Invoke();
                return;
            }
        }
        //---
    }
}
