/*
 * Pairs a numeric pin with photo content held as a string.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class UserPhotoDto
    {
        public int Pin { get; set; }

        public string Content { get; set; }
    }
}
