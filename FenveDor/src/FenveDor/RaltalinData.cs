/*
 * Holds the metadata and up to five profiles of one recorded run, and reads and writes them as
 * XML. Most properties just store a value, but PrePost, HorizontalCalFactor, AnalysisDir,
 * AnalogFilter, AnitAliasingFilter and SampleRate copy a new value into every non-null profile.
 * The last three also read back a maximum or minimum over the profiles. Events, Speeds and Texture
 * live only in memory, and ApplyReverseFilter uses Speeds to filter each profile. Deserialize
 * swallows every error and returns a fresh default object instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using FenveDor;

namespace FenveDor
{
	/// <summary>
	/// AutoDual builds the COM interface from the public members, so adding or reordering them
	/// changes what COM callers see. The Guid fixes the class identity.
	/// </summary>
	[XmlRoot("RaltalinDataFile")]
	[ClassInterface(ClassInterfaceType.AutoDual), Guid("5b76675b-de32-11db-8314-0800200c9a66")]
	public class RaltalinData
	{
		/// <summary>
		/// The slots may hold null, and every loop here skips null entries. The Profile_N lookups
		/// search by identifier rather than by index.
		/// </summary>
		[XmlElement("Profiles")]
		public Profile[] Profiles = new Profile[5];

		/// <summary>
		/// These members are left out of the XML, so after Deserialize they are only the empty
		/// objects from these initializers.
		/// </summary>
		[XmlIgnore] public Events Events = new Events();

		[XmlIgnore] public Speeds Speeds = new Speeds();
		[XmlIgnore] public TextureData Texture = new TextureData();
		
		[XmlElement("UserParameters")]
		public string[] UserParameter = new string[256];

		private string _filepath = "";
		private string _version = "5.3";
		private DateTime _userModified = DateTime.MinValue;
		private string _serialNumber = "";
		private string _modelNumber = "";
		private ProfilerType _type = ProfilerType.Lightweight;
		private string _operator = "";
		private string _company = "";
		private string _certificationNumber = "";
		private string _certificationDate = "";
		private DateTime _collectedDateTime = DateTime.MinValue;
		/// <summary>
		/// Defaults to Feet, the enum's first member, so BeginningReference reads and writes plain
		/// feet until units are set.
		/// </summary>
		private LinearUnits _referenceUnits;
		/// <summary>
		/// Always held in feet; BeginningReference converts to and from ReferenceUnits on each
		/// access.
		/// </summary>
		private double _beginningReferenceFt = 0;
		private CollectionDirection _collectionDirection;
		private int _analysisStart = 0;
		private int _analysisEnd = 0;
		private AnalysisDirection _analysisDirection;
		private TexasRef _texasReference = new TexasRef();
		private string _texasFilename = "";
		private string _district = "";
		private string _job = "";
		private string _county = "";
		private string _division = "";
		private string _resident = "";
		private string _pavement = "";
		private string _lane = "";
		/// <summary>
		/// Fallback speed for ApplyReverseFilter when no speeds were recorded.
		/// </summary>
		private double _targetSpeed = 10;
		private string _wheelPath = "";
		private string _route = "";
		private string _pass = "";
		private string _comments = "";
		private double _prePost;
		private double _horizontalCalFactor;

		public RaltalinData()
		{
			// Deserialization runs this constructor too, so a file without a CollectedDateTime
			// element keeps the load time instead of MinValue.
			CollectedDateTime = DateTime.Now;
		}

		[XmlElement("FilePath")]
		public string FilePath
		{
			get { return _filepath; }
			set { _filepath = value; }
		}

		[XmlElement("Version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		[XmlElement("UserModified")]
		public DateTime UserModified
		{			
			set { _userModified = value; }
			get { return _userModified; }
		}

		[XmlIgnore]
		public Profile Profile_1
		{
			get
			{
				// Matches on the identifier of the corresponding DefaultSamples entry. With no
				// match, a new Profile is returned that is not in Profiles, so changes made
				// through it are lost. Profile_2 to Profile_5 follow the same rule.
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null && Profiles[i].Identifier.Identifier == FenveDor.DefaultSamples.Profile_1.Profile.Identifier)
						return Profiles[i];
				}
				return new Profile();
			}
		}

		[XmlIgnore]
		public Profile Profile_2
		{
			get
			{
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null && Profiles[i].Identifier.Identifier == FenveDor.DefaultSamples.Profile_2.Profile.Identifier)
						return Profiles[i];
				}
				return new Profile();
			}
		}

		[XmlIgnore]
		public Profile Profile_3
		{
			get
			{
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null && Profiles[i].Identifier.Identifier == FenveDor.DefaultSamples.Profile_3.Profile.Identifier)
						return Profiles[i];
				}
				return new Profile();
			}
		}

		[XmlIgnore]
		public Profile Profile_4
		{
			get
			{
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null && Profiles[i].Identifier.Identifier == FenveDor.DefaultSamples.Profile_4.Profile.Identifier)
						return Profiles[i];
				}
				return new Profile();
			}
		}

		[XmlIgnore]
		public Profile Profile_5
		{
			get
			{
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null && Profiles[i].Identifier.Identifier == FenveDor.DefaultSamples.Profile_5.Profile.Identifier)
						return Profiles[i];
				}
				return new Profile();
			}
		}

		[XmlElement("SerialNumber")]
		public string SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		[XmlElement("ModelNumber")]
		public string ModelNumber
		{
			get { return _modelNumber; }
			set { _modelNumber = value; }
		}

		[XmlElement("Type")]
		public ProfilerType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		[XmlElement("Operator")]
		public string Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}

		[XmlElement("Company")]
		public string Company
		{
			get { return _company; }
			set { _company = value; }
		}

		[XmlElement("CertificationNumber")]
		public string CertificationNumber
		{
			get { return _certificationNumber; }
			set { _certificationNumber = value; }
		}

		[XmlElement("CertificationDate")]
		public string CertificationDate
		{
			get { return _certificationDate; }
			set { _certificationDate = value; }
		}

		[XmlElement("CollectedDateTime")]
		public DateTime CollectedDateTime
		{
			get { return _collectedDateTime; }
			set { _collectedDateTime = value; }
		}

		[XmlElement("ReferenceUnits")]
		public LinearUnits ReferenceUnits
		{
			get { return _referenceUnits; }
			set { _referenceUnits = value; }
		}

		[XmlElement("BeginningReference")]
		public double BeginningReference
		{
			get 
			{				
				// Converts the stored feet into the current units. For example, with 100 stored
				// under Feet, switching ReferenceUnits to Meters makes this return 100 *
				// FEET_TO_METERS; the stored value is unchanged.
				double ans = 0;
				switch (ReferenceUnits)
				{
					case LinearUnits.Feet: ans = _beginningReferenceFt; break;
					case LinearUnits.Kilometers: ans = _beginningReferenceFt * FenveDor.Analysis.Conversions.FEET_TO_KILOMETERS; break;
					case LinearUnits.Meters: ans = _beginningReferenceFt * FenveDor.Analysis.Conversions.FEET_TO_METERS; break;
					case LinearUnits.Miles: ans = _beginningReferenceFt * FenveDor.Analysis.Conversions.FEET_TO_MILES; break;
				}
				return ans;
			}
			set 
			{
				// Converts with the units in force at the moment of the set, so ReferenceUnits
				// must be set first. When loading XML, ReferenceUnits has to be read before this
				// element.
				switch (ReferenceUnits)
				{
					case LinearUnits.Feet: _beginningReferenceFt = value;break;
					case LinearUnits.Kilometers: _beginningReferenceFt = value * FenveDor.Analysis.Conversions.KILOMETERS_TO_FEET; break;
					case LinearUnits.Meters: _beginningReferenceFt = value * FenveDor.Analysis.Conversions.METERS_TO_FEET; break;
					case LinearUnits.Miles: _beginningReferenceFt = value * FenveDor.Analysis.Conversions.MILES_TO_FEET; break;
				}
			}
		}

		[XmlElement("CollectionDirection")]
		public CollectionDirection CollectionDir
		{
			get { return _collectionDirection; }
			set { _collectionDirection = value; }
		}

		[XmlElement("AnalysisStart")]
		public int AnalysisStart
		{
			get { return _analysisStart; }
			set { _analysisStart = value; }
		}

		[XmlElement("AnalysisEnd")]
		public int AnalysisEnd
		{
			get { return _analysisEnd; }
			set { _analysisEnd = value; }
		}

		[XmlElement("AnalysisDirection")]
		public AnalysisDirection AnalysisDir
		{
			get { return _analysisDirection; }
			set 
			{ 
				_analysisDirection = value;
				// Only profiles present now receive the direction; profiles placed in Profiles
				// later keep their own. PrePost and HorizontalCalFactor behave the same way.
				for (int i = 0; i < Profiles.Length; i++)
				{
					if (Profiles[i] != null)
						Profiles[i].AnalysisDir = value;
				}
			}
		}

		[XmlElement("TargetSpeed")]
		public double TargetSpeed
		{
			get { return _targetSpeed; }
			set { _targetSpeed = value; }
		}


		[XmlElement("TexasProFilename")]
		public string TexasProFilename
		{
			get 
			{
				if (_texasFilename == "")
				{
					try
					{
						// FileInfo throws on an empty or invalid FilePath; the exception is
						// swallowed, the name stays empty and derivation is tried again on the
						// next read.
						FileInfo f = new FileInfo(_filepath);
						// Trims every leading '1' and '2' and then swaps the extension, so
						// "12run.adf" becomes "run.PRO". The result is cached once it is
						// non-empty.
						_texasFilename = f.Name.TrimStart(new char[] { '1', '2' });
						// If the name has no extension, Replace receives an empty string and
						// throws. The trimmed name already stored then becomes the result.
						_texasFilename = _texasFilename.Replace(f.Extension, ".PRO");
					}
					catch (Exception)
					{
					}
				}
				return _texasFilename; 
			}
			set { _texasFilename = value; }
		}

		[XmlElement("TexasReference")]
		public TexasRef TexasReference
		{
			get { return _texasReference; }
			set { _texasReference = value; }
		}

		[XmlIgnore]
		public string TexasRefString
		{
			set
			{
				// Expects digits, one suffix character, a sign and a decimal. For example,
				// "123A+45.6" splits into "123A" and "45.6", giving Int 123, Sufix 'A', Forward
				// true and Dec 45.6. Input with no sign or with more than one is silently ignored.
				// A malformed part makes Substring or Convert throw.
				if ( value.Contains("+") ||  value.Contains("-"))
				{
					string[] refVals = value.Split(new char[] { '+', '-' });
					if (refVals.Length == 2)
					{
						_texasReference.Int = Convert.ToInt32(refVals[0].Substring(0, refVals[0].Length - 1));
						_texasReference.Sufix = Convert.ToChar(refVals[0].Substring(refVals[0].Length - 1, 1));
						_texasReference.Forward = value.Contains("+");
						_texasReference.Dec = Convert.ToDouble(refVals[1]);
					}
				}
			}
			get { return _texasReference.Formated; }
		}

		[XmlElement("District")]
		public string District
		{
			get { return _district; }
			set { _district = value; }
		}

		[XmlElement("Job")]
		public string Job
		{
			get { return _job; }
			set { _job = value; }
		}

		[XmlElement("County")]
		public string County
		{
			get { return _county; }
			set { _county = value; }
		}

		[XmlElement("Division")]
		public string Division
		{
			get { return _division; }
			set { _division = value; }
		}

		[XmlElement("Resident")]
		public string Resident
		{
			get { return _resident; }
			set { _resident = value; }
		}

		[XmlElement("Pavement")]
		public string Pavement
		{
			get { return _pavement; }
			set { _pavement = value; }
		}

		[XmlElement("Lane")]
		public string Lane
		{
			get { return _lane; }
			set { _lane = value; }
		}

		[XmlElement("WheelPath")]
		public string WheelPath
		{
			get { return _wheelPath; }
			set { _wheelPath = value; }
		}

		[XmlElement("Pass")]
		public string Pass
		{
			get { return _pass; }
			set { _pass = value; }
		}

		[XmlElement("Comments")]
		public string Comments
		{
			get { return _comments; }
			set { _comments = value; }
		}

		[XmlElement("Route")]
		public string Route
		{
			get { return _route; }
			set { _route = value; }
		}

		[XmlElement("PrePost")]
		public double PrePost
		{
			get { return _prePost; }
			set
			{
				_prePost = value;
				foreach (Profile profile in Profiles)
				{
					if (profile != null)
						profile.PrePostRun = value;
				}
			}
		}

		/// <summary>
		/// Horizontal calibration factor, applied to every profile.
		/// </summary>
		[XmlElement("HorizontalCalFactor")]
		public double HorizontalCalFactor
		{
			get { return _horizontalCalFactor; }
			set
			{
				_horizontalCalFactor = value;
				foreach (Profile profile in Profiles)
				{
					if (profile!=null)
						profile.HorizontalCalibrationFactor = value;
				}
			}
		}

		/// <summary>
		/// The analog filter
		/// </summary>
		[XmlIgnore]
		public double AnalogFilter
		{
			get
			{
				// Returns the largest filter value among the profiles, or 0 when there are none.
				// Because the search starts at 0, negative values also read as 0.
				// AnitAliasingFilter uses the same rule.
				double max = 0;
				foreach (Profile pf in Profiles)
				{
					if ((pf != null) && (pf.AnalogFilter > max))
						max = pf.AnalogFilter;					
				}
				return max;
			}
			set
			{ 
				foreach (Profile pf in Profiles)
				{
					if (pf != null)				
						pf.AnalogFilter = value;
				}				
			}
		}

		/// <summary>
		/// Antialiasing filter
		/// </summary>
		[XmlIgnore]
		public int AnitAliasingFilter
		{
			get 
			{
				int max = 0;
				foreach (Profile pf in Profiles)
				{
					if ((pf != null) && (pf.AntiAliasing > max))
						max = pf.AntiAliasing;
				}
				return max;				
			}
			set
			{
				foreach (Profile pf in Profiles)
				{
					if (pf != null)
						pf.AntiAliasing = value;
				}
			}
		}

		[XmlIgnore]
		public double Distance
		{
					get 
					{
						// Returns the longest CollectionFeet among the profiles, or 0 when there
						// are none, without any conversion by ReferenceUnits.
						double max = 0;
						foreach (Profile pf in Profiles)
						{
							if ((pf != null) && (pf.CollectionFeet > max))
								max = pf.CollectionFeet;
						}
						return max;
					}
		}

		public double SampleRate
		{
			get
			{
				// Takes the smallest rate among the profiles. With no profile present, min stays
				// at double.MaxValue and the default FenveDor.SampleRate.Standard is returned. The
				// default is named in full because this property shadows the class name.
				double min = double.MaxValue;
				foreach (Profile pf in Profiles)
				{
					if ((pf != null) && (pf.SampleRate < min))
						min = pf.SampleRate;
				}
				if (min == double.MaxValue)
					return FenveDor.SampleRate.Standard;
				else
					return min;
			}
			set
			{ foreach (Profile pf in Profiles)
			{
				if (pf != null)
					pf.SampleRate = value;
			}
			}
		}		

		public void ApplyReverseFilter()
		{
			// Speeds.Average is 0 when nothing was recorded, so _targetSpeed is used instead.
			// Every profile is then filtered with this same speed.
			double targetSpeed = Speeds.Average;
			if (targetSpeed == 0)
				targetSpeed = _targetSpeed;
			for (int i = 0; i < Profiles.Length; i++)
			{
				if (Profiles[i] != null)
					Profiles[i].ReverseFilterData(targetSpeed);
			}			
		}				

		public void Serialize(string path)
		{
			// Writes UTF-8 and overwrites any existing file. The finally block closes the writer
			// even when serialization throws, and the exception still reaches the caller.
			XmlSerializer xs = new XmlSerializer(typeof(RaltalinData));
			TextWriter tw = new StreamWriter(path, false, System.Text.Encoding.UTF8);
			try
			{
				xs.Serialize(tw, this);
			}
			finally
			{
				tw.Close();
			}
		}

		public static RaltalinData Deserialize(string path)
		{
			// Starting from a default object means a missing file, an unreadable stream or invalid
			// XML all return defaults with no error reported.
			RaltalinData profiles = new RaltalinData();
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(RaltalinData));
				TextReader tr = new StreamReader(path);
				try
				{
					profiles = (RaltalinData)xs.Deserialize(tr);
				}
				catch (Exception)
				{
				}
				tr.Close();
			}
			catch
			{
			}
			return profiles;
		}

		public static RaltalinData Deserialize(MemoryStream ms)
		{
			// Reads from the stream's current position and closes the stream whether parsing
			// succeeded or not, so the caller cannot reuse it.
			RaltalinData profiles = new RaltalinData();
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(RaltalinData));
				try
				{
					profiles = (RaltalinData)xs.Deserialize(ms);
				}
				catch (Exception)
				{
				}
				ms.Close();
			}
			catch
			{
			}
			return profiles;
		}

		public RaltalinData Copy()
		{
			// MemberwiseClone is shallow, so Profiles, UserParameter, Events, Speeds, Texture and
			// TexasReference stay shared with the original. Setting PrePost on the copy therefore
			// also changes the original's profiles.
			return (RaltalinData)MemberwiseClone();
		}
	}
}
