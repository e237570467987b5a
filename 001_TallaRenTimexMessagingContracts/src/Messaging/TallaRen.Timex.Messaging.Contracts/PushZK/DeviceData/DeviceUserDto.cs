/*
 * Describes one device user and reduces it to a fingerprint string: GetHash asks GetHashSource for
 * a text of name=value pairs covering all eleven instance properties in a fixed order, then hashes
 * its UTF-8 bytes with SHA-256 and returns Base64. Users with equal field values give equal
 * hashes, so comparing two hashes shows whether any field differs.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class DeviceUserDto
    {
        /// <summary>
        /// Values are cast to int for hashing, so renumbering a level changes the hash.
        /// </summary>
        public enum PrivilegeLevel
        {
            User = 0,
            Registrar = 2,
            Administrator = 6,
            SuperAdministrator = 14
        }

        public const int VerifyModeNotLoad = -1;

        public static DateTime? ValidPeriodNotSupported = null;

        public int Pin { get; set; }

        public string Name { get; set; }

        public PrivilegeLevel Privilege { get; set; }

        public int VerifyMode { get; set; }

        public string Password { get; set; }

        public long? Card { get; set; }

        public string ViceCard { get; set; }

        public int Group { get; set; }

        public string TimeZone { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>
        /// SHA-256 gives 32 bytes, which Base64 turns into 44 characters ending in one '='.
        /// </summary>
        public string GetHash()
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(GetHashSource()));
                return Convert.ToBase64String(hashBytes);
            }
        }

        /// <summary>
        /// Changing the field order, a field name or a format changes every hash, so hashes made
        /// before and after such a change never match.
        /// </summary>
        private string GetHashSource()
        {
            var sourceBuilder = new StringBuilder();

            // Invariant culture keeps the number text the same under any locale.
            AppendHashField(sourceBuilder, nameof(Pin), Pin.ToString(CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(Name), Name);
            AppendHashField(sourceBuilder, nameof(Privilege), ((int)Privilege).ToString(CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(VerifyMode), VerifyMode.ToString(CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(Password), Password);
            AppendHashField(sourceBuilder, nameof(Card), Card?.ToString(CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(Group), Group.ToString(CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(TimeZone), TimeZone);
            // The round-trip "O" format keeps every tick and the DateTime Kind, so values
            // differing only in those still hash differently.
            AppendHashField(sourceBuilder, nameof(StartDate), StartDate?.ToString("O", CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(EndDate), EndDate?.ToString("O", CultureInfo.InvariantCulture));
            AppendHashField(sourceBuilder, nameof(ViceCard), ViceCard);

            return sourceBuilder.ToString();
        }

        /// <summary>
        /// Each pair ends with the U+001F separator, e.g. Pin 5 adds "Pin=5" then U+001F.
        /// </summary>
        private static void AppendHashField(StringBuilder builder, string name, string value)
        {
            builder.Append(name);
            builder.Append('=');
            // Null becomes <null>, so null and empty values hash differently.
            builder.Append(value ?? "<null>");
            builder.Append('\u001F');
        }
    }
}
