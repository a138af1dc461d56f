using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FenveDor;

namespace Packets.SevenByte
{
    /// <summary>
    /// This class interperets 7 bytes received into a Packet.
    /// </summary>
    public class Packet : IPacket
    {
        /// <summary>
        /// Flag for the ignored marker.
        /// </summary>
        static bool _lastIgnore = false;

        /// <summary>
        /// Time of the last marker.
        /// </summary>
        static DateTime _lastMarker = DateTime.Now;

        /// <summary>
        /// Time of the last start/stop.
        /// </summary>
        static DateTime _lastStart = DateTime.Now;

        /// <summary>
        /// The 7 byte packet that makes up this object.
        /// </summary>
        private byte[] _packet = new byte[7];

        /// <summary>
        /// Interpereted packet status flags and information.
        /// </summary>
        public Information Status;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Packet()
        {
        }

        /// <summary>
        /// Constructor that accepts a 7 byte packet.  Will set Sensor data and status information.
        /// </summary>
        /// <param name="aData">The 7 bytes received.</param>
        public Packet(byte[] aData)
        {
            // An array of another length leaves the packet all zero, but Status is still built
            // from it.
            if (aData.Length == _packet.Length)
            {
                Array.Copy(aData, _packet, _packet.Length);
            }
            Status = new Information(_packet[0], _packet[3]);
        }

        /// <summary>
        /// Gets a boolean value that represents if this packet is valid or not.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Nibble sum of bytes 1 and 2 plus the low nibble of byte 0, mod 16. It must equal
                // the high nibble of byte 0. For example, byte 1 = 0x12, byte 2 = 0x03 and low
                // nibble 1 give 1+2+0+3+1 = 7, so byte 0 must be 0x71. Bytes 4, 5 and 3 are
                // checked the same way.
                byte testCrc1 = (byte)((_packet[1] & 0x0F) + ((_packet[1] & 0xF0) >> 4) + (_packet[2] & 0x0F) + ((_packet[2] & 0xF0) >> 4) + (_packet[0] & 0x0F));
                byte testCrc2 = (byte)((_packet[4] & 0x0F) + ((_packet[4] & 0xF0) >> 4) + (_packet[5] & 0x0F) + ((_packet[5] & 0xF0) >> 4) + (_packet[3] & 0x0F));

                testCrc1 &= 0x0F;
                testCrc2 &= 0x0F;

                byte crc1 = (byte)(_packet[0] >> 4);
                byte crc2 = (byte)(_packet[3] >> 4);

                return ((testCrc1 == crc1) && (testCrc2 == crc2));
            }
        }

        /// <summary>
        /// Gets the data for sensors 1 and 2.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // The status bytes 0 and 3 and the sequence byte 6 are left out.
                byte[] res = new byte[4];
                res[0] = _packet[1];
                res[1] = _packet[2];
                res[2] = _packet[4];
                res[3] = _packet[5];
                return res;
            }
        }

        /// <summary>
        /// Gets the sample data for Sensor 1.
        /// </summary>
        public double Sensor1
        {
            get
            {
                // The raw value is 13 bits, from 0 to 8191, divided by 204.8 and offset by -20.
                // Raw 4096 gives 0.0, and 8191 gives about 19.995.
                return ((_packet[1] | ((_packet[2] & 0x1F) << 8)) / (1024 / 5.0)) - 20;
            }
        }

        /// <summary>
        /// Gets the sample data for Sensor 2.
        /// </summary>
        public double Sensor2
        {
            get
            {
                return ((_packet[4] | ((_packet[5] & 0x1F) << 8)) / (1024 / 5.0)) - 20;
            }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public byte ErrorCode
        {
            get
            {
                // This shares byte 1 with Sensor1 and Battery, so its meaning depends on the
                // packet type.
                return (byte)(_packet[1] & 0x0F);
            }
        }

        /// <summary>
        /// Gets the Battery sample.
        /// </summary>
        public double Battery
        {
            get
            {
                // Byte 1 scaled onto 0 to 15, so 170 gives 10.0.
                return (_packet[1] / 255.0) * 15;
            }
        }

        /// <summary>
        /// Gets the speed sample.
        /// </summary>
        public double Speed
        {
            get
            {
                // Little-endian tenths, so 0x01F4 (500) gives 50.0.
                return (_packet[4] | (_packet[5] << 8)) / 10.0;
            }
        }

        /// <summary>
        /// Gets a list of samples from the data in this packet type.
        /// </summary>
        public Sample[] Samples
        {
            get
            {
                List<Sample> samples = new List<Sample>();
                // Any exception ends parsing, and the samples gathered so far are still returned.
                try
                {
                    // Ordinary packets yield profiles 1 and 2 plus any flagged events. Special
                    // packets depend on Type. An ErrorCode packet adds nothing, and
                    // Sensor5and6Data yields only profile 5.
                    if (!Status.SpecialPacket)
                    {
                        samples.Add(new Sample(DefaultSamples.Profile_1.Profile, Sensor1));
                        samples.Add(new Sample(DefaultSamples.Profile_2.Profile, Sensor2));
                        if (Status.Ignore)
                        {
                            samples.Add(new Sample(DefaultSamples.Events.Ignore, BitConverter.GetBytes(Int32.MaxValue)));
                        }
                        if (Status.Event)
                        {
                            samples.Add(new Sample(DefaultSamples.Events.Marker, BitConverter.GetBytes(Int32.MaxValue)));
                        }
                        if (Status.Start)
                        {
                            samples.Add(new Sample(DefaultSamples.Events.StartStop, BitConverter.GetBytes(Int32.MaxValue)));
                        }
                    }
                    else
                    {
                        switch (Status.Type)
                        {
                            case PacketType.ErrorCode:

                                break;
                            case PacketType.SpeedAndBattery:
                                samples.Add(new Sample(DefaultSamples.System.Speed, Speed));
                                samples.Add(new Sample(DefaultSamples.System.Battery, Battery));
                                break;
                            case PacketType.Sensor3and4Data:
                                samples.Add(new Sample(DefaultSamples.Profile_3.Profile, Sensor1));
                                samples.Add(new Sample(DefaultSamples.Profile_4.Profile, Sensor2));
                                break;
                            case PacketType.Sensor5and6Data:
                                samples.Add(new Sample(DefaultSamples.Profile_5.Profile, Sensor1));

                                break;

                        }

                    }
                }
                catch
                {
                }
                return samples.ToArray();
            }
        }

        /// <summary>
        /// Gets the Sequence Number for this packet.
        /// </summary>
        public byte SequenceNumber
        {
            get
            {
                return _packet[6];
            }
        }
    }
}
