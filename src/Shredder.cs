using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

/// <summary>
/// Moves anything that enters on the Interacting layer into the shredder and swaps it for its
/// resource prefab, kills players who fall in, and turns manufacturing parts into recycled boxes.
/// </summary>
public class Shredder : MonoBehaviour
{
    private const string SHRED_METAL_SOUND = "shredderShredMetal"; //Event name for shredding metal sound
    private const string SHRED_BOX_SOUND = "shredderShredBox"; //Event name for shredding box sound

    [SerializeField] private Animator m_rotorAnimator; //Rotor animator
    [SerializeField] private ConveyerTrack m_shredderTrack; //Shredder track
    [SerializeField] private ConveyerTrack m_spawnerTrack; //Spawner track
    [SerializeField] private Renderer m_trackRenderer; //Track Renderer inside
    [SerializeField] private Transform m_spawnPoint; //Spawnpoint of prefab after destroyed
    [SerializeField] private Transform m_shredderParticleCont; //Shredder particle cont
    [SerializeField] private GameObject m_burgerStack; //When player gets inside shredder
    [SerializeField] private GameObject m_recycledBox; //Recycled box after shredding a box with manufacturing part
    [SerializeField] private ConveyorLamp m_lamp; //Lamp
    [SerializeField] private ParticleSystem foamParticle; //Particle for foam for box turning on shredder

    [SerializeField] private bool isAutoWorking; //If machine will start automatically on load

    private delegate void OnShredderTransitComplete(ShredderTarget _target); //Delegate for action starting shredding

    private Renderer m_spawnerTrackRenderer; //Renderer for spawner track
    private ParticleSystem[] m_shredderParticles; //Shredder particles
    private LayerMask conveyorLayerMask; //Mask for conveyor layer
    private LayerMask playerMask; //Mask for player layer
    private LayerMask boxMask; //Mask for box layer

    private bool isShredderRunning; //Check if its running
    private List<ShredderTarget> m_shredderTargets; //List that contains target and its mechanics of shredding

    private void Start()
    {
        //Initialization
        m_shredderTargets = new List<ShredderTarget>();

        // These hold layer indices, not bit masks, so they are compared directly with
        // GameObject.layer.
        conveyorLayerMask = LayerMask.NameToLayer("Interacting");
        playerMask = LayerMask.NameToLayer("Player");
        boxMask = LayerMask.NameToLayer("Box");

        if (m_shredderTrack != null)
        {
            // The shredder track only checks for null; the spawner track has to be assigned
            // whenever the shredder track is.
            m_shredderTrack.SetCustomForce(2f);
            m_spawnerTrack.SetCustomForce(10f);
            m_spawnerTrackRenderer = m_spawnerTrack.GetComponent<Renderer>();
        }

        m_shredderParticles = m_shredderParticleCont.GetComponentsInChildren<ParticleSystem>();

        if (isAutoWorking)
        {
            SetShredderActive(true);
        }
    }

    public void SetShredderActive(bool _state)
    {
        isShredderRunning = _state;

        //Setup lamp activity
        if(m_lamp != null)
        {
            m_lamp.SetLampActive(_state);
        }

        m_rotorAnimator.SetBool("Enabled", _state);

        if(m_shredderTrack == null)
        {
            //Case conveyer is not assigned to running this script
            return;
        }

        //Setup conveyors
        m_shredderTrack.SetTrackActive(_state);
        m_spawnerTrack.SetTrackActive(_state);

        if (_state)
        {
            // Auto-working shredders start during the level intro, so their start-up sound is
            // skipped.
            if (!isAutoWorking) //dont sound for in game intro
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + "Conveyor/conveyorOn");


            // The chained assignment gives both tracks the same shared active material, so setting
            // _MovementY on either one sets it for both.
            m_trackRenderer.material = m_spawnerTrackRenderer.material = GameManager.m_instance.m_conveyerMaterialActive;
            m_spawnerTrackRenderer.material.SetFloat("_MovementY", -10f);
            m_trackRenderer.material.SetFloat("_MovementY", -10f);
        }
        else
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + "Conveyor/conveyorOff");
            m_trackRenderer.material = m_spawnerTrackRenderer.material = GameManager.m_instance.m_conveyerMaterialInActive;
        }
    }

    private void DestroyPart(ShredderTarget _target)
    {
        //Mechanic to destroy 
        PlayParticles();

        if(_target == null)
        {
            return;
        }

        // A target with no resource prefab is removed and destroyed without a replacement.
        Transform _prefabPlaced = null;
        if (_target.m_prefabToSpawn != null)
        {
            _prefabPlaced = _target.m_prefabToSpawn.transform;
            _prefabPlaced.gameObject.SetActive(true);
            _prefabPlaced.position = m_spawnPoint.position;
            _prefabPlaced.rotation = m_spawnPoint.rotation;
        }

        m_shredderTargets.Remove(_target);
        // Destroy takes effect at the end of the frame. The Update loop then finds a null target
        // and removes it if it is still listed.
        Destroy(_target.ReturnTarget().gameObject);
    }

    private void PlayParticles()
    {
        //Method which plays particles when shredder destroys object
        for (int _i = 0; _i < m_shredderParticles.Length; _i++)
        {
            m_shredderParticles[_i].Play();
        }
    }

    private void Update()
    {
        if(!isShredderRunning)
        {
            //Auto disable if its not working
            return;
        }

        for(int _i = 0; _i<m_shredderTargets.Count; _i++)
        {
            //Update all targets inside
            if(m_shredderTargets[_i].ReturnTarget() == null)
            {
                // The removal moves the next element into index _i and the loop then advances past
                // it, so that element skips its update until the next frame.
                m_shredderTargets.RemoveAt(_i);
                continue;
            }
            m_shredderTargets[_i].UpdateTarget();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!isShredderRunning)
        {
            //Auto disable if its not working
            return;
        }

        // OnTriggerStay runs on every physics step while the object overlaps, so an object that
        // is already a target is not added again.
        if(other.gameObject.layer == conveyorLayerMask)
        {
            Transform _objectDetected = other.transform.root;
            if (m_shredderTargets.Exists(_target => _target.ReturnTarget() == _objectDetected))
            {
                return;
            }
            Rigidbody _rigidbodyDetected = _objectDetected.GetComponent<Rigidbody>();

            //Initialization of target
            Vector3 _targetEndRotation = new Vector3(-90, _objectDetected.transform.position.y, _objectDetected.transform.position.z);
            ShredderTarget _shredderTarget = new ShredderTarget(_objectDetected.position,  transform.position - Vector3.up, 
                transform.eulerAngles, _targetEndRotation, _objectDetected);
            _shredderTarget.SetOnCompleteEvent((ShredderTarget _target) =>
            {
                DestroyPart(_shredderTarget);
            });

            //Check if prefab to spawn is assigned
            if (m_spawnPoint == null)
            {
                // Without a spawn point, the object is never added as a target and so is never
                // pulled in or destroyed.
                return;
            }

            PullableObject _pullableObect = _objectDetected.GetComponent<PullableObject>();

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SHRED_METAL_SOUND);

            if (_pullableObect != null)
            {
                EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.SHRED_OBJECT));
                
                _shredderTarget.m_prefabToSpawn = Instantiate(_pullableObect.prefabToSpawnResources);
                _shredderTarget.m_prefabToSpawn.name = _pullableObect.objectName;
                _shredderTarget.m_prefabToSpawn.SetActive(false);
                _pullableObect.RemoveRigidbody();
            }

            m_shredderTargets.Add(_shredderTarget);
        }
        else if (other.gameObject.layer == playerMask)
        {
            Player[] _playersInGame = PlayerManager.ReturnPlayers();

            for (int _i = 0; _i < _playersInGame.Length; _i++)
            {
                if (_playersInGame[_i].gameObject == other.gameObject)
                {
                    // Only a collider that is the player's own GameObject counts as falling in;
                    // the sound and the remains prefab appear once per detected death.
                    _playersInGame[_i].Die();

                    RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SHRED_BOX_SOUND);

                    if (m_spawnPoint == null)
                    {
                        return;
                    }

                    GameObject _spawnedPrefab = Instantiate(m_burgerStack);
                    _spawnedPrefab.transform.position = m_spawnPoint.position;
                    // The remains prefab is scheduled for destruction after 2 seconds on the
                    // GameManager, so it outlives this shredder if the shredder is disabled.
                    GameManager.m_instance.StartCoroutine(GameManager.m_instance.DestroyObjectAfterTime(2f, _spawnedPrefab));

                    AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.SAFETY_VIOLATION)?.HandleStats();

                    return;
                }
            }
        }
        else if(other.gameObject.layer == boxMask)
        {
            //Manufacturing part
            ManufacturingPart _part = other.transform.parent.GetComponent<ManufacturingPart>();

            if (_part != null)
            {
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SHRED_BOX_SOUND);

                _part.Die(false, true);

                if(foamParticle != null)
                {
                    foamParticle.Play();
                }

                //Deny instaniate output prefab
                if (m_spawnPoint == null)
                {
                    return;
                }

                GameObject _box = Instantiate(m_recycledBox);
                _box.transform.position = m_spawnPoint.position;

                AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.I_CARE_ABOUT_OUT_PLANET)?.HandleStats();
            }
        }
    }

    /// <summary>
    /// Carries one object from where it was found to a point one unit below the shredder while
    /// rotating it and shrinking it flat, then calls its completion handler once the move ends.
    /// </summary>
    private class ShredderTarget
    {
        //Helper class that allows to handle transform with custom timing for shredder use
        private Vector3 targetStartPos; //Where the object should be when it starts
        private Vector3 targetDiePos; //Position where the object should end(small box in shredder)
        private Vector3 startRot; //Start rotation of target
        private Vector3 targetRot; //Target rotation, how the box should move in shredder
        private Transform m_target; //Reference to the target
        private OnShredderTransitComplete m_onComplete; //Event which should be called when box is actually destroyed

        private Vector3 startScale; //Start Scale
        private Vector3 targetScale; //Final off spawn scale
        private float deltaTime; //Delta time var for lerping purposes

        public GameObject m_prefabToSpawn; //Prefab to spawn when object destroyed

        public ShredderTarget(Vector3 _startPos, Vector3 _diePos, Vector3 _startRot, Vector3 _targetRot, Transform _target)
        {
            targetStartPos = _startPos;
            targetDiePos = _diePos;
            startRot = _startRot;
            targetRot = _targetRot;
            m_target = _target;
            startScale = _target.localScale;
            // Flattens the object to half its width and depth and a tenth of its height. For
            // example, a start scale of (1,1,1) ends at (0.5,0.1,0.5).
            targetScale = new Vector3(startScale.x * 0.5f, startScale.y * 0.1f, startScale.z * 0.5f);
        }

        public void SetOnCompleteEvent(OnShredderTransitComplete _onComplete)
        {
            m_onComplete = _onComplete;
        }

        public void UpdateTarget()
        {
            //Method that will lerp/ transition the transform
            deltaTime = Mathf.Clamp01(deltaTime + Time.deltaTime * 4);
            m_target.position = Vector3.Lerp(targetStartPos, targetDiePos, deltaTime);
            m_target.eulerAngles = Vector3.Lerp(startRot, targetRot, deltaTime);
            m_target.localScale = Vector3.Lerp(startScale, targetScale, deltaTime);

            // Clamp01 gives exactly 1 at the end, so this equality holds. It stays 1 afterwards,
            // so the handler runs on every update while the target is still in the list.
            if(deltaTime == 1)
            {
                //Complete transition when deltaTime is maxed
                m_onComplete(this);
            }
        }

        public Transform ReturnTarget()
        {
            return m_target;
        }
    }
}
