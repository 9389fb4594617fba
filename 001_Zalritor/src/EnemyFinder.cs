/*
 * Every findDelay seconds, scans all objects tagged Enemy and stores the one nearest the main
 * camera in a static field that any code can read, logging each change.
 */
using UnityEngine;

public class EnemyFinder : MonoBehaviour
{
    public static GameObject closestEnemy;
    public float findDelay = 0.25f;

    GameObject[] enemies;
    Camera cam;

    void Start()
    {
        cam = Camera.main;
        InvokeRepeating("findClosestEnemy", 0, findDelay);
    }

    public void findClosestEnemy()
    {
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        float distSqr = float.MaxValue;
        Vector3 pos = cam.transform.position;
        // Because the search starts from the previous result, finding no tagged enemies keeps the
        // old value instead of clearing it.
        GameObject closestNow = closestEnemy;
        foreach (GameObject go in enemies)
        {
            float tempdSqr = Vector3.SqrMagnitude(go.transform.position - pos);
            // Strict less-than keeps the first one found among equally close enemies.
            if (tempdSqr < distSqr)
            {
                closestNow = go;
                distSqr = tempdSqr;
            }
        }
        if (closestNow != closestEnemy)
        {
            closestEnemy = closestNow;
            print("NEW Closest Enemy = " + closestEnemy);
        }
    }
}
