/*
 * Powers an electrified pad on and off. Each switch toggles its spark effects, its own and child
 * colliders, and every conveyor track recorded on the pad, and it plays an on or off sound on
 * every call after the first one from Start. While the pad is live, it kills movable players who
 * enter its triggers. Any ConveyerTrack whose root enters is recorded, and is started at once if
 * power is on; when the track leaves, it is stopped and dropped. conveyerPartsAssigned is the
 * state the trigger callbacks share with SetElectricityActive.
 */
using FMODUnity;
using UnityEngine;
using System.Collections.Generic;

public class ElectricityPlatform : MonoBehaviour
{
    private const string SET_ACTIVE_SOUND = "electricityOn";
    private const string SET_OFF_SOUND = "electricityOff";
    private const string PAD_ON_SOUND = "electricityAvtivate";
    private const string PLAYER_ZAP = "playerElectricityZap";

    [SerializeField] private ParticleSystem[] sparksFxs;
    [SerializeField] private bool isActiveFromStart;
    private Collider[] triggers;

    private List<ConveyerTrack> conveyerPartsAssigned;

    private bool isPlatformEnabled;
    /// <summary>
    /// True only for the first SetElectricityActive call, which is the one from Start. That keeps
    /// the first call silent and stops it from scheduling the turn-on event.
    /// </summary>
    private bool firstTimeActivate;

    [Header("PARTY MODE USE")]
    [SerializeField] private bool automaticallyTurnOn;
    [SerializeField] private float delayToTurnOn;
    [SerializeField] private UnityEngine.Events.UnityEvent eventOnTurnOn;

    private void Start()
    {
        conveyerPartsAssigned = new List<ConveyerTrack>();
        firstTimeActivate = true;

        SetElectricityActive(isActiveFromStart);
        triggers = GetComponentsInChildren<Collider>();

    }

    public void SetElectricityActive(bool _state)
    {
        SetSparksActive(_state);

        isPlatformEnabled = _state;
        SetCollidersEnabled(isPlatformEnabled);

        if (!firstTimeActivate)
        {
            // Powering up plays the on sound only when isActiveFromStart is false. Every other
            // call, including a power-up of a pad flagged active from start, plays the off sound.
            if(isPlatformEnabled && !isActiveFromStart)
            {
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SET_ACTIVE_SOUND);
            }
            else
            {
                RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SET_OFF_SOUND);
            }

            // Switching off with automaticallyTurnOn set passes eventOnTurnOn to ActionAfterTime
            // with delayToTurnOn. The inspector-wired event then fires later without any other
            // caller.
            if(!isPlatformEnabled && automaticallyTurnOn && eventOnTurnOn != null)
            {
                ActionAfterTime.InitAction(delayToTurnOn, () =>
                {

                    eventOnTurnOn.Invoke();
                });
            }
        }


        firstTimeActivate = false;

        if (conveyerPartsAssigned == null)
        {
            return;
        }

        for (int i = 0; i < conveyerPartsAssigned.Count; i++)
        {
            if(conveyerPartsAssigned[i] == null)
            {
                // Destroyed tracks are pruned in place. The i-- keeps the index on the element
                // that shifted into the removed slot, so that element is not skipped.
                conveyerPartsAssigned.RemoveAt(i);
                i--;
                continue;
            }

            if (_state)
            {
                conveyerPartsAssigned[i].AddRigidbody();
            }
            else
            {
                conveyerPartsAssigned[i].ClearRigidbody();
            }
            conveyerPartsAssigned[i].SetTrackActive(_state);
        }

    }

    private void SetCollidersEnabled(bool _state)
    {
        if (triggers == null)
        {
            return;
        }

        for (int i = 0; i < triggers.Length; i++)
        {
            triggers[i].enabled = _state;
        }
    }


    private void SetSparksActive(bool _state)
    {
        for (int i = 0; i < sparksFxs.Length; i++)
        {
            if(sparksFxs[i] == null)
            {
                continue;
            }
            if (_state)
            {
                sparksFxs[i].Play();
            }
            else
            {
                sparksFxs[i].Stop();
            }
        }
    }

    /// <summary>
    /// Returns true when the collider's root holds a PullableObject or PushableObject, and
    /// OnTriggerEnter then skips track registration. The exception is a PullableObject whose
    /// IsConveyorPart() is false: it yields false plus its interactable, so that object still
    /// reaches the ConveyerTrack lookup.
    /// </summary>
    private bool CheckIfConveyorPart( Collider _other, ref InteractableObject _interactable)
    {
        PullableObject isConveyorPart = _other.transform.root.GetComponentInChildren<PullableObject>();
        PushableObject isConveyorPartPushable = _other.transform.root.GetComponentInChildren<PushableObject>();

        if (isConveyorPart != null || isConveyorPartPushable != null)
        {
            if (isConveyorPart != null && !isConveyorPart.IsConveyorPart())
            {
                _interactable = isConveyorPart.interactableObject;
                return false;
            }
            else if (isConveyorPartPushable != null)
            {
                _interactable = isConveyorPartPushable.ReturnInteractable();
            }

            return true;
        }

        return false;
    }

    private void CheckIfPlayer(Collider _other)
    {
        if (isPlatformEnabled)
        {
            Player[] players = PlayerManager.ReturnPlayers();

            for (int i = 0; i < players.Length; i++)
            {
                // Compares the collider's own transform with each Player's transform, so a child
                // collider of a player never matches. Players with movement disabled are spared.
                if (_other.transform == players[i].transform && players[i].enablePlayerMovement)
                {
                    RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + PLAYER_ZAP);
                    players[i].Die();
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        //Check track part
        ConveyerTrack conveyerPart = other.transform.root.GetComponentInChildren<ConveyerTrack>();
        if (conveyerPart == null)
        {
            return;
        }
        if (conveyerPartsAssigned.Contains(conveyerPart))
        {
            conveyerPart.SetTrackActive(false);
            conveyerPart.ClearRigidbody();
            conveyerPartsAssigned.Remove(conveyerPart);
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        //Check player
        CheckIfPlayer(other);
        
        //Check track part
        InteractableObject interactable = null;
        if (CheckIfConveyorPart(other, ref interactable))
        {
            return;
        }
        //Check track part-end

        ConveyerTrack conveyerPart = other.transform.root.GetComponentInChildren<ConveyerTrack>();
        if (conveyerPart == null)
        {
            return;
        }
        if (conveyerPartsAssigned.Contains(conveyerPart))
        {
            return;
        }

        conveyerPartsAssigned.Add(conveyerPart);
        // The IsTrackStarted check stops an already-running track from replaying the activation
        // sound. A track that arrives while the pad is unpowered is only recorded here, and the
        // next SetElectricityActive(true) starts it.
        if (isPlatformEnabled && !conveyerPart.IsTrackStarted)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + PAD_ON_SOUND);
            conveyerPart.SetTrackActive(true);
            conveyerPart.AddRigidbody();
        }
    }
}
