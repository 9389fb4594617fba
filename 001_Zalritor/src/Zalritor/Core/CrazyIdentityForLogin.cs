/*
 * The CrazyGames account fields of the login form. They are filled only when the game runs on
 * CrazyGames (the target publisher, with the SDK available) and a signed-in CrazyGames user has been
 * recorded with SetIdentity; otherwise both are empty and the site treats the login as a plain one.
 */
using CrazyGames;

namespace Zalritor.Core
{
    public static class CrazyIdentityForLogin
    {
        static string userId = "", userToken = "";

        public static void SetIdentity(string id, string token) { userId = id ?? ""; userToken = token ?? ""; }

        static bool onCrazyGames => CrazySDK.IsAvailable && GameData.s != null && GameData.s.settings != null
                                    && GameData.s.settings.targetPublisher == Publisher.CrazyGames;

        public static string GetCrazyUserIdForLoginForm() => onCrazyGames ? userId : "";
        public static string GetCrazyUserTokenForLoginForm() => onCrazyGames ? userToken : "";
    }
}
