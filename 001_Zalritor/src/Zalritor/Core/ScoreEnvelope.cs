/*
 * Signs an XP save (playerUpdate.php). The canonical string joins login, xp, nonce, unix time,
 * kills and flags with '|' in that order; the signature is the lower-case hex HMAC-SHA256 of its
 * UTF-8 bytes keyed by the UTF-8 bytes of the session scoreKey. The site rebuilds the same string
 * from the posted fields to check it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalritor.Core.Net
{
    public static class ScoreEnvelope
    {
        public static string CanonicalString(string login, int xp, string nonce, int ts, string kills, string flags)
            => string.Join("|", login ?? "", xp.ToString(System.Globalization.CultureInfo.InvariantCulture), nonce ?? "",
                ts.ToString(System.Globalization.CultureInfo.InvariantCulture), kills ?? "", flags ?? "");

        public static string HmacSha256Hex(string key, string data)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""))).ToLowerInvariant();
        }

        /// 16 random bytes as 32 lower-case hex characters, fresh for every save.
        public static string NewNonce() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        public static int UnixTimestampNow() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
