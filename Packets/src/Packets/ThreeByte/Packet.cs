using System;

namespace Packets.ThreeByte
{
    #region Packet

    /// <summary>
    /// Three-byte sensor reply. The high nibble of byte 0 is a checksum and the low nibble a status
    /// code; bytes 1-2 hold a little-endian value.
    /// </summary>
    public class Packet
    {
        #region Private Fields

        Boolean _validSend = false;

        byte[] _rawData = new byte[3];
        #endregion

        #region Public Constructor

        public Packet()
        {
            _validSend = false;
            _rawData = new byte[3];
        }
        
        /// <summary>
        /// Any length other than 3 leaves all bytes zero. ValidSend stays false here, so IsValid
        /// stays false until the caller sets it.
        /// </summary>
        public Packet(byte[] Data)
        {
            if (Data.Length == 3)
                Array.Copy(Data, _rawData, _rawData.Length);
        }

        #endregion

        #region Public Properties

        public Boolean IsValid
        {
            get
            {
                // calculate the sum from the data
                byte nSum = (byte)((_rawData[1] & 0x0f) + ((_rawData[1] & 0xf0) >> 4) + (_rawData[2] & 0x0f) + ((_rawData[2] & 0xf0) >> 4) + (_rawData[0] & 0x0f));

                // The status nibble plus the four nibbles of bytes 1-2, modulo 16, must equal the
                // high nibble of byte 0. With status 0 and bytes 0x12, 0x34, the sum is 1+2+3+4 =
                // 10, so byte 0 must be 0xA0.
                byte rcvSum = (byte)(_rawData[0] >> 4);

                // constrain them
                nSum &= 0x0f;

                // do the actual comparison
                return (nSum == rcvSum && _validSend);
            }
        }

        public Boolean ValidSend
        {
            get { return _validSend; }
            set { _validSend = value; }
        }


        public int Value
        {
            get { return _rawData[1] | _rawData[2] << 8; }
        }

        /// <summary>
        /// High resolution uses all 16 bits, so 32768 gives 0.0 and the range is -20 to about +20.
        /// Otherwise only the low 13 bits count, and 4096 gives 0.0.
        /// </summary>
        public double LaserValue
        {
            get 
            {
                if (HighResultionMode)
                    return Value / 1638.4 - 20.0;
                return (Value & 0x1fff) / 204.8 - 20.0; 
            }
        }

        /// <summary>
        /// 0x0B, high resolution mode, also counts as no error.
        /// </summary>
        public Boolean NoErrors
        {
            get 
            {
                return (_rawData[0] & 0x0f) == 0x00 || (_rawData[0] & 0x0f) == 0x0B;
            }
        }

        public Boolean CommErrors
        {
            get 
            {
                return (_rawData[0] & 0x0f) == 0x01 || //Basket Comm Error 1
                (_rawData[0] & 0x0f) == 0x02 || //Basket Comm Error 2
                (_rawData[0] & 0x0f) == 0x03 || //Basket Comm Error 3
                (_rawData[0] & 0x0f) == 0x04 || //Basket Comm Error 4
                (_rawData[0] & 0x0f) == 0x05 || //Basket Comm Error 5
                (_rawData[0] & 0x0f) == 0x06 || //Basket Comm Error 6
                (_rawData[0] & 0x0f) == 0x07 || //Basket Comm Error 7
                (_rawData[0] & 0x0f) == 0x08 || //Basket Comm Error 8
                (_rawData[0] & 0x0f) == 0x09 || //Basket Comm Error 9
                (_rawData[0] & 0x0f) == 0x0a;   //Basket Comm Error 10
            }
        }

        // we are in high resolution mode
        public Boolean HighResultionMode
        {
            get { return (_rawData[0] & 0x0f) == 0x0b; }
        }

        // bad length, re-send packet!
        public Boolean BadLength
        {
            get { return (_rawData[0] & 0x0f) == 0x0d; }
        }

        // crc on the rs485 line failed
        public Boolean BadRs485CRC
        {
            get { return (_rawData[0] & 0x0f) == 0x0e; }
        }

        // set if we get an error from one of the flash memory lazers, time to reset it
        public Boolean LaserAlarm
        {
            get { return (_rawData[0] & 0x0f) == 0x0f; }
        }
        #endregion
    }

    #endregion
}
