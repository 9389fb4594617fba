/*
 * Switches the probe to script-driven refresh, then renders it at Start and every freq seconds
 * after that.
 */
using UnityEngine;

public class ReflectionProbeUpdater : MonoBehaviour
{
    public float freq = 4.0f;

    private ReflectionProbe probe;

    // Use this for initialization
    void Start()
    {
        probe = GetComponent<ReflectionProbe>();
        probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
        doUpdate();
    }

    private void doUpdate()
    {
        probe.RenderProbe();
        // Invoke finds the method by its name, so renaming doUpdate stops the repeat.
        Invoke("doUpdate", freq);
    }
}
