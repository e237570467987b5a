/*
 * An integer rectangle given as X, Y, Width and Height.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class FaceRectangleDto
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
