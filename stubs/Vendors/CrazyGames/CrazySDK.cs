// Stand-in for the CrazyGames SDK (not running on a CrazyGames page: unavailable, Init completes at once, gameplay events go nowhere).
namespace CrazyGames
{
    public static partial class CrazySDK
    {
        /// False: the game is not hosted on CrazyGames, so the SDK has no page to talk to.
        public static bool IsAvailable => false;
        public static GameModule Game { get; } = new GameModule();
        public static void Init(System.Action onInitCompleted) => onInitCompleted?.Invoke();
    }

    public partial class GameModule
    {
        public void GameplayStop() { }
    }

    public partial class SdkError : System.Exception
    {
        public SdkError(string message) : base(message) { }
    }
}
