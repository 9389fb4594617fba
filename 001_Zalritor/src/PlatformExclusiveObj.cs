/*
 * Destroys its GameObject at Start unless the running platform passes two lists. Any match in
 * excludePlatforms removes it, and a non-empty includePlatforms removes it unless the platform is
 * listed there; an empty include list allows every platform that is not excluded.
 */
using UnityEngine;

public class PlatformExclusiveObj : MonoBehaviour {

    [SerializeField] private RuntimePlatform[] excludePlatforms;
    [SerializeField] private RuntimePlatform[] includePlatforms;
    [Space(10)]
    public RuntimePlatform editorSimPlatform = RuntimePlatform.WebGLPlayer;

    // Use this for initialization
    void Start () {
		
        RuntimePlatform platToCheck = Application.platform;

        foreach (RuntimePlatform pl in excludePlatforms)
        {
            if (pl == platToCheck) Die();
        }

        if(includePlatforms.Length > 0)
        {
            bool hasPass = false;

            foreach (RuntimePlatform pl in includePlatforms)
            {
                if (pl == platToCheck) { hasPass = true; break; }
            }

            if (!hasPass) Die();
        }

    }

    void Die()
    {
        // Destroy takes effect at the end of the frame, so Start still runs to its end.
        Destroy(gameObject);
    }
}
