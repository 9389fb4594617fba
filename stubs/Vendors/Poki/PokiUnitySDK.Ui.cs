// Stand-in for the Poki SDK's rewarded break: no ad is shown, so the callback reports that no reward was earned.
public partial class PokiUnitySDK
{
    /// Called when a rewarded break ends, with true only when the player watched the ad through.
    public System.Action<bool> rewardedBreakCallBack;

    public void rewardedBreak() => rewardedBreakCallBack?.Invoke(false);
}
