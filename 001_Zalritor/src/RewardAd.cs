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

    // asks the target publisher's SDK for a rewarded ad; with no ad network the ad fails
    public void startRewardAd()
    {
        var publisher = Zalritor.GameData.s.settings.targetPublisher;
        if (publisher == Zalritor.Publisher.Poki)
        {
            PokiUnitySDK.Instance.rewardedBreakCallBack = withReward => { if (withReward) adCompleted(); else adFailed(); };
            PokiUnitySDK.Instance.rewardedBreak();
        }
        else if (publisher == Zalritor.Publisher.CrazyGames)
            CrazyGames.CrazySDK.Ad.RequestAd(CrazyGames.CrazyAdType.Rewarded, null, error => adFailed(), adCompleted);
        else
            adFailed();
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
