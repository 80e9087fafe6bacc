/*
 * Keeps the pool of zones that still accept pigeons and picks one of them at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class PigeonZonesManager : MonoBehaviour
{
    private List<PigeonZone> availableZones;

    public PigeonZone GetPigeonZone()
    {
        return availableZones[Random.Range(0,availableZones.Count)];
    }

    public void AddAvailableZone(PigeonZone _zone)
    {
        // The list is created on first use because zones register from their own Awake, which may
        // run first.
        if (availableZones == null) availableZones = new List<PigeonZone>();
        if (!availableZones.Contains(_zone)) availableZones.Add(_zone);
    }

    public void RemoveAvailableZone(PigeonZone _zone)
    {
        if(availableZones == null) availableZones = new List<PigeonZone>();
        if (availableZones.Contains(_zone)) availableZones.Remove(_zone);
    }


}
