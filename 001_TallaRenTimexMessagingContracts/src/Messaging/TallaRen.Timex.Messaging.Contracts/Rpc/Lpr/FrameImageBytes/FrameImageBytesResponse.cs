/*
 * Carries image bytes and an error string.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lpr.FrameImageBytes
{
    public sealed class FrameImageBytesResponse
    {
        public string Error { get; set; }

        public byte[] ImageBytes { get; set; }
    }
}
