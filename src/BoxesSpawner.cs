/*
 * Spawns one copy of the box prefab at each spawn point, turned by a random yaw of up to 90
 * degrees either way.
 */
using UnityEngine;

public class BoxesSpawner : MonoBehaviour
{
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private ManufacturingPart boxToSpawn;

    public void SpawnBoxes()
    {
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            Component box = Instantiate(boxToSpawn);
            box.transform.position = spawnPoints[i].position;
            box.transform.rotation = spawnPoints[i].rotation * Quaternion.Euler(0, Random.Range(-90f, 90f), 0);
        }
    }
}
