/*
 * Decodes a 16-byte packet. The low nibble of byte 0 is the type and the high nibble a part
 * number, byte 1 holds event flags and bytes 2-11 the payload. Bytes 12-13 hold a sequence number
 * and bytes 14-15 a CRC, both low byte first. Samples dispatches on the type: profile payloads go
 * through MultiDevice plus event samples from Events, and status payloads go through SystemStatus.
 * GPS payloads are collected in a static GPS holder shared by all packets until both halves are
 * present; that GPS class builds 16 bytes from two 10-byte halves.
 */
using System;
using System.Collections.Generic;
using System.Text;

using FenveDor;

namespace Packets.SixteenByte
{
    #region Packet definition

    public interface IPacket
    {
        #region Properties

        PacketType Type
        {
            get;
        }

        Int32 Number
        {
            get;
        }

        Events Status
        {
            get;
        }

        byte[] Data
        {
            get;
        }

        UInt16 SequenceNumber
        {
            get;
        }

        Boolean IsValid
        {
            get;
        }

        Sample[] Samples
        {
            get;
        }

        #endregion
    }

    public class Packet : IPacket
    {
        #region Fields

        #endregion

        #region Private variables

        // containts a copy of the raw encoded packet data
        byte[] _data = new byte[16];

        /// <summary>
        /// One holder is shared by every Packet instance, so GPS halves from consecutive packets
        /// combine. It is replaced with a fresh GPS after each emitted pair.
        /// </summary>
        static GPS _gpsHolder = new GPS();

        static bool _ignoreOn = false;

        #endregion

        #region Constructor

        public Packet(byte[] Data)
        {
            // Any length other than 16 leaves the buffer all zeros without an error. A null array
            // throws NullReferenceException at the length check.
            _data = new byte[16];

            if (Data.Length == _data.Length)
                Array.Copy(Data, _data, _data.Length);
        }

        #endregion

        #region IPacket Members

        public PacketType Type
        {
            get 
            { 
                // Taken from the low nibble of byte 0, so only values 0-15 can result.
                return (PacketType)(_data[0] & 0x0f); 
            }
        }

        public Int32 Number
        {
            get 
            { 
                // Taken from the high nibble of byte 0, range 0-15. For GPS packets it selects
                // which half the payload is.
                return (_data[0] & 0xf0) >> 4; 
            }
        }

        public Events Status
        {
            get 
            {
                // Creates a new Events wrapper on each call, but its change and timing state is
                // static, so repeated reads of its properties are not independent.
                return new Events(_data[1]);
            }
        }

        public byte[] Data
        {
            get 
            {
                // Returns a new 10-byte copy of bytes 2-11, so callers cannot change the packet
                // buffer through it.
                byte[] tmp = new Byte[10];
                Array.Copy(_data, 2, tmp, 0, tmp.Length);
                return tmp;
            }
        }

        public UInt16 SequenceNumber
        {
            get 
            { 
                return (UInt16)(_data[12] | _data[13] << 8); 
            }
        }

        public Boolean IsValid
        {
            get 
            { 
                // extract the check sum out of the packet
                UInt16 sum = (UInt16)(_data[14] | _data[15] << 8);

                // calculate a 16 bit CRC of the packet
                UInt16 crc = 0;
                UInt16 tmp;

                // Computes a CRC over bytes 0-13 only, starting from zero. For each byte, tmp is
                // the top CRC byte XOR the data byte, folded with its own high nibble. The CRC is
                // then shifted left 8 and XOR-ed with tmp, tmp<<5 and tmp<<12 (the second shift
                // builds on the first), the byte-wise form of a CRC with polynomial 0x1021. The
                // UInt16 casts cut every step to 16 bits.
                for (Int32 i = 0; i < _data.Length - 2; i++)
                {
                    tmp = (UInt16)((crc >> 8) ^ _data[i]);
                    crc = (UInt16)(crc << 8);
                    tmp = (UInt16)(tmp ^ (tmp >> 4));
                    crc = (UInt16)(crc ^ tmp);
                    tmp = (UInt16)(tmp << 5);
                    crc = (UInt16)(crc ^ tmp);
                    tmp = (UInt16)(tmp << 7);
                    crc = (UInt16)(crc ^ tmp);
                }

                // The computed value is compared with the stored checksum, which is read low byte
                // from 14 and high byte from 15.
                return (crc == sum); 
            }
        }

        public Sample[] Samples
        {
            get
            {
                // Any type other than the three handled below yields an empty array.
                List<Sample> lTmp = new List<Sample>();
                
                switch (Type)
                {
                    case PacketType.Standard_Profile:
                        {
                            // MultiDevice and SystemStatus read bytes 2-11 of this packet's own
                            // buffer through an ArraySegment, not a copy.
                            MultiDevice md = new MultiDevice(ref _data, 2, 10);                            
                            lTmp.AddRange(md.Samples);

                            // When its bit is set, reading StartStopEvent updates the shared start
                            // time. MarkerEvent also requires that bit clear, so it cannot fire in
                            // the same packet. IgnoreEvent updates the shared last-ignore state on
                            // every call.
                            Events e = Status;

                            if (e.StartStopEvent)
                                lTmp.Add(new Sample(DefaultSamples.Events.StartStop, BitConverter.GetBytes(Int32.MaxValue)));

                            if (e.MarkerEvent)
                                lTmp.Add(new Sample(DefaultSamples.Events.Marker, BitConverter.GetBytes(Int32.MaxValue)));

                            if (e.IgnoreEvent)
                                lTmp.Add(new Sample(DefaultSamples.Events.Ignore, BitConverter.GetBytes(Int32.MaxValue)));

                            break;
                        }

                    case PacketType.System_Status:
                        lTmp.AddRange(new SystemStatus(ref _data, 2, 10).Samples);
                        break;

                    case PacketType.GPS_Format:

                        // Number 1 fills the first 10 buffer bytes and Number 2 supplies the last
                        // six. Any other number only leads to the readiness check below.
                        if (Number == 1)
                            _gpsHolder.GPS1 = Data;

                        if (Number == 2)
                            _gpsHolder.GPS2 = Data;

                        // DataOK needs nonzero latitude and longitude, which come from the first
                        // half alone. DataSync needs the second half to arrive within 300 ms of
                        // the first. After the samples are added, a fresh holder starts the next
                        // pair.
                        if (_gpsHolder.DataOK && _gpsHolder.DataSync)
                        {
                            lTmp.AddRange(_gpsHolder.Samples);
                            _gpsHolder = new GPS();
                        }

                        break;
                }

                return lTmp.ToArray();
            }
        }

        #endregion
    }

    #endregion

    #region Contained classes

    #region MultiDevice

    /// <summary>
    /// Decodes a 10-byte profile payload holding five 16-bit little-endian laser readings.
    /// </summary>
    public class MultiDevice
    {
        #region Public Fields

        /// <summary>
        /// A view of the caller's array, so later writes to that array show up in these properties.
        /// </summary>
        private ArraySegment<byte> _data;

        #endregion

        #region Constructor

        public MultiDevice(ref byte[] Data, int Offset, int Count)
        {
            _data = new ArraySegment<byte>(Data, Offset, Count);
        }

        #endregion

        #region Public Properties

        public Boolean Laser1IsValid
        {
            get 
                //Laser profiles are always valid.
                { return true; }
        }

        public double Laser1Profile
        {
            get 
            {
                // Maps the raw 0-65535 reading linearly onto about -20 to +20: 0 gives -20.0,
                // 32768 gives 0.0 and 65535 gives about 19.9994.
                return (_data.Array[_data.Offset] | _data.Array[_data.Offset + 1] << 8) / 1638.4 - 20.0; 
            }
        }

        public Boolean Laser2IsValid
        {
            get
                //Laser profiles are always valid.
            { return true; }
        }

        public double Laser2Profile
        {
            get { return (_data.Array[_data.Offset + 2] | _data.Array[_data.Offset + 3] << 8) / 1638.4 - 20.0; }
        }

        public Boolean Laser3IsValid
        {
            // Lasers 3-5 report raw integers and count as valid only when their two bytes are not
            // both zero.
            get { return ((_data.Array[_data.Offset + 4] != 0) || (_data.Array[_data.Offset + 5] != 0)); }
        }

        public Int32 Laser3Profile
        {
            get { return _data.Array[_data.Offset + 4] | _data.Array[_data.Offset + 5] << 8; }
        }

        public Boolean Laser4IsValid
        {
            get { return ((_data.Array[_data.Offset + 6] != 0) || (_data.Array[_data.Offset + 7] != 0)); }
        }

        public Int32 Laser4Profile
        {
            get { return _data.Array[_data.Offset + 6] | _data.Array[_data.Offset + 7] << 8; }
        }

        public Boolean Laser5IsValid
        {
            get { return ((_data.Array[_data.Offset + 8] != 0) || (_data.Array[_data.Offset + 9] != 0)); }
        }

        public Int32 Laser5Profile
        {
            get { return _data.Array[_data.Offset + 8] | _data.Array[_data.Offset + 9] << 8; }
        }

        public List<Sample> Samples
        {
            get 
            {
                // Adds at most five samples, in laser order; lasers 1 and 2 are always included.
                List<Sample> list = new List<Sample>(5);

                if (Laser1IsValid)
                    list.Add(new Sample(DefaultSamples.Profile_1.Profile, Laser1Profile));

                if (Laser2IsValid)
                    list.Add(new Sample(DefaultSamples.Profile_2.Profile, Laser2Profile));

                if (Laser3IsValid)
                    list.Add(new Sample(DefaultSamples.Profile_3.Profile, Laser3Profile));

                if (Laser4IsValid)
                    list.Add(new Sample(DefaultSamples.Profile_4.Profile, Laser4Profile));

                if (Laser5IsValid)
                    list.Add(new Sample(DefaultSamples.Profile_5.Profile, Laser5Profile));

                return list;
            }
        }
        #endregion
    }

    #endregion

    #region SingleDevice

    /// <summary>
    /// Decodes a 10-byte single-device payload: a 32-bit little-endian profile followed by three
    /// 16-bit little-endian values.
    /// </summary>
    class SingleDevice
    {
        #region Private Variables

        Byte _identifier;

        byte[] _rawData = new byte[10];

        #endregion

        #region Constructor

        public SingleDevice(Byte aIdentifier, Byte[] aData)
        {
            _identifier = aIdentifier;

            // Any other length leaves the buffer all zeros.
            if (aData.Length == 10)
                aData.CopyTo(_rawData, 0);
        }

        #endregion

        #region Public Properties

        public Int32 Profile
        {
            // Shifting byte 3 left by 24 can set the sign bit, so the result is negative when byte
            // 3 is 0x80 or above.
            get { return _rawData[0] | _rawData[1] << 8 | _rawData[2] << 16 | _rawData[3] << 24; }
        }

        public Int32 RawLaser
        {
            get { return _rawData[4] | _rawData[5] << 8; }
        }

        public Int32 RawAccelerometer
        {
            get { return _rawData[6] | _rawData[7] << 8; }
        }

        public Int32 Speed
        {
            get { return _rawData[8] | _rawData[9] << 8; }
        }

        public Sample[] Samples
        {
            get 
            {
                Sample[] data = new Sample[4];

                return data;
            }
        }

        #endregion
    }

    #endregion

    #region GPS

    /// <summary>
    /// Builds a 16-byte GPS record from two 10-byte halves and records when each half arrived, for
    /// DataSync.
    /// </summary>
    public class GPS
    {
        #region Fields

        byte[] _gps = new byte[16];

        private DateTime _timeOfGPS1 = DateTime.Now;
        /// <summary>
        /// Starting at MaxValue keeps DataSync false until GPS2 has arrived.
        /// </summary>
        private DateTime _timeOfGPS2 = DateTime.MaxValue;

        #endregion

        #region Public Properties

        public byte[] Data
        {
            // Accepts only exactly 16 bytes and, unlike the part setters, leaves the arrival times
            // unchanged.
            set { if (value.Length == _gps.Length) Array.Copy(value, _gps, _gps.Length); }
        }

        public byte[] GPS1
        {
            set
            {
                if (value.Length == 10)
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
                if (value.Length == 10)
                {
                    // Keeps only the first 6 bytes of the second half, which fill bytes 10-15.
                    Array.Copy(value, 0, _gps, 10, 6);
                    _timeOfGPS2 = DateTime.Now;
                }
            }
        }

        public Boolean DataSync
        {
            // True when GPS2 arrived less than 300 ms after GPS1.
            get { return _timeOfGPS2.Subtract(_timeOfGPS1).TotalMilliseconds < 300; }
        }

        public Boolean DataOK
        {
            // Compares the decoded values with exactly 0.0, so either coordinate decoding to zero
            // makes the record not OK.
            get { return Latitude != 0.0 && Longitude != 0.0; }
        }

        public Boolean DifferentialGPS
        {
            get { return (_gps[10] & 0x10) != 0; }
        }

        public Double Latitude
        {
            get
            {
                // The integer part comes from bytes 1-2. The fraction is a 20-bit count of
                // millionths from the low nibble of byte 0 and bytes 4 and 3. Bit 0x10 of byte 0
                // negates the result.
                Double lat = ((_gps[2] << 8) & 0xff00) + _gps[1] + ((_gps[0] << 16 & 0xf0000) + (_gps[4] << 8 & 0xff00) + _gps[3]) / 1000000.0;
                return (_gps[0] & 0x10) != 0 ? -lat : lat;
            }
        }

        public Double Longitude
        {
            get
            {
                Double lon = ((_gps[7] << 8) & 0xff00) + _gps[6] + ((_gps[5] << 16 & 0xf0000) + (_gps[9] << 8 & 0xff00) + _gps[8]) / 1000000.0;
                // Bit 0x10 of byte 5 set keeps longitude positive; clear negates it.
                return (_gps[5] & 0x10) != 0 ? lon : -lon;
            }
        }

        public DateTime DateAndTime
        {
            get
            {
                // A month or day of zero returns MinValue. Fields outside calendar ranges make the
                // DateTime constructor throw ArgumentOutOfRangeException.
                Int32 year = (_gps[11] & 0x7f) + 2000;
                Int32 month = ((_gps[12] & 0x07) << 1) | ((_gps[11] & 0x80) >> 7);
                Int32 day = (_gps[12] & 0xf8) >> 3;
                Int32 hour = (_gps[14] & 0xf0) >> 4;
                Int32 minute = ((_gps[14] & 0x0f) << 2) | ((_gps[13] & 0xc0) >> 6);
                Int32 second = _gps[13] & 0x3f;

                if (month == 0 || day == 0) // no fix yet
                    return DateTime.MinValue;
                return new DateTime(year, month, day, hour, minute, second);
            }
        }

        public float SpeedOverGround
        {
            // Because & binds tighter than |, this is byte 5 OR-ed with bits 1-2 of byte 4.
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
                    // Built only when the second half arrived within 100 ms of the first;
                    // otherwise the result is an empty array.
                    samples = new Sample[4];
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
    #endregion
}
