/*
 * Debug helper. log writes to the Unity log and appends a line to the in-game admin console
 * (CanvasGame.dbLogTxt, cleared by Admin.clearConsole); p only prints. benchStart/benchStop time a
 * block in real milliseconds. The drawing calls (cube, line and their *Follow forms, which replace
 * the shape kept under the same id) keep each shape in shapes until its duration has passed; nothing
 * renders them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class db
{
    public struct Shape
    {
        public Vector3 from, to;
        public float size, until;
        public string label;
        public Color color;
    }

    /// Live shapes: one per follow id (keys >= 0), and the one-off shapes under keys below 0.
    public static readonly Dictionary<int, Shape> shapes = new Dictionary<int, Shape>();
    static int nextOneOff = -1;
    static readonly Stopwatch bench = new Stopwatch();

    public static void log(string msg)
    {
        Debug.Log(msg);
        var canvas = Zalritor.CanvasGame.s;
        if (canvas && canvas.dbLogTxt) canvas.dbLogTxt.text += msg + "\n";
    }

    public static void p(string msg) => Debug.Log(msg);

    public static void benchStart() => bench.Restart();

    public static void benchStop(string label)
    {
        bench.Stop();
        Debug.Log("bench " + label + ": " + bench.Elapsed.TotalMilliseconds.ToString("0.###") + " ms");
    }

    public static void cube(Vector3 pos, float size) => keep(nextOneOff--, pos, pos, size, 1f, "", Color.white);
    public static void cubeFollow(int id, Vector3 pos, float size) => keep(id, pos, pos, size, float.PositiveInfinity, "", Color.white);

    public static void line(Vector3 from, Vector3 to, float duration, string label = "") => keep(nextOneOff--, from, to, 0f, duration, label, Color.white);
    public static void lineFollow(int id, Vector3 from, Vector3 to, float duration = float.PositiveInfinity, string label = "", Color? color = null)
        => keep(id, from, to, 0f, duration, label, color ?? Color.white);

    static void keep(int key, Vector3 from, Vector3 to, float size, float duration, string label, Color color)
    {
        float now = Time.time;
        var expired = new List<int>();
        foreach (var kv in shapes) if (kv.Value.until < now) expired.Add(kv.Key);
        foreach (int k in expired) shapes.Remove(k);
        shapes[key] = new Shape { from = from, to = to, size = size, until = now + duration, label = label, color = color };
    }
}
