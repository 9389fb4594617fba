/*
 * Spawns spawnPrefab at this object's last position and rotation when it is destroyed, including
 * when its scene unloads.
 */
using UnityEngine;

public class SpawnOnDestroy : MonoBehaviour {

    public GameObject spawnPrefab;

    private void OnDestroy()
    {
        print("SpawnOnDestroy: " + spawnPrefab);
        Instantiate(spawnPrefab, transform.position, transform.rotation);
    }
}
