/*
 * Models a stream of binary samples and the events attached to it. Each sample is a one-byte
 * identifier followed by four data bytes. DefaultSamples maps an identifier to a SampleDescript
 * whose resolution divides the stored 32-bit integer to give a real value. The high nibble of an
 * identifier names the channel and the full byte names the quantity, and Sample decodes five-byte
 * records through DefaultSamples.GetByteIdentifier. Events collects markers, ignore spans and
 * texture starting points, either directly or through AddEvent, and can mirror them, map them onto
 * sample slots, save or load them as XML, or write the markers as fixed binary records.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

namespace FenveDor
{
	/// <summary>
	/// A point event at a distance, exposed to COM with a dual interface and saved by XmlSerializer
	/// as four attributes. Description and Comment start as empty strings rather than null, and
	/// Events.AddMarker relies on an empty Comment to assign its default text.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Marker
	{
		private double _location;
		private ushort _type;
		private string _descrtiption = "";
		private string _comment = "";
		
		[XmlAttribute("Location")]
		public double Location
		{
			get{ return _location; }
			set{ _location = value; }
		}

		[XmlAttribute("Type")]
		public ushort Type
		{
			get{ return _type; }
			set{ _type = value; }
		}
		
		[XmlAttribute("Description")]
		public string Description
		{
			get{ return _descrtiption; }
			set{ _descrtiption = value; }
		}

		[XmlAttribute("Comment")]
		public string Comment
		{
			get{ return _comment; }
			set{ _comment = value; }
		}
		
		/// <summary>
		/// XmlSerializer needs this parameterless constructor; it sets the location to -1, while
		/// the other constructors leave Type at 0 unless it is given.
		/// </summary>
		public Marker(){ Location = -1; }
		
		public Marker(double location)
		{
			Location = location;
		}
		
		public Marker(double location, UInt16 type)
		{
			Location = location;
			Type = type;
		}
	}
	
	/// <summary>
	/// An ignored span given by its start and stop distances. A StartingPoint of -1 means no start
	/// has been recorded yet, which Events.AddEvent uses to tell an opening event from a closing
	/// one.
	/// </summary>
	public class Ignore
	{
		[XmlAttribute("Begin")]
		public double StartingPoint = -1;
		
		[XmlAttribute("End")]
		public double StopingPoint = -1;
		
		public Ignore(){}
	}
	
	/// <summary>
	/// Pairs a sample number with a new station value, both zero by default and saved as XML
	/// attributes.
	/// </summary>
	public class ReStation
	{
		[XmlAttribute("SampleNumber")]
		public uint SampleNumber;
		
		[XmlAttribute("NewStation")]
		public uint NewStation;
		
		public ReStation()
		{
			SampleNumber = 0;
			NewStation = 0;
		}
		
		public ReStation(UInt32 aSampleNumber, UInt32 aNewStation)
		{
			SampleNumber = aSampleNumber;
			NewStation = aNewStation;
		}
	}

	/// <summary>
	/// Root of the XML event file. The three lists are replaced wholesale through the array
	/// properties when the file is read, and are read out as copies when it is written.
	/// </summary>
	[XmlRoot("Events")]
	[Guid("5b766759-de32-11db-8314-0800200c9a66")]
	public class Events
	{
		private List<Marker> _markers = new List<Marker>();
		private List<Ignore> _ignores = new List<Ignore>();
		private List<double> _textures = new List<double>();
		/// <summary>
		/// Holds a half-built ignore span between the opening and the closing Ignore event passed
		/// to AddEvent. It is private, so XmlSerializer does not save it, and a pending start does
		/// not survive a Serialize and Deserialize round trip.
		/// </summary>
		private Ignore _toAdd = new Ignore();

		#region Properties

		/// <summary>
		/// The getter returns a fresh array, so resizing or reassigning that array leaves the list
		/// alone, but the Marker objects inside it are shared. Because XmlElement sits on an array,
		/// each marker is written as its own Markers element with no wrapper element. A null value
		/// makes the List constructor throw; the exception is swallowed and the old list stays.
		/// </summary>
		[XmlElement("Markers")]
		public Marker[] MarkerValues
		{
			get { return this._markers.ToArray(); }
			set{ try{ this._markers = new List<Marker>(value); } catch{} }
		}
		
		/// <summary>
		/// Same copy-out and replace-in rules as MarkerValues, with each span written as its own
		/// Ignores element.
		/// </summary>
		[XmlElement("Ignores")]
		public Ignore[] IgnoreValues
		{
			get { return this._ignores.ToArray(); }
			set{ try{ this._ignores = new List<Ignore>(value); } catch{} }
		}
		
		/// <summary>
		/// Same copy-out and replace-in rules, with each distance written as its own
		/// TextureStartingPoints element.
		/// </summary>
		[XmlElement("TextureStartingPoints")]
		public double[] TextureValues
		{
			get{ return this._textures.ToArray(); }
			set{ try{ this._textures = new List<double>(value); } catch{} }
		}

		#endregion //Properties

		/// <summary>
		/// Gives an unnamed marker a default comment, numbered from the count before it is added.
		/// With two markers already stored, an empty comment becomes "This is event number 3". The
		/// passed marker itself is changed. Since the number follows the count, it can repeat after
		/// RemoveMarkerAt.
		/// </summary>
		public void AddMarker(Marker marker)
		{
			if (marker.Comment == "")
			{
				marker.Comment = "This is event number " + (_markers.Count + 1);
			}

			this._markers.Add(marker);
		}

		/// <summary>
		/// List.RemoveAt throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
		/// </summary>
		public void RemoveMarkerAt(int index)
		{ this._markers.RemoveAt(index); }

		public void AddIgnore(Ignore ignore)
		{ this._ignores.Add(ignore); }

		public void RemoveIgnoreAt(int index)
		{ this._ignores.RemoveAt(index); }

		public void AddTexture(double location)
		{ this._textures.Add(location); }

		public void RemoveTextureAt(int index)
		{ this._textures.RemoveAt(index); }

		/// <summary>
		/// Maps events onto sample slots, where slot i starts at distance i*samplerate and there
		/// are (int)(feet/samplerate)+1 slots. With feet 100 and samplerate 0.25 there are 401
		/// slots, and a marker at 10.3 sets slot 41 to Arrow. Slots with no event keep the default
		/// value of EventDefinition.
		/// </summary>
		public EventDefinition[] ToArray(double feet, double samplerate)
		{
			EventDefinition[] retVal = new EventDefinition[0];

			// If the size cannot be allocated, for example a negative count that throws
			// OverflowException, the exception is swallowed. The empty array is then returned, and
			// the bounds checks below skip every event.
			try
			{ retVal = new EventDefinition[(Int32)(feet / samplerate) + 1]; }
			catch {}

			int index;
			foreach(Marker m in this.MarkerValues)
			{
				// Truncation toward zero sends locations between -samplerate and 0 to slot 0, and
				// out-of-range slots are skipped. Markers are placed before ignores, so an ignore
				// span covering a marker overwrites its slot with IgnoredData.
				index = (int)(m.Location/samplerate);
				if (index >= 0 && index < retVal.Length)
				{ retVal[index] = EventDefinition.Arrow; }
			}

			int start;
			foreach (Ignore i in this.IgnoreValues)
			{
				// The stop slot itself is excluded: a span from 2.0 to 3.0 at 0.25 sets slots 8 to
				// 11 but not 12. A span whose stop lies below its start sets nothing.
				for(start = (int)(i.StartingPoint/samplerate); start < (int)(i.StopingPoint/samplerate); start++)
				{
					if (start >= 0 && start < retVal.Length)
					{ retVal[start] = EventDefinition.IgnoredData; }
				}
			}

			return retVal;
		}

		/// <summary>
		/// Routes one event by identifier. Marker adds a marker, which gets the default comment.
		/// Ignore events alternate between opening and closing a span. TextureStart records a
		/// texture point. Any other value, including StartStop and ReStation, is dropped.
		/// </summary>
		public void AddEvent(double location, byte eventtype)
		{
			switch (eventtype)
			{
				case (byte)DefaultSamples.Events.Identifiers.Marker:
					this.AddMarker(new Marker(location));
					break;

				case (byte)DefaultSamples.Events.Identifiers.Ignore:
					// A StartingPoint of 0 or more means an opening Ignore has been seen, so this
					// one closes it; Ignore at 5 and then at 9 adds the span 5 to 9. If the
					// opening location was negative, StartingPoint stays negative and the next
					// Ignore is again taken as an opening.
					if (this._toAdd.StartingPoint >= 0)
					{
						this._toAdd.StopingPoint = location;
						this._ignores.Add(this._toAdd);
						this._toAdd = new Ignore();
					}
					else
					{ this._toAdd.StartingPoint = location; }
					break;

				case (byte)DefaultSamples.System.Identifiers.TextureStart:
					this.AddTexture(location);
					break;
			}
		}

		/// <summary>
		/// Mirrors every stored location x to distance - x. Ignore starts and stops are swapped so
		/// that start stays at or below stop: with distance 100, the span 10 to 20 becomes 80 to
		/// 90. The pending _toAdd span is not changed.
		/// </summary>
		public void Reverse(double distance)
		{
			foreach(Marker m in _markers)
			{ m.Location = distance - m.Location; }

			double tempstart, tempstop;
			foreach (Ignore i in this._ignores)
			{
				tempstart = i.StartingPoint;
				tempstop = i.StopingPoint;
				i.StartingPoint = distance - tempstop;
				i.StopingPoint = distance - tempstart;
			}

			for (int index = 0; index < this._textures.Count; index++)
			{ this._textures[index] = distance - this._textures[index]; }
		}

		/// <summary>
		/// Writes the XML to path and overwrites any existing file, since append is false.
		/// Exceptions reach the caller.
		/// </summary>
		public void Serialize(string path)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Events));
				TextWriter tw = new StreamWriter(path, false);
				xs.Serialize(tw, this);
				tw.Close();
			}
			catch (Exception)
			{ throw; }
		}

		/// <summary>
		/// Any failure, whether a missing file or malformed XML, returns a new empty Events instead
		/// of throwing, so the caller cannot tell an empty file from a failed read.
		/// </summary>
		public static Events Deserialize(string path)
		{
			Events retVal = new Events();

			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Events));
				TextReader tr = new StreamReader(path);

				try
				{ retVal = (Events)xs.Deserialize(tr); }
				catch (Exception)
				{ }

				tr.Close();
			}
			catch (Exception)
			{ }

			return retVal;
		}

		/// <summary>
		/// Reads from the stream's current position, so a stream that was just written must be
		/// rewound first. The stream is left open, and any failure returns an empty Events.
		/// </summary>
		public static Events Deserialize(MemoryStream ms)
		{
			Events retVal = new Events();

			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Events));

				try
				{ retVal = (Events)xs.Deserialize(ms); }
				catch (Exception)
				{ }
			}
			catch (Exception)
			{ }

			return retVal;
		}

		/// <summary>
		/// Writes one 25-byte record per marker in list order, with no header. Each record holds
		/// the 2-byte Type in machine byte order from BitConverter, then the Comment as 22 ASCII
		/// bytes, space-padded or cut to fit, then a zero byte. ASCII encoding turns characters
		/// outside ASCII into '?'. The bytes go straight to BaseStream.
		/// </summary>
		public void WriteEVN(string path)
		{
			StreamWriter file = new StreamWriter(path);

			byte[] buff;
			foreach (Marker m in this._markers)
			{
				buff = BitConverter.GetBytes(m.Type);
				file.BaseStream.Write(buff, 0, buff.Length);
				buff = Encoding.ASCII.GetBytes(m.Comment.PadRight(22).Substring(0, 22));
				file.BaseStream.Write(buff, 0, buff.Length);
				file.BaseStream.WriteByte(0x00);
			}
			file.Close();
		}
	}

	/// <summary>
	/// An identifier paired with a scaling divisor; Sample.Value divides the raw integer by
	/// Resolution. The (0, 0) pair is what GetByteIdentifier returns for an unknown key.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class SampleDescript
	{
		[XmlAttribute("Identifier")]
		public byte Identifier;

		[XmlAttribute("Resolution")]
		public uint Resolution;

		public SampleDescript()
		{
			Identifier = 0x00;
			Resolution = 0;
		}

		public SampleDescript(byte aIdentifier, UInt32 aResolution)
		{
			Identifier = aIdentifier;
			Resolution = aResolution;
		}
	}

	/// <summary>
	/// Static table of known identifiers grouped by channel. A resolution is a divisor: a raw value
	/// of 16384 is 1.0 at the profile resolution but 0.5 at the texture resolution. Inside this
	/// class, System and Events name the nested classes, so the namespace System or the outer
	/// FenveDor.Events must be written in full here.
	/// </summary>
	public static class DefaultSamples
	{
		#region Standard Data Types

		public const uint Raw_Data_Resolution = 1;
		public const uint Standard_Profile_Resolution = 16384;
		public const uint Standard_Texture_Resolution = 32768;
		public const uint Standard_Distance_Resolution = 8192;
		
		#endregion Standard Data Types

		/// <summary>
		/// Shorthand identifier bytes for frequently used quantities, taken from the nested enums.
		/// </summary>
		public const byte Velocity = (byte)System.Identifiers.Speed;
		public const byte ODS1 = (byte)Profile_1.Identifiers.Profile;
		public const byte ODS2 = (byte)Profile_2.Identifiers.Profile;
		public const byte ODS3 = (byte)Profile_3.Identifiers.Profile;
		public const byte ODS4 = (byte)Profile_4.Identifiers.Profile;
		public const byte ODS5 = (byte)Profile_5.Identifiers.Profile;
		public const byte Gps1 = (byte)GPS.Identifiers.Part_1;
		public const byte Gps2 = (byte)GPS.Identifiers.Part_2;
		public const byte Gps3 = (byte)GPS.Identifiers.Part_3;
		public const byte Gps4 = (byte)GPS.Identifiers.Part_4;

		/// <summary>
		/// Two-level lookup. key &amp; 0xF0 picks the channel and the full key picks the entry:
		/// 0x2D masks to 0x20 and yields Profile_2.LaserError with resolution 8192. A known channel
		/// with an unknown low nibble, such as 0x15, or an unknown channel such as 0x70, falls
		/// through to the default below. Known keys return shared static instances, so changing the
		/// fields of a returned object changes them for every Sample that uses it.
		/// </summary>
		public static SampleDescript GetByteIdentifier(byte key)
		{
			switch (key & 0xF0)
			{
				case System.Channel: 	//System Channel
					switch (key)
					{
						case (byte)System.Identifiers.Speed: return System.Speed;
						case (byte)System.Identifiers.Battery: return System.Battery;
						case (byte)System.Identifiers.DMIError: return System.DMIError;
						case (byte)System.Identifiers.TextureStart: return System.TextureStart;
						case (byte)System.Identifiers.StartRun: return System.StartRun;
						case (byte)System.Identifiers.EndOfRun: return System.EndOfRun;
					}
					break;

				case Profile_1.Channel: //Profile EP1 Channel
					switch (key)
					{
						case (byte)Profile_1.Identifiers.Profile: return Profile_1.Profile;
						case (byte)Profile_1.Identifiers.RawLaser: return Profile_1.RawLaser;
						case (byte)Profile_1.Identifiers.RawAccel: return Profile_1.RawAccel;
						case (byte)Profile_1.Identifiers.Speed: return Profile_1.Speed;
						case (byte)Profile_1.Identifiers.Texture: return Profile_1.Texture;
						case (byte)Profile_1.Identifiers.Laser_A: return Profile_1.Laser_A;
						case (byte)Profile_1.Identifiers.Laser_B: return Profile_1.Laser_B;
						case (byte)Profile_1.Identifiers.Laser_C: return Profile_1.Laser_C;
						case (byte)Profile_1.Identifiers.LaserError: return Profile_1.LaserError;
						case (byte)Profile_1.Identifiers.AccelError: return Profile_1.AccelError;
						case (byte)Profile_1.Identifiers.TempError: return Profile_1.TempError;
					}
					break;

				case Profile_2.Channel: //Profile EP2 Channel
					
					switch (key)
					{
						case (byte)Profile_2.Identifiers.Profile: return Profile_2.Profile;
						case (byte)Profile_2.Identifiers.RawLaser: return Profile_2.RawLaser;
						case (byte)Profile_2.Identifiers.RawAccel: return Profile_2.RawAccel;
						case (byte)Profile_2.Identifiers.Speed: return Profile_2.Speed;
						case (byte)Profile_2.Identifiers.Texture: return Profile_2.Texture;
						case (byte)Profile_2.Identifiers.Laser_A: return Profile_2.Laser_A;
						case (byte)Profile_2.Identifiers.Laser_B: return Profile_2.Laser_B;
						case (byte)Profile_2.Identifiers.Laser_C: return Profile_2.Laser_C;
						case (byte)Profile_2.Identifiers.LaserError: return Profile_2.LaserError;
						case (byte)Profile_2.Identifiers.AccelError: return Profile_2.AccelError;
						case (byte)Profile_2.Identifiers.TempError: return Profile_2.TempError;
					}
					break;

				case Profile_3.Channel: //Profile EP3 Channel
					switch (key)
					{
						case (byte)Profile_3.Identifiers.Profile: return Profile_3.Profile;
						case (byte)Profile_3.Identifiers.RawLaser: return Profile_3.RawLaser;
						case (byte)Profile_3.Identifiers.RawAccel: return Profile_3.RawAccel;
						case (byte)Profile_3.Identifiers.Speed: return Profile_3.Speed;
						case (byte)Profile_3.Identifiers.Texture: return Profile_3.Texture;
						case (byte)Profile_3.Identifiers.Laser_A: return Profile_3.Laser_A;
						case (byte)Profile_3.Identifiers.Laser_B: return Profile_3.Laser_B;
						case (byte)Profile_3.Identifiers.Laser_C: return Profile_3.Laser_C;
						case (byte)Profile_3.Identifiers.LaserError: return Profile_3.LaserError;
						case (byte)Profile_3.Identifiers.AccelError: return Profile_3.AccelError;
						case (byte)Profile_3.Identifiers.TempError: return Profile_3.TempError;
					}
					break;

				case Profile_4.Channel: //Profile EP4 Channel
					switch (key)
					{
						case (byte)Profile_4.Identifiers.Profile: return Profile_4.Profile;
						case (byte)Profile_4.Identifiers.RawLaser: return Profile_4.RawLaser;
						case (byte)Profile_4.Identifiers.RawAccel: return Profile_4.RawAccel;
						case (byte)Profile_4.Identifiers.Speed: return Profile_4.Speed;
						case (byte)Profile_4.Identifiers.Texture: return Profile_4.Texture;
						case (byte)Profile_4.Identifiers.Laser_A: return Profile_4.Laser_A;
						case (byte)Profile_4.Identifiers.Laser_B: return Profile_4.Laser_B;
						case (byte)Profile_4.Identifiers.Laser_C: return Profile_4.Laser_C;
						case (byte)Profile_4.Identifiers.LaserError: return Profile_4.LaserError;
						case (byte)Profile_4.Identifiers.AccelError: return Profile_4.AccelError;
						case (byte)Profile_4.Identifiers.TempError: return Profile_4.TempError;
					}
					break;
				
				case Profile_5.Channel: //Profile EP5 Channel
					switch (key)
					{
						case (byte)Profile_5.Identifiers.Profile: return Profile_5.Profile;
						case (byte)Profile_5.Identifiers.RawLaser: return Profile_5.RawLaser;
						case (byte)Profile_5.Identifiers.RawAccel: return Profile_5.RawAccel;
						case (byte)Profile_5.Identifiers.Speed: return Profile_5.Speed;
						case (byte)Profile_5.Identifiers.Texture: return Profile_5.Texture;
						case (byte)Profile_5.Identifiers.Laser_A: return Profile_5.Laser_A;
						case (byte)Profile_5.Identifiers.Laser_B: return Profile_5.Laser_B;
						case (byte)Profile_5.Identifiers.Laser_C: return Profile_5.Laser_C;
						case (byte)Profile_5.Identifiers.LaserError: return Profile_5.LaserError;
						case (byte)Profile_5.Identifiers.AccelError: return Profile_5.AccelError;
						case (byte)Profile_5.Identifiers.TempError: return Profile_5.TempError;
					}
					break;

				case GPS.Channel: //GPS Channel
					switch (key)
					{
						case (byte)GPS.Identifiers.Part_1: return GPS.Part_1;
						case (byte)GPS.Identifiers.Part_2: return GPS.Part_2;
						case (byte)GPS.Identifiers.Part_3: return GPS.Part_3;
						case (byte)GPS.Identifiers.Part_4: return GPS.Part_4;
					}
					break;

				case Events.Channel: //Event Channel
					switch (key)
					{
						case (byte)Events.Identifiers.Marker: return Events.Marker;
						case (byte)Events.Identifiers.Ignore: return Events.Ignore;
						case (byte)Events.Identifiers.StartStop: return Events.StartStop;
						case (byte)Events.Identifiers.None: return Events.None;
						case (byte)Events.Identifiers.ReStation: return Events.ReStation;
					}
					break;
			}
			// Fallback for unknown keys: a fresh object with identifier 0 and resolution 0.
			return new SampleDescript(0x00, 0);
		}

		#region Class System
		/// <summary>
		/// Channel 0x00. Every identifier of each nested class shares that class's channel in its
		/// high nibble, which the masking in GetByteIdentifier depends on.
		/// </summary>
		public static class System
		{
			public const byte Channel = 0x00;

			#region Samples
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Battery = new SampleDescript((byte)Identifiers.Battery, Standard_Profile_Resolution);
			public static readonly SampleDescript DMIError = new SampleDescript((byte)Identifiers.DMIError, Standard_Distance_Resolution);
			public static readonly SampleDescript TextureStart = new SampleDescript((byte)Identifiers.TextureStart, Standard_Distance_Resolution);
			public static readonly SampleDescript StartRun = new SampleDescript((byte)Identifiers.StartRun, Raw_Data_Resolution);
			public static readonly SampleDescript EndOfRun = new SampleDescript((byte)Identifiers.EndOfRun, Raw_Data_Resolution);
			#endregion Samples
		
			/// <summary>
			/// This enum is byte-backed while the others are int-backed; each value is cast to byte
			/// when it is used.
			/// </summary>
			public enum Identifiers : byte
			{
				Speed = 0x01,
				Battery = 0x02,
				DMIError = 0x06,
				TextureStart = 0x08,
				StartRun = 0x0A,
				EndOfRun = 0x0F
			}
		};
		#endregion Class System
		
		#region Class Profile_1
		/// <summary>
		/// Identifiers 0x11 to 0x1F. Texture uses the texture resolution, the three error entries
		/// use the distance resolution, and the rest use the profile resolution. Profile_2 to
		/// Profile_5 repeat this layout under their own channels.
		/// </summary>
		public static class Profile_1
		{
			public const byte Channel = 0x10;

			#region Samples
			public static readonly SampleDescript Profile = new SampleDescript((byte)Identifiers.Profile, Standard_Profile_Resolution);
			public static readonly SampleDescript RawLaser = new SampleDescript((byte)Identifiers.RawLaser, Standard_Profile_Resolution);
			public static readonly SampleDescript RawAccel = new SampleDescript((byte)Identifiers.RawAccel, Standard_Profile_Resolution);
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Texture = new SampleDescript((byte)Identifiers.Texture, Standard_Texture_Resolution);
			public static readonly SampleDescript Laser_A = new SampleDescript((byte)Identifiers.Laser_A, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_B = new SampleDescript((byte)Identifiers.Laser_B, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_C = new SampleDescript((byte)Identifiers.Laser_C, Standard_Profile_Resolution);
			public static readonly SampleDescript LaserError = new SampleDescript((byte)Identifiers.LaserError, Standard_Distance_Resolution);
			public static readonly SampleDescript AccelError = new SampleDescript((byte)Identifiers.AccelError, Standard_Distance_Resolution);
			public static readonly SampleDescript TempError = new SampleDescript((byte)Identifiers.TempError, Standard_Distance_Resolution);
			#endregion Samples
		
			public enum Identifiers : int
			{
				Profile = 0x11,
				RawLaser = 0x12,
				RawAccel = 0x13,
				Speed = 0x14,
				Texture = 0x19,
				Laser_A = 0x1A,
				Laser_B = 0x1B,
				Laser_C = 0x1C,
				LaserError = 0x1D,
				AccelError = 0x1E,
				TempError = 0x1F,
			};
		};
		#endregion Class Profile_1
		
		#region Class Profile_2
		/// <summary>
		/// Same layout as Profile_1 under channel 0x20.
		/// </summary>
		public static class Profile_2
		{
			public const byte Channel = 0x20;

			#region Samples
			public static readonly SampleDescript Profile = new SampleDescript((byte)Identifiers.Profile, Standard_Profile_Resolution);
			public static readonly SampleDescript RawLaser = new SampleDescript((byte)Identifiers.RawLaser, Standard_Profile_Resolution);
			public static readonly SampleDescript RawAccel = new SampleDescript((byte)Identifiers.RawAccel, Standard_Profile_Resolution);
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Texture = new SampleDescript((byte)Identifiers.Texture, Standard_Texture_Resolution);
			public static readonly SampleDescript Laser_A = new SampleDescript((byte)Identifiers.Laser_A, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_B = new SampleDescript((byte)Identifiers.Laser_B, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_C = new SampleDescript((byte)Identifiers.Laser_C, Standard_Profile_Resolution);
			public static readonly SampleDescript LaserError = new SampleDescript((byte)Identifiers.LaserError, Standard_Distance_Resolution);
			public static readonly SampleDescript AccelError = new SampleDescript((byte)Identifiers.AccelError, Standard_Distance_Resolution);
			public static readonly SampleDescript TempError = new SampleDescript((byte)Identifiers.TempError, Standard_Distance_Resolution);
			#endregion Samples
		
			public enum Identifiers : int
			{
				Profile = 0x21,
				RawLaser = 0x22,
				RawAccel = 0x23,
				Speed = 0x24,
				Texture = 0x29,
				Laser_A = 0x2A,
				Laser_B = 0x2B,
				Laser_C = 0x2C,
				LaserError = 0x2D,
				AccelError = 0x2E,
				TempError = 0x2F
			};
		};
		#endregion Class Profile_2
		
		#region Class Profile_3
		/// <summary>
		/// Same layout as Profile_1 under channel 0x30.
		/// </summary>
		public static class Profile_3
		{
			public const byte Channel = 0x30;

			#region Samples
			public static readonly SampleDescript Profile = new SampleDescript((byte)Identifiers.Profile, Standard_Profile_Resolution);
			public static readonly SampleDescript RawLaser = new SampleDescript((byte)Identifiers.RawLaser, Standard_Profile_Resolution);
			public static readonly SampleDescript RawAccel = new SampleDescript((byte)Identifiers.RawAccel, Standard_Profile_Resolution);
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Texture = new SampleDescript((byte)Identifiers.Texture, Standard_Texture_Resolution);
			public static readonly SampleDescript Laser_A = new SampleDescript((byte)Identifiers.Laser_A, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_B = new SampleDescript((byte)Identifiers.Laser_B, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_C = new SampleDescript((byte)Identifiers.Laser_C, Standard_Profile_Resolution);
			public static readonly SampleDescript LaserError = new SampleDescript((byte)Identifiers.LaserError, Standard_Distance_Resolution);
			public static readonly SampleDescript AccelError = new SampleDescript((byte)Identifiers.AccelError, Standard_Distance_Resolution);
			public static readonly SampleDescript TempError = new SampleDescript((byte)Identifiers.TempError, Standard_Distance_Resolution);
			#endregion Samples
		
			public enum Identifiers : int
			{
				Profile = 0x31,
				RawLaser = 0x32,
				RawAccel = 0x33,
				Speed = 0x34,
				Texture = 0x39,
				Laser_A = 0x3A,
				Laser_B = 0x3B,
				Laser_C = 0x3C,
				LaserError = 0x3D,
				AccelError = 0x3E,
				TempError = 0x3F
			};
		};
		#endregion Class Profile_3
		
		#region Class Profile_4
		/// <summary>
		/// Same layout as Profile_1 under channel 0x40.
		/// </summary>
		public static class Profile_4
		{
			public const byte Channel = 0x40;

			#region Samples
			public static readonly SampleDescript Profile = new SampleDescript((byte)Identifiers.Profile, Standard_Profile_Resolution);
			public static readonly SampleDescript RawLaser = new SampleDescript((byte)Identifiers.RawLaser, Standard_Profile_Resolution);
			public static readonly SampleDescript RawAccel = new SampleDescript((byte)Identifiers.RawAccel, Standard_Profile_Resolution);
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Texture = new SampleDescript((byte)Identifiers.Texture, Standard_Texture_Resolution);
			public static readonly SampleDescript Laser_A = new SampleDescript((byte)Identifiers.Laser_A, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_B = new SampleDescript((byte)Identifiers.Laser_B, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_C = new SampleDescript((byte)Identifiers.Laser_C, Standard_Profile_Resolution);
			public static readonly SampleDescript LaserError = new SampleDescript((byte)Identifiers.LaserError, Standard_Distance_Resolution);
			public static readonly SampleDescript AccelError = new SampleDescript((byte)Identifiers.AccelError, Standard_Distance_Resolution);
			public static readonly SampleDescript TempError = new SampleDescript((byte)Identifiers.TempError, Standard_Distance_Resolution);
			#endregion Samples
		
			public enum Identifiers : int
			{
				Profile = 0x41,
				RawLaser = 0x42,
				RawAccel = 0x43,
				Speed = 0x44,
				Texture = 0x49,
				Laser_A = 0x4A,
				Laser_B = 0x4B,
				Laser_C = 0x4C,
				LaserError = 0x4D,
				AccelError = 0x4E,
				TempError = 0x4F
			};
		};
		#endregion Class Profile_4
		
		#region Class Profile_5
		/// <summary>
		/// Same layout as Profile_1 under channel 0x50.
		/// </summary>
		public static class Profile_5
		{
			public const byte Channel = 0x50;

			#region Samples
			public static readonly SampleDescript Profile = new SampleDescript((byte)Identifiers.Profile, Standard_Profile_Resolution);
			public static readonly SampleDescript RawLaser = new SampleDescript((byte)Identifiers.RawLaser, Standard_Profile_Resolution);
			public static readonly SampleDescript RawAccel = new SampleDescript((byte)Identifiers.RawAccel, Standard_Profile_Resolution);
			public static readonly SampleDescript Speed = new SampleDescript((byte)Identifiers.Speed, Standard_Profile_Resolution);
			public static readonly SampleDescript Texture = new SampleDescript((byte)Identifiers.Texture, Standard_Texture_Resolution);
			public static readonly SampleDescript Laser_A = new SampleDescript((byte)Identifiers.Laser_A, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_B = new SampleDescript((byte)Identifiers.Laser_B, Standard_Profile_Resolution);
			public static readonly SampleDescript Laser_C = new SampleDescript((byte)Identifiers.Laser_C, Standard_Profile_Resolution);
			public static readonly SampleDescript LaserError = new SampleDescript((byte)Identifiers.LaserError, Standard_Distance_Resolution);
			public static readonly SampleDescript AccelError = new SampleDescript((byte)Identifiers.AccelError, Standard_Distance_Resolution);
			public static readonly SampleDescript TempError = new SampleDescript((byte)Identifiers.TempError, Standard_Distance_Resolution);
			#endregion Samples
		
			public enum Identifiers : int
			{
				Profile = 0x51,
				RawLaser = 0x52,
				RawAccel = 0x53,
				Speed = 0x54,
				Texture = 0x59,
				Laser_A = 0x5A,
				Laser_B = 0x5B,
				Laser_C = 0x5C,
				LaserError = 0x5D,
				AccelError = 0x5E,
				TempError = 0x5F
			};
		};
		#endregion Class Profile_5

		#region Class GPS
		/// <summary>
		/// Four parts at resolution 1, so Sample.Value returns the stored integer itself.
		/// </summary>
		public static class GPS
		{
			public const byte Channel = 0xD0;

			#region Samples
			public static readonly SampleDescript Part_1 = new SampleDescript((byte)Identifiers.Part_1, Raw_Data_Resolution);
			public static readonly SampleDescript Part_2 = new SampleDescript((byte)Identifiers.Part_2, Raw_Data_Resolution);
			public static readonly SampleDescript Part_3 = new SampleDescript((byte)Identifiers.Part_3, Raw_Data_Resolution);
			public static readonly SampleDescript Part_4 = new SampleDescript((byte)Identifiers.Part_4, Raw_Data_Resolution);
			#endregion Samples

			public enum Identifiers : int
			{
				Part_1 = 0xD1,
				Part_2 = 0xD2,
				Part_3 = 0xD3,
				Part_4 = 0xD4
			};
		};
		#endregion Class GPS

		#region Class Event
		/// <summary>
		/// Channel 0xE0. DeckEdge, JointValid1 and JointNot1 are other names for the Marker, Ignore
		/// and StartStop identifiers, and None is 0xEF.
		/// </summary>
		public static class Events
		{
			public const byte Channel = 0xE0;
			public const byte DeckEdge = (byte)Identifiers.Marker;
			public const byte JointValid1 = (byte)Identifiers.Ignore;
			public const byte JointNot1 = (byte)Identifiers.StartStop;

			#region Samples
			public static readonly SampleDescript None = new SampleDescript((byte)Identifiers.None, Standard_Distance_Resolution);
			public static readonly SampleDescript Marker = new SampleDescript((byte)Identifiers.Marker, Standard_Distance_Resolution);
			public static readonly SampleDescript Ignore = new SampleDescript((byte)Identifiers.Ignore, Standard_Distance_Resolution);
			public static readonly SampleDescript StartStop = new SampleDescript((byte)Identifiers.StartStop, Standard_Distance_Resolution);
			public static readonly SampleDescript ReStation = new SampleDescript((byte)Identifiers.ReStation, Standard_Distance_Resolution);
			#endregion Samples

			public enum Identifiers : int
			{
				None = 0xEF,
				Marker = 0xE1,
				Ignore = 0xE2,
				StartStop = 0xE3,
				ReStation = 0xE4
			};
		};
		#endregion Class Event
	}

	/// <summary>
	/// One identifier plus four data bytes. The identifier's resolution turns the bytes into a
	/// value, and FiveByteFormat rebuilds the stream record.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Sample
	{
		private SampleDescript _description;
		private byte[] _data = new byte[4];

		/// <summary>
		/// The first byte selects the description. The data is copied only when the record is
		/// exactly five bytes long; otherwise it stays all zero. An empty array throws
		/// IndexOutOfRangeException on aValue[0].
		/// </summary>
		public Sample(byte[] aValue)
		{
			_description = DefaultSamples.GetByteIdentifier(aValue[0]);
			
			if (aValue.Length == 5)
			{ Array.Copy(aValue, 1, this._data, 0, _data.Length); }
		}

		/// <summary>
		/// The data is copied only when it is exactly four bytes long, so the caller's array is
		/// never shared; any other length leaves zeros.
		/// </summary>
		public Sample(SampleDescript aDescription, byte[] aData)
		{
			_description = aDescription;
			if (aData.Length == _data.Length)
			{ Array.Copy(aData, _data, _data.Length); }
		}
		
		/// <summary>
		/// Scales the value and truncates it toward zero: 1.5 at 16384 stores 24576, which Value
		/// reads back as 1.5. A fraction finer than one step is lost, and a scaled result outside
		/// the Int32 range does not round-trip.
		/// </summary>
		public Sample(SampleDescript aDescription, double aData)
		{
			_description = aDescription;
			_data = BitConverter.GetBytes((int)(aData * _description.Resolution));
		}
		
		public byte Identifier
		{ get{ return _description.Identifier; } }

		public uint Resolution
		{ get{ return _description.Resolution; } }

		/// <summary>
		/// The getter returns the internal array, so writing into it changes the sample. The setter
		/// keeps a reference to the given array and ignores arrays that are not four bytes long.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
			set { if (value.Length == 4){ _data = value;} }
		}
		
		/// <summary>
		/// The getter builds a new five-byte array with the identifier first. The setter
		/// re-resolves the identifier and copies the four data bytes, and it ignores any other
		/// length.
		/// </summary>
		public byte[] FiveByteFormat
		{
			get
			{
				byte[] retVal = new byte[5];
				retVal[0] = _description.Identifier;
				retVal[1] = _data[0];
				retVal[2] = _data[1];
				retVal[3] = _data[2];
				retVal[4] = _data[3];
				return retVal;
			}
			set 
			{
				if (value.Length == 5)
				{
					_description = DefaultSamples.GetByteIdentifier(value[0]);
					Array.Copy(value,1,_data,0,_data.Length);
				}
			}
		}
		
		/// <summary>
		/// Reads the bytes as an Int32 in machine byte order and divides by the resolution. With
		/// resolution 0, as for an unknown identifier, the double division gives infinity or NaN.
		/// </summary>
		public double Value
		{ get{ return (double)BitConverter.ToInt32(_data, 0) / _description.Resolution; } }
	}

	/// <summary>
	/// Plain fields, exposed to COM, read back through string properties that each format one
	/// field.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TexasRef
	{
		public char Sufix = ' ';
		public bool Forward = true;
		public int Int;
		public double Dec;

		public string IntString
		{ get { return String.Format("{0:0000}",Int); } }

		public string SufString
		{ get { return Sufix.ToString(); } }

		public string DirString
		{ get { return ((Forward)?"+":"-"); } }

		public string DecString
		{ get{ return String.Format("{0:00.000}",Dec); } }

		/// <summary>
		/// With Int 12, Sufix 'A', Forward false and Dec 3.5 this gives "0012A-03.500". Int is
		/// zero-padded to four digits but printed in full above 9999. The decimal separator follows
		/// the current culture.
		/// </summary>
		public string Formated
		{ get{ return String.Format("{0:0000}{1}{2}{3:00.000}",Int,Sufix,((Forward)?"+":"-"),Dec); } }
	}
}
