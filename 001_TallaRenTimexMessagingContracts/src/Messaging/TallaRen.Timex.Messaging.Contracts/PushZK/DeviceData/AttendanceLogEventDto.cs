/*
 * Describes one attendance log entry: optional pin, time, button, verification type, 64-bit card
 * number and event type, while HasMask, Temperature, Identifier and IsQrVerified are kept as
 * strings.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public class AttendanceLogEventDto
    {
        public int? Pin { get; set; }

        public DateTime Time { get; set; }

        public int Button { get; set; }

        public int VerificationType { get; set; }

        public ulong CardNo { get; set; }

        public uint EventType { get; set; }

        public string HasMask { get; set; }

        public string Temperature { get; set; }

        public string Identifier { get; set; }

        public string IsQrVerified { get; set; }
    }
}
