// Stand-in for the CrazyGames SDK's ad module: off a CrazyGames page no ad can play, so a request ends in the error callback.
namespace CrazyGames
{
    public enum CrazyAdType { Midgame, Rewarded }

    public static partial class CrazySDK
    {
        public static AdModule Ad { get; } = new AdModule();
    }

    public partial class AdModule
    {
        public void RequestAd(CrazyAdType type, System.Action onStarted, System.Action<SdkError> onError, System.Action onFinished) =>
            onError?.Invoke(new SdkError("Ads are unavailable: the game is not running on CrazyGames"));
    }
}
