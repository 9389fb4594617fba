/*
 * Exposes the most recently awakened instance as s and turns ad results into two events.
 * adCompleted logs and fires OnAdCompleted, and adFailed logs and fires OnAdFailed.
 */
using UnityEngine;
using UnityEngine.Events;

public class RewardAd : MonoBehaviour
{
    public static RewardAd s;

    public UnityEvent OnAdCompleted = new UnityEvent();
    public UnityEvent OnAdFailed = new UnityEvent();

    private void Awake()
    {
        s = this;
    }

    public void startRewardAd()
    {
    }


    void adCompleted()
    {
        print("Reward Ad Completed!");
        OnAdCompleted.Invoke();
    }

    void adFailed()
    {
        print("Reward Ad Failed!");
        OnAdFailed.Invoke();
    }
}
