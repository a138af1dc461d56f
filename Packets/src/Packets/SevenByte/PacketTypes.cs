/*
 * Kinds of special seven-byte packet. Packet.Samples switches on this type, and values it has no
 * case for, such as the GPS ones, give no samples.
 */
namespace Packets.SevenByte
{
    public enum PacketType
    {
        ErrorCode = 0,
        SpeedAndBattery = 1,
        GPS_1 = 2,
        GPS_2 = 3,
        GPS_3 = 4,
        GPS_4 = 5,
        GPS_FutureExpansion1 = 6,
        GPS_FutureExpansion2 = 7,
        Sensor3and4Data = 8,
        Sensor5and6Data = 9,
        Sensor7and8Data = 10,
        Sensor9and10Data = 11
    }
}
