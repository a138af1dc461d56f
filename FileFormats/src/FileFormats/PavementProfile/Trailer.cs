/*
 * Supplies a fixed three-byte end-of-file marker, returned as one shared static array.
 */
namespace FileFormats.PavementProfile
{
    public class Trailer
    {
        public static byte[] EndOfFile = { 0x40, 0x40, 0x40 };

        public Trailer()
        {
        }

        public byte[] ProVALFormatted
        {
            get { return EndOfFile; }
        }
    }
}
