/*
 * Contract for a decoded packet: a validity check plus the samples it yields.
 */
using FenveDor;

namespace Packets
{
    public interface IPacket
    {
        bool IsValid { get; }

        Sample[] Samples { get; }
    }
}
