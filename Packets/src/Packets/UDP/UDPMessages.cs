/*
 * Decodes a 4-byte handshake reply. Byte 0 is the ASCII ACK (6) or NAK (21) code, byte 1 a
 * sequence number, and bytes 2-3 a CRC with the high byte first.
 */
using System;
using System.Collections.Generic;

namespace Packets.UdpHandshaking
{
    public class Packet
    {
        #region Private Fields

        Byte[] _rawData = new Byte[4];
        #endregion

        #region Public Constructor

        public Packet(Byte[] aPacket)
        {
            // Any other length leaves all bytes zero, so neither ACK nor NAK is true.
            if (aPacket.Length == 4)
                aPacket.CopyTo(_rawData, 0);
        }
        #endregion

        #region Public Properties
        public Boolean ACK
        {
            get { return _rawData[0] == 6; }
        }

        public Boolean NAK
        {
            get { return _rawData[0] == 21; }
        }

        public Byte SEQ
        {
            get { return _rawData[1]; }
        }

        public UInt16 CRC
        {
            get { return (UInt16)(_rawData[2] << 8 | _rawData[3]); }
        }
        #endregion
    }
}
