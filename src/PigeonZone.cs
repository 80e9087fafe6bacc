/*
 * Turns its child transforms into perch points, binds pigeons to them in order, and gives the
 * pigeons up when the player enters its trigger. It stays registered with the zone manager as
 * available until it is full or while the player stands inside it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PigeonZone : MonoBehaviour
{
    private const string FLY_AWAY_SOUND = "pigeonFlyAway";

    [SerializeField] private PigeonZonesManager zoneManager;
    private List<Pigeon> pigeonsBinded;
    private Vector3[] pigeonPoints;

    private void Awake()
    {
        pigeonsBinded = new List<Pigeon>();
        pigeonPoints = new Vector3[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            pigeonPoints[i] = transform.GetChild(i).position;
            transform.GetChild(i).gameObject.SetActive(false);
        }

        zoneManager.AddAvailableZone(this);
    }

    public void AddPigeon(Pigeon _pigeon)
    {
        pigeonsBinded.Add(_pigeon);
        // The newest pigeon gets the perch at its list index, so perches fill in child order. When
        // all are taken, the zone leaves the pool.
        pigeonsBinded[pigeonsBinded.Count - 1].SetTarget(pigeonPoints[pigeonsBinded.Count - 1]);
        if (pigeonsBinded.Count == pigeonPoints.Length) zoneManager.RemoveAvailableZone(this);
    }

    private void PigeonsFlyAway()
    {
        for (int i = 0; i < pigeonsBinded.Count; i++)
        {
            zoneManager.GetPigeonZone().AddPigeon(pigeonsBinded[i]);
        }

        if (pigeonsBinded.Count != 0) FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + FLY_AWAY_SOUND);
        pigeonsBinded.Clear();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Leaving the pool first means PigeonsFlyAway can't send the scattering pigeons back
            // to this zone.
            zoneManager.RemoveAvailableZone(this);
            PigeonsFlyAway();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            zoneManager.AddAvailableZone(this);
        }
    }
}
