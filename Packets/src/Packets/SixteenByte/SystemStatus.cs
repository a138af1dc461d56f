/*
 * Decodes a 10-byte system-status payload and a packet's event byte. SystemStatus reads speed from
 * bytes 0-1, battery from byte 2 and four error bitmasks from bytes 3-6, and Samples turns these
 * into a list of samples. The four error classes each wrap one byte with per-bit accessors. Events
 * decodes the flag byte, keeping the last ignore bit, last marker time and last start time in
 * static fields shared by every instance. Its property reads therefore change state that later
 * packets see.
 */
using System;
using System.Collections.Generic;

using FenveDor;

namespace Packets.SixteenByte
{
    #region System Status

    public class SystemStatus
    {
        #region Private Variables

        static bool _ignore = false;

        #endregion

        #region Public Fields

        /// <summary>
        /// These are built from bytes 3-6 in the constructor. Unlike Speed, BatteryVoltage and
        /// Samples, they do not follow later changes to the array.
        /// </summary>
        public LaserError Laser;
        public AccelerometerError Accelerometer;
        public TemperatureError Temperature;
        public DmiError DMI;
        /// <summary>
        /// A view of the caller's array, not a copy.
        /// </summary>
        private ArraySegment<byte> _data;

        #endregion

        #region Constructor

        public SystemStatus(ref byte[] Data, int Offset, int Count)
        {
            // The ArraySegment constructor throws if Offset and Count do not fit the array. The
            // error bytes at Offset+3 to Offset+6 are read straight from Data.
            _data = new ArraySegment<byte>(Data, Offset, Count);
            Laser = new LaserError(Data[Offset + 3]);
            Accelerometer = new AccelerometerError(Data[Offset + 4]);
            Temperature = new TemperatureError(Data[Offset + 5]);
            DMI = new DmiError(Data[Offset + 6]);
        }

        #endregion

        #region Public Properties

        public double Speed
        {
            // The 16-bit little-endian raw value is scaled so that 65535 gives 100.0 and 32768
            // gives about 50.0.
            get { return (_data.Array[_data.Offset] | _data.Array[_data.Offset + 1] << 8) / 655.35; }
        }

        public double BatteryVoltage
        {
            // Linear in byte 2: 0 gives 0.0, 170 gives 10.0 and 255 gives 15.0.
            get { return 15.0 * _data.Array[_data.Offset + 2] / 255.0; }
        }

        public List<Sample> Samples
        {
            get 
            {
                // Speed and battery are always the first two entries. Error samples follow in the
                // order laser, accelerometer, temperature, DMI.
                List<Sample> list = new List<Sample>(2);

                list.Add(new Sample(DefaultSamples.System.Speed, Speed));
                list.Add(new Sample(DefaultSamples.System.Battery, BatteryVoltage));

                #region Laser Error Check

                // Bits 0x01 to 0x10 map to profiles 1-5 and bits 5-7 are ignored, so 0x05 adds
                // laser errors for profiles 1 and 3. Each error sample's value is 0.0; its kind
                // alone identifies the error.
                if (_data.Array[_data.Offset + 3] != 0)
                {
                    if ((_data.Array[_data.Offset + 3] & 0x01) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_1.LaserError, 0.0));
                    if ((_data.Array[_data.Offset + 3] & 0x02) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_2.LaserError, 0.0));
                    if ((_data.Array[_data.Offset + 3] & 0x04) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_3.LaserError, 0.0));
                    if ((_data.Array[_data.Offset + 3] & 0x08) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_4.LaserError, 0.0));
                    if ((_data.Array[_data.Offset + 3] & 0x10) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_5.LaserError, 0.0));
                }

                #endregion

                #region Accelerometer Error Check

                // Same bit-to-profile mapping as the laser byte.
                if (_data.Array[_data.Offset + 4] != 0)
                {
                    if ((_data.Array[_data.Offset + 4] & 0x01) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_1.AccelError, 0.0));
                    if ((_data.Array[_data.Offset + 4] & 0x02) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_2.AccelError, 0.0));
                    if ((_data.Array[_data.Offset + 4] & 0x04) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_3.AccelError, 0.0));
                    if ((_data.Array[_data.Offset + 4] & 0x08) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_4.AccelError, 0.0));
                    if ((_data.Array[_data.Offset + 4] & 0x10) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_5.AccelError, 0.0));
                }

                #endregion

                #region Temperature Error Check

                // Same bit-to-profile mapping for temperature errors.
                if (_data.Array[_data.Offset + 5] != 0)
                {
                    if ((_data.Array[_data.Offset + 5] & 0x01) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_1.TempError, 0.0));
                    if ((_data.Array[_data.Offset + 5] & 0x02) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_2.TempError, 0.0));
                    if ((_data.Array[_data.Offset + 5] & 0x04) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_3.TempError, 0.0));
                    if ((_data.Array[_data.Offset + 5] & 0x08) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_4.TempError, 0.0));
                    if ((_data.Array[_data.Offset + 5] & 0x10) != 0)
                        list.Add(new Sample(DefaultSamples.Profile_5.TempError, 0.0));
                }

                #endregion

                #region DMI Error Check

                // The DMI error sample carries the whole raw byte as its value instead of
                // splitting its bits.
                if (_data.Array[_data.Offset + 6] != 0)
                    list.Add(new Sample(DefaultSamples.System.DMIError, _data.Array[_data.Offset + 6]));

                #endregion

                return list;
            }
        }

        #endregion
    }

    #endregion

    #region Error Messages

    /// <summary>
    /// Per-sensor laser alarm flags, with bits 0x01 to 0x10 for sensors 1-5.
    /// </summary>
    public class LaserError
    {
        #region Fields

        byte _data;

        #endregion

        #region Public Constructor

        public LaserError(byte aData)
        {
            _data = aData;
        }

        #endregion

        #region Public Properties

        public bool LaserAlarm_Sensor1
        {
            get { return (_data & 0x01) != 0; }
        }

        public bool LaserAlarm_Sensor2
        {
            get { return (_data & 0x02) != 0; }
        }

        public bool LaserAlarm_Sensor3
        {
            get { return (_data & 0x04) != 0; }
        }

        public bool LaserAlarm_Sensor4
        {
            get { return (_data & 0x08) != 0; }
        }

        public bool LaserAlarm_Sensor5
        {
            get { return (_data & 0x10) != 0; }
        }

        #endregion
    }

    /// <summary>
    /// Per-sensor accelerometer alarm flags, with bits 0x01 to 0x10 for sensors 1-5.
    /// </summary>
    public class AccelerometerError
    {
        #region Fields

        byte _data;

        #endregion

        #region Public Constructor

        public AccelerometerError(byte aData)
        {
            _data = aData;
        }

        #endregion

        #region Public Properties

        public bool AccelerometerAlarm_Sensor1
        {
            get { return (_data & 0x01) != 0; }
        }

        public bool AccelerometerAlarm_Sensor2
        {
            get { return (_data & 0x02) != 0; }
        }

        public bool AccelerometerAlarm_Sensor3
        {
            get { return (_data & 0x04) != 0; }
        }

        public bool AccelerometerAlarm_Sensor4
        {
            get { return (_data & 0x08) != 0; }
        }

        public bool AccelerometerAlarm_Sensor5
        {
            get { return (_data & 0x10) != 0; }
        }

        #endregion
    }

    /// <summary>
    /// Per-sensor temperature alarm flags, with bits 0x01 to 0x10 for sensors 1-5.
    /// </summary>
    public class TemperatureError
    {
        #region Fields

        byte _data;

        #endregion

        #region Public Constructor

        public TemperatureError(byte aData)
        {
            _data = aData;
        }

        #endregion

        #region Public Properties

        public bool TemperatureAlarm_Sensor1
        {
            get { return (_data & 0x01) != 0; }
        }

        public bool TemperatureAlarm_Sensor2
        {
            get { return (_data & 0x02) != 0; }
        }

        public bool TemperatureAlarm_Sensor3
        {
            get { return (_data & 0x04) != 0; }
        }

        public bool TemperatureAlarm_Sensor4
        {
            get { return (_data & 0x08) != 0; }
        }

        public bool TemperatureAlarm_Sensor5
        {
            get { return (_data & 0x10) != 0; }
        }

        #endregion
    }

    /// <summary>
    /// Exposes only bit 0x01 of the DMI error byte.
    /// </summary>
    public class DmiError
    {
        #region Fields

        byte _data;

        #endregion

        #region Public Constructor

        public DmiError(byte aData)
        {
            _data = aData;
        }

        #endregion

        #region Public Properties

        public bool NoiseDectected
        {
            get { return (_data & 0x01) != 0; }
        }

        #endregion
    }

    #endregion

    #region Events

    /// <summary>
    /// Decodes the event flags: 0x01 start/stop, 0x02 ignore, 0x04 marker and 0x08 extra.
    /// </summary>
    public class Events
    {
        #region Private Variables

        Byte _rawData;

        /// <summary>
        /// Shared by all instances, so ignore changes and marker spacing are tracked across packets
        /// rather than within one.
        /// </summary>
        static Boolean _lastIgnore = false;
        static DateTime _lastMarker = DateTime.Now;
        static DateTime _lastStart = DateTime.Now;
        #endregion

        #region Public Constructor

        public Events(Byte Data)
        {
            _rawData = Data;
        }
        #endregion

        #region Public Properties

        public Boolean NoEvents
        {
            get { return _rawData == 0; }
        }

        public Boolean StartStopEvent
        {
            get 
            {
                // Each read with the bit set updates the shared start time, which holds off
                // markers for the next 750 ms.
                if ((_rawData & 0x01) != 0)
                {
                    _lastStart = DateTime.Now;
                    return true;
                }
                return false;
            }
        }

        public Boolean IgnoreEvent
        {
            get 
            {
                // True only when bit 0x02 differs from the value seen on the previous read by any
                // instance. Bits 0, 1, 1, 0 give false, true, false, true, and a second read on
                // the same packet gives false.
                Boolean ret = (((_rawData & 0x02) != 0) != _lastIgnore);
                _lastIgnore = (_rawData & 0x02) != 0;
                return ret; 
            }
        }

        public Boolean MarkerEvent
        {
            get 
            {
                Boolean result = false;

                // Reported only when bit 0x04 is set and start/stop is clear. More than 500 ms
                // must also have passed since the last reported marker and more than 750 ms since
                // the last start seen. StartStopEvent is read only when the marker bit is set.
                if ((_rawData & 0x04) != 0 && StartStopEvent == false && _lastMarker.AddMilliseconds(500.0) < DateTime.Now && _lastStart.AddMilliseconds(750.0) < DateTime.Now)
                {
                    _lastMarker = DateTime.Now;
                    result = true;
                }

                return result;
            }
        }

        public Boolean ExtraEvent
        {
            get { return (_rawData & 0x08) != 0; }
        }
        #endregion
    }

    #endregion
}
