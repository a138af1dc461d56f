/*
 * Rebuilds a 16-byte GPS record and decodes position, date, time and speed from it. The record
 * arrives either as four 4-byte parts or as one whole block. Each part setter copies its bytes
 * into a fixed slot of the shared buffer and records when that part arrived. DataSync compares
 * those arrival times, while the decoding properties read the buffer as it stands, whichever parts
 * have arrived. Samples hands the four slots back out as raw 4-byte samples.
 */
using System;

using FenveDor;

namespace Packets.SevenByte
{
    #region GPS

    public class GPS
    {
        byte[] _gps = new byte[16];
        private DateTime _timeOfGPS1 = DateTime.Now;
        private DateTime _timeOfGPS2 = DateTime.Now;
        private DateTime _timeOfGPS3 = DateTime.Now;
        /// <summary>
        /// The fourth arrival time starts at DateTime.MaxValue, so the gap to it is huge and
        /// DataSync stays false until GPS4 or Data is set.
        /// </summary>
        private DateTime _timeOfGPS4 = DateTime.MaxValue;

        #region Public Properties

        /// <summary>
        /// Accepts only exactly 16 bytes and ignores any other length. It gives all four arrival
        /// times one value, which makes every gap zero, so DataSync is true afterwards.
        /// </summary>
        public byte[] Data
        {
            set
            {
                if (value.Length == _gps.Length)
                {
                    Array.Copy(value, _gps, _gps.Length);
                    _timeOfGPS1 = _timeOfGPS2 = _timeOfGPS3 = _timeOfGPS4 = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Each part setter accepts exactly 4 bytes and ignores other lengths. GPS1 to GPS4 write
        /// at offsets 0, 4, 8 and 12 and record when that part arrived.
        /// </summary>
        public byte[] GPS1
        {
            set
            {
                if (value.Length == 4)
                {
                    Array.Copy(value, 0, _gps, 0, value.Length);
                    _timeOfGPS1 = DateTime.Now;
                }
            }
        }

        public byte[] GPS2
        {
            set
            {
                if (value.Length == 4)
                {
                    Array.Copy(value, 0, _gps, 4, value.Length);
                    _timeOfGPS2 = DateTime.Now;
                }
            }
        }

        public byte[] GPS3
        {
            set
            {
                if (value.Length == 4)
                {
                    Array.Copy(value, 0, _gps, 8, value.Length);
                    _timeOfGPS3 = DateTime.Now;
                }
            }
        }

        public byte[] GPS4
        {
            set
            {
                if (value.Length == 4)
                {
                    Array.Copy(value, 0, _gps, 12, value.Length);
                    _timeOfGPS4 = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// True when each part arrived less than 300 ms after the part before it, taken in the
        /// order GPS1 to GPS4.
        /// </summary>
        public Boolean DataSync
        {
            get 
            {
                TimeSpan s1 = _timeOfGPS2.Subtract(_timeOfGPS1);
                TimeSpan s2 = _timeOfGPS3.Subtract(_timeOfGPS2);
                TimeSpan s3 = _timeOfGPS4.Subtract(_timeOfGPS3);
                return s1.TotalMilliseconds < 300 && s2.TotalMilliseconds < 300 && s3.TotalMilliseconds < 300; 
            }
        }

        public Boolean DataOK
        {
            // Requires the top two bits of both byte 0 and byte 5 to be clear. These same bytes
            // also carry the high fraction nibble and the sign bit that Latitude and Longitude
            // use.
            get { return (_gps[0] & 0xc0) == 0 && (_gps[5] & 0xc0) == 0; }
        }

        public Boolean DifferentialGPS
        {
            get { return (_gps[10] & 0x10) != 0; }
        }

        public Double Latitude
        {
            get 
            {
                // The integer part comes from bytes 1-2, low byte first. The millionths come from
                // the low nibble of byte 0 followed by bytes 4 and 3, a 20-bit value divided by
                // 1,000,000. Example: byte1=45, byte2=0, byte0=0x00, byte4=0xA1, byte3=0x20 gives
                // 45 + 41248/1000000 = 45.041248.
                Double lat = ((_gps[2] << 8) & 0xff00) + _gps[1] + ((_gps[0] << 16 & 0xf0000) + (_gps[4] << 8 & 0xff00) + _gps[3] ) / 1000000.0;
                return (_gps[0] & 0x10) != 0 ? -lat : lat;
            }
        }

        public Double Longitude
        {
            get 
            {
                Double lon = ((_gps[7] << 8) & 0xff00) + _gps[6] + ((_gps[5] << 16 & 0xf0000) + (_gps[9] << 8 & 0xff00) + _gps[8] ) / 1000000.0;
                // Bytes 5-9 are read the same way, but the sign bit works the other way round: bit
                // 0x10 of byte 5 set keeps the value positive, and clear negates it.
                return (_gps[5] & 0x10) != 0 ? lon : -lon;
            }
        }

       public DateTime DateAndTime
        {
            get
            {
                // The fields are packed across bytes 11-14. The year is 7 bits above 2000. The
                // month is 4 bits, with its low bit taken from bit 7 of byte 11. The day is 5 bits
                // and the hour 4 bits. The minute is 6 bits, split between byte 14 and the top two
                // bits of byte 13, and the second is 6 bits.
                Int32 year = (_gps[11] & 0x7f) + 2000;
                Int32 month = ((_gps[12] & 0x07) << 1) | ((_gps[11] & 0x80) >> 7);
                Int32 day = (_gps[12] & 0xf8) >> 3;
                Int32 hour = (_gps[14] & 0xf0) >> 4;
                Int32 minute = ((_gps[14] & 0x0f) << 2) | ((_gps[13] & 0xc0) >> 6);
                Int32 second = _gps[13] & 0x3f;

                if (month == 0 || day == 0) // no fix yet
                    return DateTime.MinValue;
                // The DateTime constructor throws ArgumentOutOfRangeException for any field
                // outside its calendar range, such as a month above 12 or a second above 59.
                return new DateTime(year, month, day, hour, minute, second);
            }
        }

        public float SpeedOverGround
        {
            // Because & binds tighter than |, this is byte 5 OR-ed with bits 1-2 of byte 4, then
            // multiplied by a fixed factor.
            get { return (float)((_gps[5] | _gps[4] & 0x06) * 1.150757); }
        }

        public Sample[] Samples
        {
            get 
            {
                Sample[] samples = new Sample[0];

                // do not create the samples if the data is invalid!
                if (_timeOfGPS2.Subtract(_timeOfGPS1).TotalMilliseconds < 100)//Make sure the 2 packets were received less than 100ms apart
                {
                    // Built only when GPS2 arrived within 100 ms of GPS1, a tighter limit than
                    // DataSync. Otherwise the method returns an empty array, not null.
                    samples = new Sample[4];
                    // Each sample gets a new array holding one 4-byte slot, in part order.
                    samples[0] = new Sample(DefaultSamples.GPS.Part_1, new byte[] { _gps[0], _gps[1], _gps[2], _gps[3] });
                    samples[1] = new Sample(DefaultSamples.GPS.Part_2, new byte[] { _gps[4], _gps[5], _gps[6], _gps[7] });
                    samples[2] = new Sample(DefaultSamples.GPS.Part_3, new byte[] { _gps[8], _gps[9], _gps[10], _gps[11] });
                    samples[3] = new Sample(DefaultSamples.GPS.Part_4, new byte[] { _gps[12], _gps[13], _gps[14], _gps[15] });
                }

                return samples;
            }
        }
        #endregion
    }

    #endregion
}
