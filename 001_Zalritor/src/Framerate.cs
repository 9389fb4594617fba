/*
 * Measures frames per second over windows of about one second of unscaled real time. It keeps the
 * last 20 readings in a ring buffer seeded with 60 and exposes their average through fpsAvg and a
 * static instance set in Awake.
 */
using UnityEngine;
using System;
using System.Linq;

public class Framerate : MonoBehaviour
{
    [NonSerialized] public float fpsAvg = 60;

    public static Framerate s;

    private float[] fpsHistory;
    private float fps = 60;
    private float fpsLastInterval;
    private float updateInterval = 1;
    private int fpsFrames;
    private int cfpsHistory;

    void Awake()
    {
        s = this;
        fpsHistory = new float[20];
        for (int x = 0; x < fpsHistory.Length; x++)
            fpsHistory[x] = 60;
    }

    void Start()
    {
        fpsLastInterval = Time.realtimeSinceStartup;
    }

    void Update()
    {
        fpsFrames++;
        var t = Time.realtimeSinceStartup;
        if (t > fpsLastInterval + updateInterval)
        {
            // Frames counted divided by elapsed time, then floored: 59 frames in 1.02 s gives 57.
            fps = Mathf.FloorToInt(fpsFrames / (t - fpsLastInterval));
            fpsFrames = 0;
            fpsLastInterval = t;
            // Wraps the write index so the oldest reading is overwritten.
            if (cfpsHistory >= fpsHistory.Length)
                cfpsHistory = 0;
            fpsHistory[cfpsHistory] = fps;
            cfpsHistory++;
            // The average covers all 20 slots, so the seeded 60s weigh in until they are
            // overwritten; one is added to the result.
            fpsAvg = fpsHistory.Average() + 1;
        }
    }
}
