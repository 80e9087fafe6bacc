/*
 * Applies impulses on every physics step to the player and object rigidbodies inside its triggers.
 * Their strength ramps between 0 and 1 over two seconds when the field is switched on or off, and
 * particle emission scales with it. The trigger callbacks keep two lists, one for players and one
 * for everything else. FixedUpdate pushes each list with its own multiplier and then drops dead
 * players. In constant mode the push follows the configured force vector; otherwise bodies on the
 * +x side are pulled toward the field's position and the rest are pushed along the force.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class ForceField : MonoBehaviour
{
    const float MAGNITUDE_TRESHOLD = 120f;
    const float ENABLE_DURATION = 2f;
    [SerializeField] private Vector3 force;


    [SerializeField] private bool isForceFieldActive;
    [SerializeField] private ParticleSystem[] particle;


    [SerializeField] private bool isConstantForce;
    public bool IsConstantForce
    {
        get { return isConstantForce; }
    }


    /// <summary>
    /// Each particle system's emission rate as set in the inspector, read once at Start. The ramp
    /// multiplies it by the current strength, so emission is 0 at strength 0 and full at strength
    /// 1.
    /// </summary>
    private float[] particleEmissionMaxValues;
    private ParticleSystem.EmissionModule[] particleEmissions;


    private List<Rigidbody> affectedPlayersRbs;
    private List<Rigidbody> affectedObjects;

    private bool isForceGoingActive;
    private float forceStrengthCurrent;
    public float CurrentForce
    {
        get { return forceStrengthCurrent; }
    }
    private float forceModeTarget;
    private float forceStrengthDelta;
    public bool IsActive
    {
        get { return isForceFieldActive; }
    }

    // Start is called before the first frame update
    void Start()
    {
        affectedObjects = new List<Rigidbody>();
        affectedPlayersRbs = new List<Rigidbody>();

        particleEmissions = new ParticleSystem.EmissionModule[particle.Length];
        particleEmissionMaxValues = new float[particle.Length];

        if (isForceFieldActive)
        {
            SetForceFieldActive(true);
        }

        for (int i = 0; i < particle.Length; i++)
        {
            particleEmissionMaxValues[i] = particle[i].emission.rateOverTime.constant;
            particleEmissions[i] = particle[i].emission;
            particleEmissions[i].rateOverTime = 0f;
            particle[i].Play();
        }
        

    }


    /// <summary>
    /// Switching on marks the field active at once. Switching off leaves IsActive true until Update
    /// has ramped the strength down to 0.
    /// </summary>
    public void SetForceFieldActive(bool _state)
    {
        if (_state)
        {
            forceStrengthDelta = 1f;
            forceModeTarget = 1f;
            isForceFieldActive = true;
        }
        else
        {
            forceModeTarget = 0f;
            forceStrengthDelta = -1f;
        }
        isForceGoingActive = true;
    }


    void SetParticlesEmissions()
    {
        for (int i = 0; i < particleEmissions.Length; i++)
        {
            particleEmissions[i].rateOverTime = particleEmissionMaxValues[i] * forceStrengthCurrent;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isForceGoingActive)
        {
            // Each frame adds deltaTime / 2 times the direction, so going from 0 to 1 takes 2
            // seconds. Clamp01 makes the value land exactly on the 0 or 1 target, which the
            // comparison below relies on.
            forceStrengthCurrent = Mathf.Clamp01(forceStrengthCurrent + Time.deltaTime / ENABLE_DURATION * forceStrengthDelta);
            SetParticlesEmissions();
            if (forceStrengthCurrent == forceModeTarget)
            {
                isForceGoingActive = false;
                if (forceModeTarget == 0f)
                {
                    isForceFieldActive = false;
                }
            }
        }
    }

    /// <summary>
    /// Kinematic bodies are skipped. The caller passes a multiplier of 25 for players and 6 for
    /// objects, but the plain push branch at the end uses the force without any multiplier.
    /// </summary>
    private void ApplyForcesForArray(List<Rigidbody> _array, float _forceMultiplier)
    {
        for (int i = 0; i < _array.Count; i++)
        {
            if(_array[i] == null)
            {
                _array.RemoveAt(i);
                continue;
            }

            if (_array[i].isKinematic)
            {
                continue;
            }

            if (isConstantForce)
            {
                // dot compares the force direction with the body's current motion. A body at rest
                // has a zero normalized velocity, so dot is 0 and the factor is 1.05; a body
                // already moving along the force gets 1.05 - 1 = 0.05, and one moving against it
                // gets 2.05. Above speed 4, every axis is also damped by 2% per step.
                float dot = Vector3.Dot(force.normalized, _array[i].velocity.normalized);
                _array[i].AddForce(force * forceStrengthCurrent * _forceMultiplier * (1.05f - dot), ForceMode.Impulse);
                if(_array[i].velocity.magnitude > 4f)
                {
                    _array[i].velocity = new Vector3(_array[i].velocity.x * .98f, _array[i].velocity.y * .98f, _array[i].velocity.z * .98f);
                }
                continue;
            }
            if (transform.position.x < _array[i].position.x)
            {
                // Falloff on squared distance is 1 - sqrDist / 120, clamped to 0..1. At 6 units
                // sqrDist is 36, which gives 0.7; beyond about 10.95 units (the square root of
                // 120) it is 0. The pull applies only to bodies slower than 4.
                float magnitude = 1 - Mathf.Clamp01(Vector3.SqrMagnitude(transform.position - _array[i].position) / MAGNITUDE_TRESHOLD);
                if (_array[i].velocity.magnitude < 4f)
                {
                    _array[i].AddForce((transform.position - _array[i].position).normalized * forceStrengthCurrent * magnitude * _forceMultiplier, ForceMode.Impulse);
                }
            }
            else
            {
                _array[i].AddForce(force * forceStrengthCurrent, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Removes a player's rigidbody once that player is in the Dead state, so dead bodies stop
    /// being pushed while they are still inside the trigger.
    /// </summary>
    void CheckIfPlayerAffected()
    {
        for (int i = 0; i < affectedPlayersRbs.Count; i++)
        {
            Player[] array = PlayerManager.ReturnPlayers();
            for (int j = 0; j < array.Length; j++)
            {
                if (affectedPlayersRbs[i] == array[j].m_rigidBody)
                {
                    if(array[j].GetPlayerState() == Player.PLAYER_STATE.Dead)
                    {
                        affectedPlayersRbs.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
    private void FixedUpdate()
    {
        // A paused level or an open dialog suspends every push, and the dead-player cleanup with
        // it.
        if (GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED || Dialog.isDialogEnabled)
        {
            return;
        }
        ApplyForcesForArray(affectedPlayersRbs, 25f);
        ApplyForcesForArray(affectedObjects, 6f);
        CheckIfPlayerAffected();
    }

    /// <summary>
    /// Player-layer colliders are tracked by their own Rigidbody and Box-layer colliders by their
    /// parent's, so a Box collider needs a parent. All other colliders use their own. Duplicate
    /// entries are refused.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        Rigidbody rb = null;
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            rb = other.GetComponent<Rigidbody>();
            if (rb == null)
            {
                return;
            }
            if (affectedPlayersRbs.Contains(rb))
            {
                return;
            }
            affectedPlayersRbs.Add(rb);
            return;
            
        }

        if(other.gameObject.layer == LayerMask.NameToLayer("Box"))
        {
            rb = other.transform.parent.GetComponent<Rigidbody>();
        }
        else
        {
            rb = other.GetComponent<Rigidbody>();
        }
        if (rb == null || affectedObjects.Contains(rb))
        {
            return;
        }

        affectedObjects.Add(rb);
    }

    /// <summary>
    /// Uses the same lookup as OnTriggerEnter, so the rigidbody removed here is the one that was
    /// added there.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        Rigidbody rb = null;

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            rb = other.GetComponent<Rigidbody>();
            
            if (rb == null)
            {
                return;
            }

            if (!affectedPlayersRbs.Contains(rb))
            {
                return;
            }
            affectedPlayersRbs.Remove(rb);
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Box"))
        {
            rb = other.transform.parent.GetComponent<Rigidbody>();
        }
        else
        {
            rb = other.GetComponent<Rigidbody>();
        }
        if (rb == null || !affectedObjects.Contains(rb))
        {
            return;
        }

        affectedObjects.Remove(rb);
    }
}
