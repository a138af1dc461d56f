/*
 * Sixteen-byte packet formats, numbered from one, so a default zero matches no named format.
 */
namespace Packets.SixteenByte
{
    public enum PacketType
    {
        Standard_Profile = 1,
        Multi_Channel = 2,
        System_Status = 3,
        GPS_Format = 4
    }
}
