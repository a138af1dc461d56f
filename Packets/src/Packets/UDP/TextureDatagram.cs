/*
 * Splits a 4098-byte datagram into 4096 data bytes and a 16-bit sequence number stored high byte
 * first in the last two bytes.
 */
using System;

namespace Packets
{
    public class TextureDatagram
    {
        #region Public Fields

        public UInt16 Sequence;

        public byte[] Data = new byte[4096];

        #endregion

        #region Public Constructor

        public TextureDatagram(byte[] dgram)
        {
            // Any other length leaves Data zeroed and Sequence at 0.
            if (dgram.Length == 4098)
            {
                Array.Copy(dgram, 0, Data, 0, Data.Length);
                Sequence = (UInt16)(dgram[4096] << 8 | dgram[4097]);
            }
        }

        public TextureDatagram(UInt16 sequence, byte[] data)
        {
            Sequence = sequence;
            // Stores the given array itself, without copying it or checking its length.
            Data = data;
        }

        #endregion
    }
}
