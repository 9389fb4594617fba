/*
 * Spins the object about its local Y axis at speed degrees per second, starting from a random
 * heading.
 */
using UnityEngine;

public class SwarmCenter : MonoBehaviour
{
    public float speed;

    void Start()
    {
        transform.Rotate(new Vector3(0, Random.Range(0f, 360f), 0)); // offsets initial rotation so it is not copied too closely to other copies.
    }

    // Update is called once per frame
    void Update()
    {
        // Scaling by Time.deltaTime makes speed frame-rate independent, so a speed of 60 turns one
        // full circle in six seconds.
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0));
    }
}
