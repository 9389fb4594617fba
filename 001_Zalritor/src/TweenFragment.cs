/*
 * Moves the object from its start position onto TargetPos over roughly LerpTime seconds, and
 * follows the target if it moves.
 */
using UnityEngine;

public class TweenFragment : MonoBehaviour
{
    public Transform TargetPos;
    public float LerpTime;
    private Vector3 initPos;
    private float time;

    // Use this for initialization
    void Start()
    {
        initPos = transform.position;
        time = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Each step adds between 0 and 2 frame times, which averages out to real time. Lerp clamps
        // at 1, so the object rests on the target once time passes LerpTime.
        time += Time.deltaTime * Random.value * 2;
        transform.position = Vector3.Lerp(initPos, TargetPos.position, time / LerpTime);
    }
}
