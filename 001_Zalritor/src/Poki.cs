/*
 * Passes game events to the Poki SDK: round start, revive and death or leaving turn gameplay
 * tracking on and off, and a won round triggers happyTime. RequestAd mutes all audio through
 * AudioListener.volume and plays a commercial break, and the completion callback unmutes it.
 */
using UnityEngine;

public class Poki : MonoBehaviour {
    public static Poki s;
    public GameObject[] disableOnAwake;

    public bool finishedRound = false;
    public bool hasShownLogginAd = false;

    private void Awake()
    {
        s = this;
        foreach (GameObject go in disableOnAwake)
            go.SetActive(false);
    }

    public void StartGame()
    {
        Debug.Log("POKI EVENT >> PokiTrackingScreen.gameplayStart");
        PokiUnitySDK.Instance.gameplayStart();
    }

    public void clientDied()
    {
        print("Poki: clientDied");

        PokiUnitySDK.Instance.gameplayStop();
    }

    public void clientRevived()
    {
        print("Poki: clientRevived");
        PokiUnitySDK.Instance.gameplayStart();
    }

    public void clientWonRound()
    {
        print("Poki: clientWonRound");
        PokiUnitySDK.Instance.happyTime(1f);
    }

    public void clientWonKill()
    {
    }

    public void leaveRoom()
    {
        // finishedRound is only ever set to true in this class, never cleared.
        finishedRound = true;
        PokiUnitySDK.Instance.gameplayStop();
    }

    public void RequestAd()
    {
        muteMusic();
        // The callback is registered before the break starts so that its completion restores the
        // volume, which always goes back to 1 whatever it was before.
        PokiUnitySDK.Instance.commercialBreakCallBack = adCompleted;
        PokiUnitySDK.Instance.commercialBreak();
    }

    void adCompleted()
    {
        unMuteMusic();
    }

    void muteMusic()
    {
        Debug.Log("Muting music");
        AudioListener.volume = 0;
    }

    void unMuteMusic()
    {
        Debug.Log("Unmuting music");
        AudioListener.volume = 1;
    }
}
