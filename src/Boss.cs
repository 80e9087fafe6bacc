/*
 * Boss controller that keeps a list of running ActionSequence components and advances each of them
 * every unpaused frame, dropping a sequence once it reports finished. Public methods queue
 * sequences (stage conveyor appearance, pre-attack, random laser attack, leaving the stage), spawn
 * boxes and take hits. Each hit lowers a per-stage health of 2 and raises a running damage count
 * that drives the smoke particle rate and BossPhysics' damage blend. On stage index 2 a hit that
 * brings health to zero ends the whole level through BossLevelMgr.
 */
using System.Collections.Generic;
using UnityEngine;

public class Boss : MonoBehaviour
{
    const string BOSS_HIT_SOUND = "bossHit";

    [SerializeField] ParticleSystem explosionEffect;
    public enum BOSS_STATE
    {
        DEFENSIVE = 0, OFFENSIVE
    }

    public BOSS_STATE state = BOSS_STATE.DEFENSIVE;
    public bool canSpawnBox;

    [SerializeField] ManufacturingPart boxesToSpawn;
    [SerializeField] ManufacturingPart boxesToSpawnExtra;
    [SerializeField] Transform[] boxesSpawnPoints;
    [SerializeField] BossPhysics bossPhysics;
    /// <summary>
    /// Serialized so a starting damage can be set; Awake pushes it to the particles and the
    /// animator.
    /// </summary>
    [SerializeField] int damageTaken = 0;
    [SerializeField] ParticleSystem[] damageParticles;
    /// <summary>
    /// EmissionModule is a struct handle onto its particle system, so writing through these stored
    /// copies still changes the real emitters.
    /// </summary>
    ParticleSystem.EmissionModule[] damageParticlesEmissionModules;
    /// <summary>
    /// Hits left in the current stage; NextBossStage sets it back to 2.
    /// </summary>
    int health;
    [SerializeField] BossLevelMgr levelMgr;

    [Header("SEQUENCE ON THE BOXES SPAWN")]
    [SerializeField]
    ActionSequence boxesSpawnSequence;

    [Header("SEQUENCE ON THE CONVEYOR APPEAR")]
    [SerializeField]
    ActionSequence[] conveyorAppearSequence;

    [Header("SEQUENCE BEFORE ATTACK")]
    [SerializeField]
    ActionSequence attackSequence;

    [Header("LEAVE STAGE")]
    [SerializeField]
    ActionSequence leaveStageAction;

    [Header("ATTACK SEQUENCES")]
    [SerializeField]
    ActionSequence[] laserTurretAttack;

    List<ActionSequence> currentActionSequences;
    /// <summary>
    /// Index into conveyorAppearSequence; ConveyorAppear goes out of range once it passes that
    /// array's end.
    /// </summary>
    int currentBossStage = 0;

    List<ManufacturingPart> extraBoxesSpawned;

    private void Awake()
    {
        health = 2;
        canSpawnBox = true;
        state = BOSS_STATE.DEFENSIVE;
        extraBoxesSpawned = new List<ManufacturingPart>();
        currentActionSequences = new List<ActionSequence>();
        damageParticlesEmissionModules = new ParticleSystem.EmissionModule[damageParticles.Length];
        for(int _emissionModuleIndex = 0; _emissionModuleIndex < damageParticles.Length; _emissionModuleIndex++)
        {
            damageParticlesEmissionModules[_emissionModuleIndex] = damageParticles[_emissionModuleIndex].emission;
            damageParticlesEmissionModules[_emissionModuleIndex].rateOverTime = 0f;
        }
        DamageParticlesRefresh();
        // Dividing by 6 maps six hits to 1, e.g. 3 hits gives 0.5.
        bossPhysics.ApplyDamage(damageTaken / 6f);

    }

    public void NextBossStage()
    {
        currentBossStage++;
        health = 2;
    }

    public void ConveyorAppear()
    {
        currentActionSequences.Add(conveyorAppearSequence[currentBossStage]);
    }

    public void SpawnBoxes()
    {
        // Once the boss has taken any damage, it patrols while boxes spawn.
        if(damageTaken >= 1)
        {
            bossPhysics.SetOnPatrool(true);
        }

        //Extra behaviour for LAG LEVEL
        if (!canSpawnBox)
            return;

        ManufacturingPart _instMft = Instantiate(boxesToSpawn);
        _instMft.transform.position = boxesSpawnPoints[0].position;
        _instMft.transform.rotation = boxesSpawnPoints[0].rotation;
        // Only the extra box is tracked, so DestroyExtraBoxes leaves the main box alone; a second
        // spawn point is needed whenever an extra prefab is set.
        if(boxesToSpawnExtra != null)
        {
            _instMft = Instantiate(boxesToSpawnExtra);
            _instMft.transform.position = boxesSpawnPoints[1].position;
            _instMft.transform.rotation = boxesSpawnPoints[1].rotation;
            extraBoxesSpawned.Add(_instMft);
        }
    }

    public void GetDamage(Vector3 _contactPosition)
    {
        explosionEffect.transform.position = _contactPosition;
        CameraController.m_instance.Shake();
        explosionEffect.Play();
        bossPhysics.SetDmgAnimation();
        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BOSS_HIT_SOUND);
        health--;
        damageTaken++;
        // On stage index 2 the fatal hit returns here, skipping the state change, particle and
        // animator updates below.
        if (health == 0)
        {
            if (GameManager.ReturnCurrentStageIndex() == 2)
            {
                //loadout boss level
                BossLevelMgr.LoadOutBossLevel();

                //Avsluta boss
                return;
            }
        }

        canSpawnBox = true;


        // With health left the boss prepares to attack; at zero it leaves the stage, and
        // NextBossStage restores health for the next stage.
        if(health > 0)
        {
            PrepForAttack();
        }
        else
        {
            AddActionSequence(leaveStageAction);
        }
        DamageParticlesRefresh();
        bossPhysics.ApplyDamage(damageTaken / 6f);
    }

    public void SetState(BOSS_STATE _state)
    {
        state = _state;
    }

    public void DestroyExtraBoxes()
    {
        // Walking backwards lets entries be removed without skipping any.
        for(int i = extraBoxesSpawned.Count - 1; i >= 0; i--)
        {
            extraBoxesSpawned[i].Die(false, true);
            extraBoxesSpawned.Remove(extraBoxesSpawned[i]);
        }
    }
    public void PrepForAttack()
    {
        AddActionSequence(attackSequence);
        state = BOSS_STATE.OFFENSIVE;
    }

    public void AttackRandom()
    {
        // Like ConveyorAppear and RespawnBoxes this adds without the duplicate check that
        // AddActionSequence makes.
        currentActionSequences.Add(laserTurretAttack[Random.Range(0, laserTurretAttack.Length)]);
    }

    public void AddActionSequence(ActionSequence _seq)
    {
        // Covers calls that arrive before Awake has created the list.
        if(currentActionSequences == null)
        {
            currentActionSequences = new List<ActionSequence>();
        }
        if(!currentActionSequences.Contains(_seq))
        {
            currentActionSequences.Add(_seq);
        }
    }    

    void DamageParticlesRefresh()
    {
        for(int _ptcEfx = 0; _ptcEfx < damageParticlesEmissionModules.Length; _ptcEfx++)
        {
            // The rate rises by 50 per nine hits, e.g. 3 hits gives about 16.7 particles per
            // second; it is not capped.
            damageParticlesEmissionModules[_ptcEfx].rateOverTime = 50f * (damageTaken / 9f);
        }
    }

    void RespawnBoxes()
    {
        currentActionSequences.Add(boxesSpawnSequence);
    }

    void UpdateCurrentSequences()
    {
        for(int _actionSeqIndex = 0; _actionSeqIndex < currentActionSequences.Count; _actionSeqIndex++)
        {
            bool _isFinished;
            currentActionSequences[_actionSeqIndex].UpdateSequence(out _isFinished);
            if(_isFinished)
            {
                currentActionSequences.Remove(currentActionSequences[_actionSeqIndex]);
                // Stepping the index back after a removal keeps the following sequence from being
                // skipped this frame.
                _actionSeqIndex--;
            }

        }
    }

    private void Update()
    {
        // Sequence timers advance only here, so they freeze while a dialog is open or the level is
        // paused.
        if(Dialog.isDialogEnabled || GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED)
        {
            return;
        }

        UpdateCurrentSequences();
    }
}
