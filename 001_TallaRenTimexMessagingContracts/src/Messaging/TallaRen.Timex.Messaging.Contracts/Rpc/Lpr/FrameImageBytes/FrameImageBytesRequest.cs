/*
 * Declares no properties, so all instances carry the same content.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lpr.FrameImageBytes
{
    public sealed class FrameImageBytesRequest
    {
    }
}
