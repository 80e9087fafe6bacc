/*
 * Spawns configured groups of prefabs in timed order and later removes them. StartSpawn resets the
 * schedule, and Update spawns one entry once the time since StartSpawn exceeds that entry's
 * delayToSpawn, stopping after the last entry. Each spawned object is added to a static list,
 * which DespawnSpawnedObj destroys after first respawning the listed pullable and pushable
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsSpawner : MonoBehaviour
{
    //--- STRUCTS
    [System.Serializable]
    public struct ObjectToSpawn
    {
        public GameObject[] objectsToSpawn;
        public Transform[] objectToSpawnPoint;
        public float delayToSpawn;

        /// <summary>
        /// Prefab i is placed at point i, so objectToSpawnPoint needs at least as many entries as
        /// objectsToSpawn.
        /// </summary>
        public void SpawnObject()
        {
            for (int i = 0; i < objectsToSpawn.Length; i++)
            {
                var _obj = Instantiate(objectsToSpawn[i]);
                _obj.transform.position = objectToSpawnPoint[i].position;
                _obj.transform.rotation = objectToSpawnPoint[i].rotation;
                spawnedObjects.Add(_obj);
            }
        }
    }

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    private ObjectToSpawn[] objectsToSpawn;

    [SerializeField]
    private GameObject despawnEffect;

    [SerializeField]
    private PullableObject[] pullablesToRespawn;

    [SerializeField]
    private PushableObject[] pushablesToRespawn;

    //------------------------------ STATIC FIELDS ------------------------------//
    private static List<GameObject> spawnedObjects;

    //------------------------------ NF FIELDS ------------------------------//
    private bool isSpawning;
    private int delayIndex;
    private float delayDelta;

    private void Start()
    {
        // The list is static and shared by all spawners, and each spawner's Start replaces it with
        // an empty one.
        spawnedObjects = new List<GameObject>();
    }

    public void StartSpawn()
    {
        delayIndex = 0;
        delayDelta = 0f;
        isSpawning = true;
    }

    public void DespawnSpawnedObj()
    {
        RespawnFillers();
        foreach (var _spawnedObj in spawnedObjects)
        {
            // Each destroyed object leaves a despawn effect at the position it had.
            var _effect = Instantiate(despawnEffect);
            _effect.transform.position = _spawnedObj.transform.position;
            Destroy(_spawnedObj);
        }
        spawnedObjects.Clear();
    }

    private void RespawnFillers()
    {
        for (int i = 0; i < pullablesToRespawn.Length; i++)
        {
            pullablesToRespawn[i].interactableObject.Respawn();
        }

        for (int i = 0; i < pushablesToRespawn.Length; i++)
        {
            pushablesToRespawn[i].ReturnInteractable().Respawn();
        }
    }

    private void Update()
    {
        if (!isSpawning) return;

        delayDelta += Time.deltaTime;

        // delayDelta is not reset between entries, so each delay is measured from StartSpawn.
        // Delays of 1 and 3 spawn the entries after 1 and 3 seconds, not 1 and 4. At most one
        // entry spawns per frame.
        if(delayDelta > objectsToSpawn[delayIndex].delayToSpawn)
        {
            objectsToSpawn[delayIndex].SpawnObject();

            if (delayIndex == objectsToSpawn.Length - 1)
            {
                isSpawning = false;
                return;
            }

            delayIndex++;
        }
    }
}
