/*
 * Interprets two status bytes, keeping only their low nibbles. The first byte gives flag bits and
 * the second gives the packet type. Start, Ignore and Event read and update static fields shared
 * by every instance, so each read has side effects and the order of reads across packets matters.
 */
using System;

namespace Packets.SevenByte
{
    #region Information

    public class Information
    {
        #region Private Variables
        /// <summary>
        /// Shared across all instances: the last ignore bit seen, the time of the last reported
        /// marker and the time of the last start seen.
        /// </summary>
        static bool _lastIgnore = false;
        static DateTime _lastMarker = DateTime.Now;
        static DateTime _lastStart = DateTime.Now;

        byte _status1;
        byte _status2;
        #endregion

        #region Public Cosntructor
        /// <summary>
        /// Very simply class that converts the bytes into bools for ease of use.
        /// </summary>
        /// <param name="aStatus_1">First Information Status Byte</param>
        /// <param name="aStatus_2">Second Information Status Byte</param>
        public Information(byte aStatus_1, byte aStatus_2)
        {
            _status1 = (byte)(aStatus_1 & 0x0f);
            _status2 = (byte)(aStatus_2 & 0x0f);
        }
        #endregion

        #region Public Properties
        public Boolean Start
        {
            get 
            {
                if ((_status1 & 0x02) != 0)
                {
                    _lastStart = DateTime.Now;
                    return true;
                }
                return false;
            }
        }

        public Boolean Ignore
        {
            get 
            {   
                // Reports a change, not a level: true only when bit 0x04 differs from the value
                // seen on the previous read by any instance. Bits 0, 1, 1, 0 read in turn give
                // false, true, false, true.
                Boolean result = (_status1 & 0x04) != 0;
                Boolean same = result == _lastIgnore;
                _lastIgnore = result;
                return same == false; 
            }
        }

        public Boolean Event
        {
            get 
            {
                Boolean result = false;

                // A marker is reported only when bit 0x08 is set and the start bit is clear. More
                // than 500 ms must also have passed since the last reported marker, and more than
                // 750 ms since the last start.
                if ((_status1 & 0x08) != 0 && Start == false && _lastMarker.AddMilliseconds(500) < DateTime.Now && _lastStart.AddMilliseconds(750) < DateTime.Now)
                {
                    _lastMarker = DateTime.Now;
                    result = true;
                }

                return result;
            }
        }

        public Boolean SpecialPacket
        {
            get { return (_status1 & 0x01) != 0; }
        }

        public PacketType Type
        {
            get { return (PacketType)_status2; }
        }
        #endregion
    }

    #endregion
}
