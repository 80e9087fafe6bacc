/*
 * Runs one conveyor: a switch between IDLE and RUNNING starts or stops every ConveyerTrack under
 * the child "ConveyerTrack", swaps the belt texture and scroll speed on the belt renderers, and
 * plays FMOD sounds. While the conveyor is running, Update spawns one box at a time at
 * m_boxSpawnPoint. A box can come from a single custom prefab, from a capacity queue filled by
 * objects entering the trigger, or from the serialized boxesToSpawn entries, each of which has a
 * count and bound trucks. A new box waits until the previous one is at least
 * lastBoxDistanceToSpawnNew from the spawn point; CheckIfEnoughDistance signals this by clearing
 * m_lastSpawnedBox. Init runs once, guarded by isSet, and ChangeConveyerState and
 * AddConveyerPartToTrack also call it if they run before Start.
 */
using System.Collections.Generic;
using CustomCamera;
using FMOD;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Studio = FMOD.Studio;

/// <summary>
/// Conveyer script that controls which TYPE of boxes on RUNNING state should spawn
/// Also changing state to RUNNING and IDLE of all conveyer tracks which it may hold in list.
/// </summary>
public class Conveyer : MonoBehaviour
{
    public const string CONVEYOR_ON_SOUND = "Conveyor/conveyorOn";
    public const string CONVEYOR_OFF_SOUND = "Conveyor/conveyorOff";
    private const string CONVEOR_LOOP = "Conveyor/conveyorLoop";
    private const string CONVEOR_LOOP_GUID = "{ee3c2eb0-ef39-419c-8087-9b49158cfb81}";
    private const string CAPACITY_FILL_SOUND = "shredderShredBox";
    /// <summary>
    /// Static, so all conveyors share one looping ambience event: SetConveyorAmbienceInstance
    /// creates it only while it is not valid, and the IDLE branch of ChangeConveyerState stops it
    /// only when no conveyor of the current stage is running.
    /// </summary>
    public static FMOD.Studio.EventInstance conveyorInstance { get; protected set; }

    /// <summary>
    /// Upper limit for the boxesToSpawn path in Update; until something sets it, for example
    /// GetAllBoxesCount, it is 0 and that path spawns nothing, because 0 &lt; 0 is false.
    /// </summary>
    [HideInInspector] public int allBoxesCount;
    [HideInInspector] public CONVEYER_STATE initialState;

    /// <summary>
    /// One spawn entry: how many boxes of m_manufacturingPart remain to spawn, and the trucks bound
    /// to them; Init passes count to each bound truck, and Update decrements count and removes the
    /// entry when it reaches 0.
    /// </summary>
    [System.Serializable]
    public class BoxSpawn
    {
        public int count;
        public ManufacturingPart m_manufacturingPart;
        public Truck[] m_truckBinded;

    }

    public enum CONVEYER_STATE
    {
        IDLE,
        RUNNING
    }
    
    /// <summary>
    /// Cache filled on the first GetTrucksBinded call and never rebuilt, so entries added to
    /// boxesToSpawn later are not in it.
    /// </summary>
    List<Truck> bindedTrucks;

    [HideInInspector] public ManufacturingPart customBox;
    [SerializeField] private Lever conveyerLever;
    [SerializeField] private Transform m_boxSpawnPoint;
    /// <summary>
    /// Distance in world units that the last spawned box must reach from the spawn point before the
    /// next box may spawn.
    /// </summary>
    [SerializeField] private float lastBoxDistanceToSpawnNew = 4f;
    [SerializeField] private List<BoxSpawn> boxesToSpawn;
    [SerializeField] private ConveyerButton m_conveyerButtonAssigned;
    [SerializeField] private float customConveyerSpeed;
    [Header("Delay box spawning. Default delay is 0")]    
    [SerializeField] private float customDelay = 0f;

    [Header("On Stage Start")] 
    [SerializeField] private bool autoStart;

    /// <summary>
    /// When true, ReturnBoxIndex always returns 0, so entries are used front to back as each one
    /// runs out and is removed; when false, spawningOrder decides.
    /// </summary>
    [SerializeField] private bool isSpawningInOrder;
    [Header("Index count should be same as boxes to Spawn indexes")]
    [SerializeField] private List<int> spawningOrder;
    [SerializeField] private bool isOnTutorial;
    [Header("Is With Capacity")]
    [SerializeField] private bool hasCapacity;
    [SerializeField] private TextMeshProUGUI capacityShow;
    /// <summary>
    /// Created only in Start, and only when capacityShow is assigned; every hasCapacity path and
    /// OnTriggerEnter write to or read from it.
    /// </summary>
    private List<ManufacturingPart> boxesToSpawnFromCapacity;
    /// <summary>
    /// Incremented for every box from InstantiateBox, including capacity boxes, and decremented by
    /// AddBoxesToSpawn so that one more box fits under allBoxesCount.
    /// </summary>
    private int boxesSpawnedCount;
    /// <summary>
    /// Null means the spawn point is clear; a destroyed box also compares equal to null through
    /// Unity's overloaded ==.
    /// </summary>
    private Transform m_lastSpawnedBox;

    public bool IsAutoStart => autoStart;

    public bool IsOnTutorial => isOnTutorial;

    private CONVEYER_STATE conveyerState = CONVEYER_STATE.IDLE;
    private float targetConveyerSpeed;
    private List<ConveyerTrack> m_conveyerTrack;
    private List<Renderer> m_conveyerRenderers;
    private Transform m_baseConveyerTrack;
    private ConveyorLamp m_conveyorLamp;

    private List<Truck> trucksInitial;
    private int currentIndexSequence = 0;
    /// <summary>
    /// -1 means no box of the current sequence entry has been returned yet; after ReturnBoxIndex
    /// moves to another entry it sets this to 0, because that call already counts as one box.
    /// </summary>
    private int sequenceElementSpawnedCount = -1;
    /// <summary>
    /// Set from customDelay in Start and counted down only while the conveyor runs; spawning waits
    /// until it is exactly 0, which Update clamps to.
    /// </summary>
    private float currentDelayTime = 0f;

    private bool isSet;

    private void Start()
    {
        Init();
        if (capacityShow != null)
        {
            capacityShow.text = "0";
            boxesToSpawnFromCapacity = new List<ManufacturingPart>();
        }

        currentDelayTime = customDelay;
    }

    private void Init()
    {
        if (isSet)
            return;

        m_conveyorLamp = GetComponentInChildren<ConveyorLamp>();
        // Creating the list here matters: ChangeConveyerState uses a null m_conveyerTrack as the
        // sign to call Init, so the autoStart call below does not re-enter Init.
        if (m_conveyerTrack == null)
        {
            m_conveyerTrack = new List<ConveyerTrack>();
        }

        // Each bound truck is initialised with the count of its entry; a truck bound in two
        // entries is initialised twice, once per entry.
        for (int i = 0; i < boxesToSpawn.Count; i++)
        {
            for (int j = 0; j < boxesToSpawn[i].m_truckBinded.Length; j++)
            {
                boxesToSpawn[i].m_truckBinded[j].Init(boxesToSpawn[i].count);
            }
        }

        // Snapshot of every bound truck, used only by SetTruckDriveOff.
        trucksInitial = new List<Truck>();
        for (int i = 0; i < boxesToSpawn.Count; i++)
        {
            for (int j = 0; j < boxesToSpawn[i].m_truckBinded.Length; j++)
            {
                trucksInitial.Add(boxesToSpawn[i].m_truckBinded[j]);
            }
        }

        // Needs a direct child named "ConveyerTrack"; both the tracks and the belt renderers are
        // collected below it.
        m_baseConveyerTrack = transform.Find("ConveyerTrack");
        m_conveyerTrack.AddRange(m_baseConveyerTrack.GetComponentsInChildren<ConveyerTrack>());
        SetRenderers();

        // A speed of 0 means no custom speed, so the tracks keep their own multiplier.
        if (customConveyerSpeed != 0)
        {
            ChangeConveyerSpeed(customConveyerSpeed);
        }

        // Starting here means ChangeConveyerState skips the on-sound, since autoStart is true.
        if(autoStart)
        {
            ChangeConveyerState(CONVEYER_STATE.RUNNING);
        }

        isSet = true;
    }

    private void SetConveyorAmbienceInstance()
    {
        if(conveyorInstance.isValid())
        {
            return;
        }
        // Built from SoundSystem.SFX_PATH plus the loop path and registered in
        // GameManager.soundEventInstances.
        conveyorInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + CONVEOR_LOOP));
        GameManager.soundEventInstances.Add(conveyorInstance);
    }

    public Truck[] GetTrucksBinded()
    {
        if (bindedTrucks == null)
        {
            bindedTrucks = new List<Truck>();
            for (int i = 0; i < boxesToSpawn.Count; i++)
            {
                for (int j = 0; j < boxesToSpawn[i].m_truckBinded.Length; j++)
                {
                    bindedTrucks.Add(boxesToSpawn[i].m_truckBinded[j]);
                }
            }
        }
       
        // Returns a new array on every call, so callers cannot change the cached list through it.
        return bindedTrucks.ToArray(); 
    }

    public Lever GetConveyorLever() { 
        return conveyerLever;
    }

    public int GetAllBoxesCount()
    {
        // Recomputed from the current counts; Update decrements counts and removes finished
        // entries, so a call during a run returns the boxes still remaining, not the original
        // total.
        allBoxesCount = 0;
        for (int i = 0; i < boxesToSpawn.Count; i++)
        {
            allBoxesCount += boxesToSpawn[i].count;
        }
        return allBoxesCount;
    }

    public void SetOnTutorial(bool _state)
    {
        isOnTutorial = _state;
    }

    public void SetTruckDriveOff()
    {
        // Every initial truck drives away and the list is cleared, so a second call does nothing.
        for (int i = 0; i < trucksInitial.Count; i++)
        {
            trucksInitial[i].DriveAway();
        }
        trucksInitial.Clear();
    }

    public void ChangeConveyerState(CONVEYER_STATE _state) {
        // Covers calls that arrive before Start, such as those from ConveyerButton.Start.
        if (m_conveyerTrack == null)
            Init();
        // The off-sound plays only on a change from RUNNING to IDLE, not when an idle conveyor is
        // set IDLE again.
        if (conveyerState != CONVEYER_STATE.IDLE && _state == CONVEYER_STATE.IDLE)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CONVEYOR_OFF_SOUND);
        }
        conveyerState = _state;
        if (conveyerState == CONVEYER_STATE.RUNNING)
        {
            SetConveyorAmbienceInstance();
            conveyorInstance.start();
            if (!autoStart)
            {
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CONVEYOR_ON_SOUND);
            }

            AchievementConveyorsDayOff.wasAnyEquipmentUsed = true;
            // Base belt scroll value; CheckConveyerMaterials multiplies it by the custom speed,
            // e.g. 1.5 gives a _MovementY of -30.
            targetConveyerSpeed = -20f;
            if(m_conveyorLamp!= null)
                m_conveyorLamp.SetLampActive(true);
            StartTracks();
        }
        else
        {
            // conveyerState is already IDLE at this point, so this conveyor does not count itself
            // as running.
            Conveyer[] currentConveyers = GameManager.ReturnCurrentLevelStage().ReturnStageConveyors();
            bool shouldFade = true;
            for (int i = 0; i < currentConveyers.Length; i++)
            {
                if (currentConveyers[i].ReturnConveyerState() == CONVEYER_STATE.RUNNING)
                {
                    shouldFade = false;
                    break;
                }
            }
            if (shouldFade)
                conveyorInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            
            if (m_conveyerButtonAssigned != null)
            {
                m_conveyerButtonAssigned.SetButtonInactive();
            }
            StopTracks();
            if (m_conveyorLamp != null)
                m_conveyorLamp.SetLampActive(false);
            targetConveyerSpeed = 0;
        }
        // Runs after conveyerState and targetConveyerSpeed are set, because it reads both.
        CheckConveyerMaterials();
    }


    public void SetConveyorRunning(bool _isRunning = true)
    {
        if (_isRunning)
        {
            // Sets the global FMOD Studio parameter "Conveyor Off-On": 1 when starting, 0 in the
            // else branch.
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Conveyor Off-On", 1f);

            ChangeConveyerState(CONVEYER_STATE.RUNNING);
            // Turns on the monitor of every bound truck that has one; entries without a truck
            // array are skipped.
            for (int i = 0; i < boxesToSpawn.Count; i++)
            {
                if (boxesToSpawn[i].m_truckBinded != null)
                {
                    for (int j = 0; j < boxesToSpawn[i].m_truckBinded.Length; j++)
                    {
                        if (boxesToSpawn[i].m_truckBinded[j].m_monitor == null)
                            continue;
                        boxesToSpawn[i].m_truckBinded[j].m_monitor.TurnOn();
                    }
                }
            }
            //Analytics
            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.START_CONVEYOR, gameObject));
        }
        else
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Conveyor Off-On", 0f);

            ChangeConveyerState(CONVEYER_STATE.IDLE);
        }
    }

    public void AddConveyerPartToTrack(Renderer _conveyerTrackToAdd)
    {
        // The track component is looked up from the renderer's parent, before any lazy Init runs.
        var addedTrack = _conveyerTrackToAdd.transform.parent.GetComponentInChildren<ConveyerTrack>();
        if (m_conveyerRenderers == null)
        {
            Init();
        }
        m_conveyerRenderers.Add(_conveyerTrackToAdd);
        CheckConveyerMaterials();

        if (addedTrack != null)
        {
            m_conveyerTrack.Add(addedTrack);
        }

        // A part added while the belt runs is activated at once and given the custom speed, so it
        // matches the other tracks.
        if (conveyerState == CONVEYER_STATE.RUNNING && addedTrack != null)
        {
            addedTrack.SetTrackActive(true);
            if (customConveyerSpeed != 0)
            {
                addedTrack.SetSpeedMultiplier(customConveyerSpeed);
            }
        }
    }

    /// <summary>
    /// Needs m_conveyerTrack, so Init must have run first; the stored speed also applies to parts
    /// added later and to the material scroll.
    /// </summary>
    public void ChangeConveyerSpeed(float _customSpeed)
    {
        customConveyerSpeed = _customSpeed;
        for (int i = 0; i < m_conveyerTrack.Count; i++)
        {
            m_conveyerTrack[i].SetSpeedMultiplier(_customSpeed);
        }

        CheckConveyerMaterials();
    }

    public void RemoveConveyerPartFromTrack(Renderer _conveyerTrackToRemove)
    {
        var removedTrack = _conveyerTrackToRemove.transform.parent.GetComponentInChildren<ConveyerTrack>();
        // The removed track is reset to a multiplier of 1 so it no longer carries this conveyor's
        // custom speed.
        if (removedTrack != null)
            removedTrack.SetSpeedMultiplier(1f);
        m_conveyerTrack.Remove(removedTrack);
        m_conveyerRenderers.Remove(_conveyerTrackToRemove);

        if (_conveyerTrackToRemove == null)
            return;

        // A removed belt piece that still uses a conveyor texture is shown with the inactive
        // texture and stops scrolling.
        if (CheckIfMaterialConveyerTexture(_conveyerTrackToRemove.material))
        {
            _conveyerTrackToRemove.material.SetTexture("_MainTex", GameManager.m_instance.m_conveyerMaterialInActive.GetTexture("_MainTex"));
            _conveyerTrackToRemove.material.SetFloat("_MovementY", 0f);
        }

        if (removedTrack != null)
        {
            removedTrack.SetTrackActive(false);
            m_conveyerTrack.Remove(removedTrack);
        }

        m_conveyerRenderers.Remove(_conveyerTrackToRemove);
    }

    public void CheckConveyerMaterials()
    {
        // Only renderers whose texture currently matches the active or inactive conveyor texture
        // are changed; null renderers are skipped.
        if (m_conveyerRenderers == null)
            SetRenderers();

        Texture targetTexture = GameManager.m_instance.m_conveyerMaterialActive.GetTexture("_MainTex");
        Texture inactiveTexture = GameManager.m_instance.m_conveyerMaterialInActive.GetTexture("_MainTex");

        for (int i = 0; i < m_conveyerRenderers.Count; i++)
        {
            if (m_conveyerRenderers[i] == null)
                continue;

            Material _mat = m_conveyerRenderers[i].material;

            if (CheckIfMaterialConveyerTexture(_mat))
            {
                if (conveyerState == CONVEYER_STATE.RUNNING)
                {
                    _mat.SetTexture("_MainTex", targetTexture);
                }
                else
                {
                    _mat.SetTexture("_MainTex", inactiveTexture);
                }

                // A custom speed of 0 counts as 1: running with no custom speed gives -20, and
                // idle gives 0 at any speed.
                float moveSpeed = customConveyerSpeed == 0f ? 1f : customConveyerSpeed;
                _mat.SetFloat("_MovementY", targetConveyerSpeed * moveSpeed);
            }
        }
    }

    public static bool CheckIfMaterialConveyerTexture(Material _mat)
    {
        // Textures are compared by name, not by reference; a material with no _MainTex returns
        // false.
        string nameOfMaterial1 = GameManager.m_instance.m_conveyerMaterialActive.GetTexture("_MainTex").name;
        string nameOfMaterial2 = GameManager.m_instance.m_conveyerMaterialInActive.GetTexture("_MainTex").name;

        if (_mat.GetTexture("_MainTex") == null)
            return false;

        if (_mat.GetTexture("_MainTex").name != nameOfMaterial1 && _mat.GetTexture("_MainTex").name != nameOfMaterial2)
            return false;

        return true;
    }

    public void AddBoxesToSpawn(ManufacturingPart _part)
    {
        // Capacity conveyors only queue the part and refresh the counter.
        if (hasCapacity)
        {
            boxesToSpawnFromCapacity.Add(_part);
            RefreshCapacity();
            return;
        }

        var part = new BoxSpawn();
        part.m_manufacturingPart = _part;
        part.count = 1;
        // Lowering the spawned count lets Update spawn one more box: with allBoxesCount 5 and 5
        // boxes spawned, the count becomes 4 and one more box spawns.
        boxesSpawnedCount--;        
        boxesToSpawn.Add(part);
        // On an ordered conveyor the new entry gets its own count, so the sequence reaches it once.
        if (spawningOrder != null && spawningOrder.Count != 0)
        {
            spawningOrder.Add(1);
        }
    }

    public CONVEYER_STATE ReturnConveyerState()
    {
        return conveyerState;
    }
    private void SetRenderers()
    {
        // Reading .material gives each renderer its own material instance, so texture and scroll
        // changes affect only this conveyor.
        Renderer[] renderers = m_baseConveyerTrack.GetComponentsInChildren<Renderer>();
        if (m_conveyerRenderers == null)
        {
            m_conveyerRenderers = new List<Renderer>();
        }

        Texture targetTexture = GameManager.m_instance.m_conveyerMaterialActive.GetTexture("_MainTex");
        Texture inactiveTexture = GameManager.m_instance.m_conveyerMaterialInActive.GetTexture("_MainTex");

        for (int i = 0; i < renderers.Length; i++)
        {
            if (CheckIfMaterialConveyerTexture(renderers[i].material))
            {
                m_conveyerRenderers.Add(renderers[i]);
            }
        }
    }

    private void StartTracks()
    {
        for (int i = 0; i < m_conveyerTrack.Count; i++)
        {
            m_conveyerTrack[i].SetTrackActive(true);
        }
    }

    private void StopTracks()
    {
        for (int i = 0; i < m_conveyerTrack.Count; i++)
        {
            m_conveyerTrack[i].SetTrackActive(false);
        }
    }

    private int ReturnBoxIndex()
    {
        // In ordered mode the front entry is used until it is removed.
        if (isSpawningInOrder)
            return 0;

        if (!isSpawningInOrder)
        {
            if (spawningOrder == null || spawningOrder.Count == 0)
            {
                // Without counts the pick is uniform over the current entries; Random.Range with
                // ints excludes the upper bound.
                return Random.Range(0, boxesToSpawn.Count);
            }
        }

        // spawningOrder holds a count per entry: each entry's index is returned that many times in
        // a row, then the next entry's, wrapping to 0 after the last one.
        if (sequenceElementSpawnedCount < spawningOrder[Mathf.Clamp(currentIndexSequence, 0, boxesToSpawn.Count - 1)] - 1)
        {
            sequenceElementSpawnedCount++;
            return Mathf.Clamp(currentIndexSequence, 0, boxesToSpawn.Count - 1);
        }

        // currentIndexSequence is on the last entry, so the sequence starts over at entry 0.
        if (!(currentIndexSequence < boxesToSpawn.Count - 1))
        {
            sequenceElementSpawnedCount = 0;
            currentIndexSequence = 0;
            return currentIndexSequence;
        }
        currentIndexSequence++;
        sequenceElementSpawnedCount = 0;
        return currentIndexSequence;

    }

    private void SpawnCustomBoxes()
    {
        // Custom boxes use the same distance rule but are not counted in boxesSpawnedCount and
        // take nothing from boxesToSpawn.
        if (m_lastSpawnedBox == null)
        {
            var boxSpawn = Instantiate(customBox);
            boxSpawn.SetSpawnedByConveyer(this);
            m_lastSpawnedBox = boxSpawn.transform;
            m_lastSpawnedBox.transform.position = m_boxSpawnPoint.position;
        }

        CheckIfEnoughDistance();
    }

    private void RefreshCapacity()
    {
        if (capacityShow != null)
            capacityShow.text = boxesToSpawnFromCapacity.Count.ToString();
    }

    private void CheckIfEnoughDistance()
    {
        if (m_lastSpawnedBox == null)
        {
            return;
        }

        // Until the last box is far enough away, m_lastSpawnedBox stays set and no new box spawns.
        if (Vector3.Distance(m_lastSpawnedBox.position, m_boxSpawnPoint.position) < lastBoxDistanceToSpawnNew)
        {
            return;
        }

        m_lastSpawnedBox = null;
    }

    private void InstantiateBox(ManufacturingPart _box)
    {
        var boxSpawn = Instantiate(_box);
        boxSpawn.SetSpawnedByConveyer(this);
        m_lastSpawnedBox = boxSpawn.transform;
        m_lastSpawnedBox.transform.position = m_boxSpawnPoint.position;
        boxesSpawnedCount++;
    }

    private void Update()
    {
        if (conveyerState == CONVEYER_STATE.RUNNING)
        {
            // Returning before the countdown means the delay does not run down while the capacity
            // queue is empty.
            if (hasCapacity && boxesToSpawnFromCapacity.Count == 0)
                return;

            if (currentDelayTime > 0)
            {
                currentDelayTime -= Time.deltaTime;
                if (currentDelayTime <= 0f)
                {
                    currentDelayTime = 0f;
                }
            }

            // A custom box takes priority; the tutorial flag and the delay block only the normal
            // spawn path, not custom boxes.
            if (customBox == null && !isOnTutorial && currentDelayTime == 0f)
            {
                if (m_lastSpawnedBox == null)
                {
                    if (hasCapacity)
                    {
                        // Capacity boxes leave in the order they were queued; the early return
                        // skips the distance check for this frame.
                        InstantiateBox(boxesToSpawnFromCapacity[0]);
                        boxesToSpawnFromCapacity.RemoveAt(0);
                        if (capacityShow != null)
                            capacityShow.text = boxesToSpawnFromCapacity.Count.ToString();
                        return;
                    }

                    if (boxesSpawnedCount < allBoxesCount && m_boxSpawnPoint != null)
                    {
                        var boxSpawnIndex = ReturnBoxIndex();
                        // The count is decreased before spawning. Removing an entry shifts the
                        // later indices, so its spawningOrder count is removed with it.
                        boxesToSpawn[boxSpawnIndex].count--;

                        InstantiateBox(boxesToSpawn[boxSpawnIndex].m_manufacturingPart);

                        if (boxesToSpawn[boxSpawnIndex].count == 0)
                        {
                            boxesToSpawn.RemoveAt(boxSpawnIndex);
                            // The sequence goes on with the entry that moved into this index, or
                            // wraps to 0 after the last one.
                            if (spawningOrder != null && boxSpawnIndex < spawningOrder.Count)
                            {
                                spawningOrder.RemoveAt(boxSpawnIndex);
                                sequenceElementSpawnedCount = -1;
                                if (currentIndexSequence >= boxesToSpawn.Count)
                                    currentIndexSequence = 0;
                            }
                        }
                    }
                }
                // Runs every frame while the spawn point is blocked, so m_lastSpawnedBox is
                // cleared as soon as the box has moved far enough.
                CheckIfEnoughDistance();
            }else
            {
                if (customBox != null)
                {
                    SpawnCustomBoxes();
                }
            }

            
        }
    }


    /// <summary>
    /// If triggered box should be deleted and added new one in capacity
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // The shred sound plays for every collider; the cases are then tried in order: capacity
        // box, box on the Box layer, player, and finally a pullable respawn.
        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CAPACITY_FILL_SOUND);

        var boxCapacity = other.gameObject.GetComponent<ICapacityBox>();
        GameObject deleteThis = other.gameObject;
        if (boxCapacity == null && other.transform.parent != null)
        {
            // A capacity box can sit on the collider's parent, in which case the parent object is
            // the one destroyed.
            boxCapacity = other.transform.parent.GetComponent<ICapacityBox>();
            deleteThis = other.transform.parent.gameObject;
        }

        if (boxCapacity != null)
        {
            // GetCapacity is read on every pass, and SetEmpty is called only after all parts are
            // queued.
            for (int i = 0; i < boxCapacity.GetCapacity(); i++)
            {
                boxesToSpawnFromCapacity.Add(boxCapacity.GetBoxToSpawn());
            }

            boxCapacity.SetEmpty();

            RefreshCapacity();

            Destroy(deleteThis);
            return;
        }
        if (other.gameObject.layer == LayerMask.NameToLayer("Box"))
        {
            if (other.transform.parent == null)
                return;

            LiftableBox _box = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);
            if (_box != null)
            {
                var _tempBox = _box.ReturnManufacturingPart();

                // A box without a part is destroyed and nothing is queued.
                if (_tempBox == null)
                {
                    Destroy(_box.gameObject);
                    return;
                }

                // The part is replaced by the entry GameManager holds for the same boxID; if none
                // exists, the box is still destroyed without being queued.
                _tempBox = GameManager.GetManufBoxById(_tempBox.boxID);
                if(_tempBox != null)
                {
                    boxesToSpawnFromCapacity.Add(_tempBox);
                    RefreshCapacity();
                }

                Destroy(_box.gameObject);
                return;
            }
        }

        // Only when TryKillPlayer returns true is the killed player matched against the player
        // list.
        if (RespawnZone.TryKillPlayer(other.gameObject))
        {
            foreach (var player in PlayerManager.ReturnPlayers())
            {
                if (player.gameObject == other.gameObject)
                {
                    // Each killed player adds three of its burgerBoxPrefab to the queue.
                    for (int i = 0; i < 3; i++)
                    {
                        boxesToSpawnFromCapacity.Add(player.burgerBoxPrefab);
                    }
                    RefreshCapacity();

                    IAchievement achievement = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.GOURMET_GOODS);
                    achievement?.HandleStats();
                }
            }

            return;
        }
        
        RespawnZone.TryRespawnPullable(other.gameObject);
    }
}
