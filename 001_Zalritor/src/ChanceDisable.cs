/*
 * Each time the object is enabled, it may switch itself straight back off; otherwise it stays on
 * and plays its audio clip once after a random delay.
 */
using UnityEngine;

public class ChanceDisable : MonoBehaviour
{
    public bool disabledOnAwake = true;
    public float disableChance = 0.75f;
    public float delaySecsRange = 3;

    AudioSource asrc;
    private void Awake()
    {
        asrc = GetComponent<AudioSource>();
        if (disabledOnAwake)
            gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Random.value lies in 0..1, so the default 0.75 switches the object off three times in
        // four.
        if (Random.value < disableChance)
        {
            gameObject.SetActive(false);
            return;
        }
        Invoke("doEnable", Random.Range(0, delaySecsRange));
    }
    void doEnable()
    {
        gameObject.SetActive(true);
        asrc.PlayOneShot(asrc.clip);
    }
}
