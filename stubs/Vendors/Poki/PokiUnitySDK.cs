// Stand-in for the Poki SDK (no ads: a commercial break shows nothing and completes at once; gameplay events go nowhere).
public partial class PokiUnitySDK
{
    static PokiUnitySDK instance;
    public static PokiUnitySDK Instance => instance ??= new PokiUnitySDK();

    /// Called when a commercial break ends, as the SDK does whether or not an ad played.
    public System.Action commercialBreakCallBack;

    public void commercialBreak() => commercialBreakCallBack?.Invoke();
    public void gameplayStart() { }
    public void gameplayStop() { }
    public void happyTime(float intensity) { }
}
