/*
 * Three-byte error codes numbered implicitly from zero, running up to LaserAlarm at 15, so every
 * value fits in four bits.
 */
namespace Packets.ThreeByte
{
    public enum ThreeByteErrorCodes
    {
        NoErrors = 0,
        TimeoutForLengthChar,
        TimeoutForDataChar1,
        TimeoutForDataChar2,
        TimeoutForDataChar3,
        TimeoutForDataChar4,
        TimeoutForDataChar5,
        TimeoutForDataChar6,
        TimeoutForDataChar7,
        TimeoutForDataChar8,
        TimeoutForDataChar9,
        HighResolutionData,
        /// <summary>
        /// Holds 12; removing it would renumber every later code.
        /// </summary>
        NotUsed,
        BadLengthOnRead,
        BadRS485CRC,
        LaserAlarm
    }
}
