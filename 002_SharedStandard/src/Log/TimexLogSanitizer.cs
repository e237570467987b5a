/*
 * Masks secrets in log text with three regex passes, each run on the previous pass's output:
 * key/value and command-line credentials, user info in URIs, then bot-token-shaped strings. The
 * exception overload sanitizes exception.ToString(), which includes messages and stack traces.
 */
using System;
using System.Text.RegularExpressions;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    public static class TimexLogSanitizer
    {
        /// <summary>
        /// Matches names that contain password, pwd, passphrase, credentials, secret or token
        /// anywhere. It also matches names ending in an api, access, auth or private key, or in
        /// client secret. So db_password and X-Api-Key both match, ignoring case.
        /// </summary>
        private const string SensitiveArgumentNamePattern =
            @"(?:[\p{L}\p{Nd}_-]*(?:password|pwd|passphrase|credentials|secret|token)[\p{L}\p{Nd}_-]*|[\p{L}\p{Nd}_-]*(?:api|access|auth|private)[-_]?key|[\p{L}\p{Nd}_-]*client[-_]?secret)";

        /// <summary>
        /// The first branch takes names prefixed by -, -- or / and separated from the value by =, :
        /// or whitespace. The second branch takes bare names, but only with = or :. The value is a
        /// quoted string or a run of characters up to a semicolon, comma, &amp; or whitespace.
        /// </summary>
        private static readonly Regex CredentialPairRegex = new Regex(
            @"(?ix)
                                                                (?:
                                                                    (?<key>(?<![\p{L}\p{Nd}_-])(?:--?|/)" + SensitiveArgumentNamePattern + @"\b)\s*(?:=|:|\s+)
                                                                    |
                                                                    (?<key>(?<![\p{L}\p{Nd}_-])" + SensitiveArgumentNamePattern + @"\b)\s*(?:=|:)
                                                                )
                                                                (?<value>""[^""]*""|'[^']*'|[^;,&\s]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex UriUserInfoRegex = new Regex(
            @"(?<scheme>\b[a-z][a-z0-9+\-.]*://)(?<userinfo>[^@\s]+)@(?<rest>[^@\s]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex TelegramBotTokenRegex = new Regex(
            @"\d{8,12}:[A-Za-z0-9_-]{25,}",
            RegexOptions.Compiled);

        public static string RemovePassword(Exception exception)
        {
            return exception == null ? null : RemovePassword(exception.ToString());
        }

        public static string RemovePassword(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            // The separator is rewritten as = and quotes are dropped: "--password 'a b'" becomes
            // "--password=[REDACTED]", and "Pwd=x;User=y" becomes "Pwd=[REDACTED];User=y".
            var sanitized = CredentialPairRegex.Replace(
                message,
                match => match.Groups["key"].Value + "=[REDACTED]");

            // Keeps the scheme and everything after the single @, and replaces only the user-info
            // part between them.
            sanitized = UriUserInfoRegex.Replace(
                sanitized,
                match => match.Groups["scheme"].Value + "[REDACTED]@" + match.Groups["rest"].Value);

            // Replaces the whole match: 8 to 12 digits, a colon, then 25 or more letters, digits,
            // underscores or hyphens.
            return TelegramBotTokenRegex.Replace(sanitized, "[REDACTED]");
        }
    }
}
