/*
 * Holds one complete set of configuration values with built-in defaults and moves it between three
 * forms: an XML file handled by XmlSerializer, the in-memory object that callers edit, and a
 * comma-separated positional text record built by WriteSetup52. Deserialize starts from a
 * default-constructed instance and swaps in the file's contents, so callers always get an object
 * back even when reading fails. Serialize stamps the target path and the save time into the object
 * before writing it. Most properties are plain wrappers over private fields, and the Sensors_
 * properties all forward to the shared SlavesEnabled object. WriteSetup52 reads those private
 * fields and the public fields directly, in one fixed order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace FileFormats
{
	/// <summary>
	/// XmlSerializer stores only public fields and public read/write properties, so private fields
	/// reach the XML only through their wrapper properties. Private fields with no property, such
	/// as Reports_gps, Reports_analysis_display and _calpro_bband_position, always keep their
	/// initializer values after loading.
	/// </summary>
	[XmlRoot("Setup")]
	public class Setup
	{

		/// <summary>
		/// Holds DateTime.MinValue until Serialize sets it to the local time of the save.
		/// </summary>
		public DateTime LastUpdate;

		/// <summary>
		/// Original variables form setup52.dat
		/// </summary>
		public string SetupFullPath = @"C:\Setup.xml";
		public string ProjectDirectory = @"C:\Jobs";
		/// <summary>
		/// Only English is tested anywhere here, so Units_Metric and the "M" marker in WriteSetup52
		/// apply to every other value.
		/// </summary>
		public SetupUnits Units;
		public CommunicationsPort Profiler_Communications
		{
			get { return _profiler_communications; }
			set { _profiler_communications = value; }
		}
		public bool InputFormat_DualTrackTrackEnabled
		{
			get {return _input_dual;}
			set {_input_dual = value;}
		}
		/// <summary>
		/// Every Sensors_ property reads and writes this object, so it must stay non-null or those
		/// accessors throw NullReferenceException. Its flags appear in the XML twice: once inside
		/// this element and once in each Sensors_ element.
		/// </summary>
		public SetupSlaves SlavesEnabled = new SetupSlaves();
		public bool HiResEnabled = true;
		public bool Index_IRIRN
		{
			get { return _index_iri_rn; }
			set { _index_iri_rn = value; }
		}
		public bool Index_HRI
		{
			get { return _index_hri; }
			set { _index_hri = value; }
		}
		public bool Index_RQI
		{
			get { return _index_rqi; }
			set { _index_rqi = value; }
		}
		public bool Index_CalProSimulation
		{
			get { return _index_calpro_sim; }
			set { _index_calpro_sim = value; }
		}
		public bool Index_StraightedeSimulation
		{
			get { return _index_roll_straight; }
			set { _index_roll_straight = value; }
		}
		public bool Analysis_HTML
		{
			get { return _analysis_html; }
			set { _analysis_html = value; }
		}
		public bool Analysis_CSV
		{
			get { return _analysis_csv; }
			set { _analysis_csv = value; }
		}
		public bool Analysis_ASCII
		{
			get { return _analysis_ascii; }
			set { _analysis_ascii = value; }
		}
		public bool Analysis_OhioFlat
		{
			get { return _analysis_OhioFlat; }
			set { _analysis_OhioFlat = value; }
		}
		/// <summary>
		/// The ComArg, ComIrq and Com_ strings are written into the positional record verbatim,
		/// without quoting. A value that contains a comma would therefore add a field and shift
		/// every later position.
		/// </summary>
		public string ComArg_0 = "0.3";
		public string ComArg_1 = "4";
		public string ComArg_2 = "8";
		public string ComArg_3 = "300";
		public string ComArg_4 = "24";
		public string ComArg_5;
		public string ComArg_6;
		public string ComArg_7;
		public string Com_SrlPrt = "0";
		public string ComIrq_0 = "4";
		public string ComIrq_1 = "3";
		public string ComIrq_2 = "4";
		public string ComIrq_3 = "3";
		public string Com_PrnType = "1";
		public PrinterTypes Printer_Type
		{
			get { return _printer_type; }
			set { _printer_type = value; }
		}
		public string Com_Baud = "9";
		public string Com_PrnPort = "0";
		public PrinterPorts Printer_Port
		{
			get { return _printer_port; }
			set { _printer_port = value; }
		}
		/// <summary>
		/// WriteSetup52 formats this value with three decimals, so the default 79.92 is written as
		/// "79.920".
		/// </summary>
		public double HorizCalFact = 79.92;
		public double VertCalOne = 1.0;
		public double VertCalTwo = 1.0;
		public int HorzScale = 300;
		public double PaperFactor = 1.8;
		public double VertOffset;
		public int Drive=1;
		public bool Output_Profile
		{
			get { return _output_profile; }
			set { _output_profile = value; }
		}
		public bool Output_Summary
		{
			get { return _output_summary; }
			set { _output_summary = value; }
		}
		public bool Output_LongFormHeader
		{
			get { return _output_longform; }
			set { _output_longform = value; }
		}
		public bool Output_ShortSegSummary
		{
			get { return _output_shortseg; }
			set { _output_shortseg = value; }
		}
		public bool Output_DisplayPlots
		{
			get { return _output_displayPlots; }
			set { _output_displayPlots = value; }
		}
		/// <summary>
		/// Wraps _output_horizCalFact, which is independent of the public HorizCalFact field and
		/// starts at 0.
		/// </summary>
		public double Output_HoizontalScale
		{
			get { return _output_horizCalFact; }
			set { _output_horizCalFact = value; }
		}
		public bool Files_ASCII
		{
			get { return _files_ascii; }
			set { _files_ascii = value; }
		}
		public bool Files_PRO
		{
			get { return _files_pro; }
			set { _files_pro = value; }
		}
		public bool Files_ERD
		{
			get { return _files_erd; }
			set { _files_erd = value; }
		}
		public bool Files_GPS
		{
			get { return _files_gps; }
			set { _files_gps = value; }
		}
		/// <summary>
		/// Feet and meter values are kept as separate numbers, and nothing here converts between
		/// them. Changing one leaves its partner as it was, so the defaults of 528 ft and 100 m
		/// agree only until one of them is edited.
		/// </summary>
		public long Reduction_Length_Feet
		{
			get { return _reduction_length_feet; }
			set { _reduction_length_feet = value; }
		}
		public long Reduction_Length_Meters
		{
			get { return _reduction_length_meters; }
			set { _reduction_length_meters = value; }
		}
		public long Reduction_ShortSegLength_Feet
		{
			get { return _reduction_shortseg_feet; }
			set { _reduction_shortseg_feet = value; }
		}
		public long Reduction_ShortSegLength_Meters
		{
			get { return _reduction_shortseg_meters; }
			set { _reduction_shortseg_meters = value; }
		}
		public bool Reduction_StaticSegments
		{
			get { return _reduction_holdseglength; }
			set { _reduction_holdseglength = value; }
		}
		public double Bump_Width_Feet
		{
			get { return _bump_width_feet; }
			set { _bump_width_feet = value; }
		}
		public double Bump_Width_Meters
		{
			get { return _bump_width_meters; }
			set { _bump_width_meters = value; }
		}
		public double Bump_Height_Inches
		{
			get { return _bump_height_inches; }
			set { _bump_height_inches = value; }
		}
		public double Bump_Height_MM
		{
			get { return _bump_height_mm; }
			set { _bump_height_mm = value; }
		}
		public bool Bump_BumpDetection
		{
			get { return _bump_bump_on; }
			set { _bump_bump_on = value; }
		}
		public bool Bump_DipDetection
		{
			get { return _bump_dip_on; }
			set { _bump_dip_on = value; }
		}
		public double Filter_HighPass_Feet
		{
			get { return _filter_high_feet; }
			set { _filter_high_feet = value; }
		}
		public double Filter_HighPass_Meters
		{
			get { return _filter_high_meters; }
			set { _filter_high_meters = value; }
		}
		public double Filter_LowPass_Feet
		{
			get { return _filter_low_feet; }
			set { _filter_low_feet = value; }
		}
		public double Filter_LowPass_Meters
		{
			get { return _filter_low_meters; }
			set { _filter_low_meters = value; }
		}
		public bool Filter_MovingAverage
		{
			get { return _filter_moving_ave; }
			set { _filter_moving_ave = value; }
		}
		public bool Filter_Debris
		{
			get { return _filter_debris; }
			set { _filter_debris = value; }
		}
		public double Straightedge_Length_Feet
		{
			get { return _straight_length_feet; }
			set { _straight_length_feet = value; }
		}
		public double Straightedge_Length_Meters
		{
			get { return _straight_length_meters; }
			set { _straight_length_meters = value; }
		}
		public double Straightedge_Limit_Inches
		{
			get { return _straight_spec_inches; }
			set { _straight_spec_inches = value; }
		}
		public double Straightedge_Limit_MM
		{
			get { return _straight_spec_mm; }
			set { _straight_spec_mm = value; }
		}
		public double CalPro_Width_Inches
		{
			get { return _calpro_bband_width_inches; }
			set { _calpro_bband_width_inches = value; }
		}
		public double CalPro_Width_MM
		{
			get { return _calpro_bband_width_mm; }
			set { _calpro_bband_width_mm = value; }
		}
		public double CalPro_MinScallopHeight_Inches
		{
			get { return _calpro_bband_min_height_inches; }
			set { _calpro_bband_min_height_inches = value; }
		}
		public double CalPro_MinScallopHeight_MM
		{
			get { return _calpro_bband_min_height_mm; }
			set { _calpro_bband_min_height_mm = value; }
		}
		public double CalPro_MinScallopWidth_Feet
		{
			get { return _calpro_bband_min_width_feet; }
			set { _calpro_bband_min_width_feet = value; }
		}
		public double CalPro_MinScallopWidth_Meters
		{
			get { return _calpro_bband_min_width_meters; }
			set { _calpro_bband_min_width_meters = value; }
		}
		public double CalPro_Rounding_Inches
		{
			get { return _calpro_bband_rounding_inches; }
			set { _calpro_bband_rounding_inches = value; }
		}
		public double CalPro_Rounding_MM
		{
			get { return _calpro_bband_rounding_mm; }
			set { _calpro_bband_rounding_mm = value; }
		}
		public bool CalPro_CountScallopsOnce
		{
			get { return _calpro_bband_end_scallops; }
			set { _calpro_bband_end_scallops = value; }
		}
		[XmlIgnore]
		public bool Units_English
		{
			// Get-only and XmlIgnore, so this is recomputed from Units each time and never stored.
			get { return this.Units == SetupUnits.English ; }
		}
		[XmlIgnore]
		public bool Units_Metric
		{
			get { return ! this.Units_English ; }
		}
		/// <summary>
		/// The Sensors_ properties have no storage of their own. A change made through one of them
		/// is the same change as editing SlavesEnabled directly.
		/// </summary>
		public bool Sensors_ODS1Profile
		{
			get {return SlavesEnabled.ODS_1;}
			set { SlavesEnabled.ODS_1 = value;}
		}
		public bool Sensors_ODS2Profile
		{
			get { return SlavesEnabled.ODS_2; }
			set { SlavesEnabled.ODS_2 = value; }
		}
		public bool Sensors_SwitchPod
		{
			get { return SlavesEnabled.SwitchPod; }
			set { SlavesEnabled.SwitchPod = value; }
		}
		public bool Sensors_AutoStartStop
		{
			get { return SlavesEnabled.AutoStart; }
			set { SlavesEnabled.AutoStart = value; }
		}
		public bool Sensors_AutoPaint
		{
			get { return SlavesEnabled.AutoPaint; }
			set { SlavesEnabled.AutoPaint = value; }
		}
		public bool Sensors_AuxSensor
		{
			get { return SlavesEnabled.AuxSensor; }
			set { SlavesEnabled.AuxSensor = value; }
		}
		public bool Sensors_GPSReciver
		{
			get { return SlavesEnabled.GPS_Receiver; }
			set { SlavesEnabled.GPS_Receiver = value; }
		}
		public bool Sensors_ODS1Texture
		{
			get { return SlavesEnabled.TextureTrack_1; }
			set { SlavesEnabled.TextureTrack_1 = value; }
		}
		public bool Sensors_ODS2Texture
		{
			get { return SlavesEnabled.TextureTrack_2; }
			set { SlavesEnabled.TextureTrack_2 = value; }
		}
		public string Identification_OperatorName
		{
			get { return _id_operator; }
			set { _id_operator = value; }
		}
		public string Identification_CompanyName
		{
			get { return _id_company; }
			set { _id_company = value; }
		}
		public string Identification_CertificationNumber
		{
			get { return _id_certnum; }
			set { _id_certnum = value; }
		}
		public string Identification_CertificationDate
		{
			get { return _id_certdate; }
			set { _id_certdate = value; }
		}
		/// <summary>
		/// Each _E/_M pair is stored independently, just like the reduction lengths. For example,
		/// 1.0 inch and 25.4 mm match only while both keep their defaults.
		/// </summary>
		public double Calibrate_Length_E = 528.0;
		public double Calibrate_Length_M = 100.0;
		public double Calibrate_Height_E = 1.0;
		public double Calibrate_Height_M = 25.4;
		public double Block_One_Inch_E = 1.0;
		public double Block_Half_Inch_E = 0.5;
		public double Block_Quarter_Inch_E = 0.25;
		public double Block_One_Inch_M = 25.4;
		public double Block_Half_Inch_M = 12.7;
		public double Block_Quarter_Inch_M = 6.35;
		public double Bounce_IRI_Limit = 25;
		public double Bounce_RQI_Limit = 10;
		public int Mill_fill_ski_type = 0;
		public int Mill_fill_ski_length_e = 30;
		public int Mill_fill_ski_length_m = 9;
		public int Mill_fill_action = 0;
		public double Mill_fill_depth_e = 1.0;
		public double Mill_fill_depth_m = 25.4;
		bool _input_dual = true;
		bool _index_hri = false;
		bool _index_rqi = false;
		bool _index_roll_straight = false;
		bool _index_iri_rn = true;
		bool _index_calpro_sim = true;
		bool _analysis_ascii = false;
		bool _analysis_html = false;
		bool _analysis_csv = false;
		bool _analysis_OhioFlat = false;
		PrinterTypes _printer_type = PrinterTypes.Printex_420;
		PrinterPorts _printer_port;
		/// <summary>
		/// Private with no wrapper property, so this is never loaded from XML and WriteSetup52
		/// always writes "T" for it.
		/// </summary>
		bool Reports_analysis_display = true;
		bool Reports_gps = false;
		bool _output_profile = true;
		bool _output_summary = true;
		bool _output_longform = true;
		bool _output_shortseg = true;
		bool _output_displayPlots = true;
		double _output_horizCalFact;
		bool _files_ascii;
		bool _files_pro;
		bool _files_erd;
		bool _files_gps = false;
		long _reduction_length_feet = 528;
		long _reduction_length_meters = 100;
		long _reduction_shortseg_feet = 250;
		long _reduction_shortseg_meters = 75;
		bool _reduction_holdseglength = true;
		double _bump_width_feet = 25;
		double _bump_width_meters = 7.6;
		double _bump_height_inches = .3;
		double _bump_height_mm = 7.5;
		bool _bump_bump_on = true;
		bool _bump_dip_on = true;
		double _filter_high_feet = 0;
		double _filter_high_meters = 0;
		double _filter_low_feet = 2;
		double _filter_low_meters = 0.61;
		bool _filter_debris = false;
		bool _filter_moving_ave = false;
		double _straight_length_feet = 10;
		double _straight_length_meters = 3.048;
		double _straight_spec_inches = 0.250;
		double _straight_spec_mm = 6.35;
		double _calpro_bband_width_inches = 0.200;
		double _calpro_bband_width_mm = 5;
		double _calpro_bband_min_height_inches = 0.03;
		double _calpro_bband_min_height_mm = 0.80;
		double _calpro_bband_min_width_feet = 2.0;
		double _calpro_bband_min_width_meters = 0.6;
		/// <summary>
		/// Like the two Reports_ fields above, this has no property, so WriteSetup52 always writes
		/// 'O' at its position.
		/// </summary>
		char _calpro_bband_position = 'O';
		double _calpro_bband_rounding_inches = .010;
		double _calpro_bband_rounding_mm = 0.1;
		bool _calpro_bband_end_scallops = true;
		/// <summary>
		/// These default to a single space rather than null because WriteSetup52 calls PadRight on
		/// them. Setting an Identification_ property to null makes that method throw
		/// NullReferenceException.
		/// </summary>
		string _id_operator = " ";
		string _id_company = " ";
		string _id_certnum = " ";
		string _id_certdate = " ";
		string _profiler_serialnum = "600107";
		string _profiler_modelnum = "Model_6000";
		CommunicationsPort _profiler_communications;
		int _profiler_samplerate = 4;
		double _profiler_prepostrun = 300;
		double _profiler_analogfilter = 0.3;
		int _profiler_anitaliasingfilter = 24;
		bool _profiler_profilerquadDMI = true;
		int _profiler_horizcaldiv = 8;
		int _profiler_rs485bauddiv = 8;

		double _texture_samplespacing;
		/// <summary>
		/// When both values are assigned, assign this one first. Texture_SampleDistance is clamped
		/// against it, and while it is still 0 any positive distance becomes 0.
		/// </summary>
		public double Texture_SampleSpacing
		{
			get { return _texture_samplespacing; }
			set { _texture_samplespacing = value; }
		}
		double _texture_sampledistance;
		public double Texture_SampleDistance
		{
			get { return _texture_sampledistance; }
			// Stores the smaller of the new value and the current spacing. With spacing 0.5,
			// assigning 2 stores 0.5, while assigning 0.25 stores 0.25. A later change to spacing
			// does not re-clamp a distance already stored.
			set { _texture_sampledistance = value < _texture_samplespacing ? value : _texture_samplespacing; }
		}
		public string Profiler_Password
		{
			// The getter returns a fixed string and the setter discards its input. Whatever the
			// XML file holds for this element therefore has no effect after loading.
			get { return "PROFILER_PASSWORD"; }
			set { }
		}
		public string Profiler_SerialNumber
		{
			get { return _profiler_serialnum; }
			set { _profiler_serialnum = value; }
		}
		public string Profiler_ModelNumber
		{
			get { return _profiler_modelnum; }
			set { _profiler_modelnum = value; }
		}
		public int Profiler_SampleRate
		{
			get { return _profiler_samplerate; }
			set { _profiler_samplerate = value; }
		}
		public double Profiler_PrePostRun
		{
			get { return _profiler_prepostrun; }
			set { _profiler_prepostrun = value; }
		}
		public double Profiler_AnalogFilter
		{
			get { return _profiler_analogfilter; }
			set { _profiler_analogfilter = value; }
		}
		public int Profiler_AntiAliasingFilter
		{
			get { return _profiler_anitaliasingfilter; }
			set { _profiler_anitaliasingfilter = value; }
		}
		public bool Profiler_DMI
		{
			get { return _profiler_profilerquadDMI; }
			set { _profiler_profilerquadDMI = value; }
		}
		public int Profiler_HorizontalCalDiv
		{
			get { return _profiler_horizcaldiv; }
			set { _profiler_horizcaldiv = value; }
		}
		public int Profiler_485BaudRateDiv
		{
			get { return _profiler_rs485bauddiv; }
			set { _profiler_rs485bauddiv = value; }
		}
		public bool CalibrationMode;


		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. All defaults come from the field
		/// initializers above.
		/// </summary>
		public Setup()
		{
		}

		/// <summary>
		/// Reads the setupfile from the default location.
		/// </summary>
		/// <returns></returns>
		public static Setup Deserialize()
		{
			// The default location is the machine-wide application data folder joined with a
			// backslash and a fixed file name. Serialize() uses the same path, so the two
			// parameterless overloads read and write the same file.
			return Deserialize(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\AmesProSetup.xml");
		}
		/// <summary>
		/// Reads the setupfile according to the Path
		/// </summary>
		/// <param name="Path"></param>
		/// <returns></returns>
		public static Setup Deserialize(string Path)
		{
			// Created before the read so that any failure still returns a fully defaulted object.
			Setup setup = new Setup();
			try
			{
				//Open up File & Deserialize
				XmlSerializer deserial = new XmlSerializer(typeof(Setup));
				// The using block closes the reader even when Deserialize throws on malformed XML.
				using (TextReader filestream = new StreamReader(Path))
					setup = (Setup)deserial.Deserialize(filestream);
		
			} 
			catch(System.Exception e)
			{
				// This runs on any exception, not only a missing file: unreadable XML, access
				// errors and bad paths all show this modal dialog and then return the defaults.
				// The call blocks until the user presses OK.
				MessageBox.Show("Could not fine setup file.  Using default settings.","RaltalinSetup.xml",MessageBoxButtons.OK);
				Console.Error.WriteLine(e);
			}
			return setup;
		}

		/// <summary>
		/// Writes the setupfile to the default location.
		/// </summary>
		/// <returns></returns>
		public bool Serialize()
		{
			return Serialize(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\AmesProSetup.xml");
		}

		/// <summary>
		/// Writes the setupfile to the specified path.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool Serialize(string path)
		{
			// Both values are set before the try, so they stay changed even when the write fails.
			SetupFullPath = path;
			LastUpdate = System.DateTime.Now;

			try
			{
				XmlSerializer serial = new XmlSerializer(typeof(Setup));
				// The false argument overwrites rather than appends, and the file is written as
				// UTF-8.
				using (TextWriter filestream = new StreamWriter(path,false,Encoding.UTF8))
					serial.Serialize(filestream,this);
				return true;
			}
			catch (System.Exception e)
			{
				// Failures are only logged to standard error, so the caller must check the false
				// return to know nothing was saved.
				Console.Error.WriteLine(e);
			}
			return false;
		}


		public void WriteSetup52(string path)
		{
			// FileMode.Create truncates an existing file or creates a new one.
			FileStream fout4 = new FileStream(path,FileMode.Create,FileAccess.Write);
			StreamWriter ropen4 = new StreamWriter(fout4);
			// The record is a single line with no terminator, and each value's meaning comes only
			// from its position. Inserting, removing or reordering any Write below shifts every
			// later field for whatever reads this file.
			ropen4.Write(Convert.ToString(_reduction_length_feet) + ",");
			ropen4.Write(Convert.ToString(_reduction_length_meters) + ",");
			ropen4.Write(Convert.ToString(_reduction_shortseg_feet) + ",");
			ropen4.Write(Convert.ToString(_reduction_shortseg_meters) + ",");
			// Any unit other than English is written as "M".
			ropen4.Write((this.Units == SetupUnits.English? "E":"M") + ",");
			ropen4.Write((_reduction_holdseglength ? "T" : "F") + ",");
			// Invariant culture keeps '.' as the decimal separator. Under a culture that uses ','
			// for decimals, a value like 3.048 would otherwise add an extra field.
			ropen4.Write(Convert.ToString(_straight_length_feet, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_straight_length_meters, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_straight_spec_inches, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_straight_spec_mm, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(_bump_width_feet, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_bump_width_meters, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_bump_height_inches, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_bump_height_mm, CultureInfo.InvariantCulture) + ",");

			// Booleans in this record are always a single "T" or "F".
			ropen4.Write((_bump_bump_on ? "T" : "F") + ",");
			ropen4.Write((_bump_dip_on ? "T" : "F") + ",");

			ropen4.Write(Convert.ToString(_calpro_bband_width_inches, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_calpro_bband_width_mm, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(_calpro_bband_min_height_inches, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_calpro_bband_min_height_mm, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(_calpro_bband_min_width_feet, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_calpro_bband_min_width_meters, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(_calpro_bband_position) + ",");
			ropen4.Write(Convert.ToString(_calpro_bband_rounding_inches, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_calpro_bband_rounding_mm, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(((_calpro_bband_end_scallops) ? "T" : "F") + ",");

			ropen4.Write(Convert.ToString(_filter_high_feet, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_filter_high_meters, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(_filter_low_feet, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(_filter_low_meters, CultureInfo.InvariantCulture) + ",");

			ropen4.Write((_filter_debris ? "T" : "F") + ",");
			ropen4.Write((_filter_moving_ave ? "T" : "F") + ",");


			// PadRight gives minimum widths of 25, 25, 20 and 8 characters but never truncates.
			// "ABC" becomes "ABC" followed by 22 spaces, while a 30-character name is written
			// whole and overruns its width.
			ropen4.Write(_id_operator.PadRight(25,' ') + ",");
			ropen4.Write(_id_company.PadRight(25,' ') + ",");
			ropen4.Write(_id_certnum.PadRight(20,' ') + ",");
			ropen4.Write(_id_certdate.PadRight(8,' ') + ",");

			ropen4.Write(Convert.ToString(VertOffset, CultureInfo.InvariantCulture) + ",");
			// The "#0.000" pattern always gives at least one integer digit and exactly three
			// decimals: 79.92 becomes "79.920" and 0.5 becomes "0.500".
			ropen4.Write(String.Format(CultureInfo.InvariantCulture, "{0:#0.000}",HorizCalFact) + ",");
			ropen4.Write(Convert.ToString(VertCalOne, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(VertCalTwo, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(Calibrate_Length_E, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Calibrate_Length_M, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Calibrate_Height_E, CultureInfo.InvariantCulture) +",");
			ropen4.Write(Convert.ToString(Calibrate_Height_M, CultureInfo.InvariantCulture) + ",");

			ropen4.Write((_output_profile ? "T" : "F") + ",");
			ropen4.Write((_output_summary ? "T" : "F") + ",");
			ropen4.Write(Convert.ToString(HorzScale) + ",");
			ropen4.Write(Convert.ToString(PaperFactor, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Drive) + ",");
			ropen4.Write((_output_shortseg ? "T" : "F" ) + ",");
			ropen4.Write((_output_longform ? "T" : "F") + ",");
			ropen4.Write((_index_calpro_sim ? "T" : "F") + ",");
			ropen4.Write((_index_roll_straight ? "T" : "F") + ",");
			ropen4.Write((_index_iri_rn ? "T" : "F") + ",");
			ropen4.Write((_files_erd  ? "T" : "F") + ",");
			ropen4.Write((_files_pro ? "T" : "F") + ",");
			ropen4.Write((_files_ascii ? "T" : "F") + ",");
			ropen4.Write((_analysis_ascii ? "T" : "F") + ",");
			ropen4.Write((_index_hri ? "T" : "F") + ",");
			ropen4.Write((_index_rqi ? "T" : "F") + ",");
			ropen4.Write((_analysis_html ? "T" : "F") + ",");
			ropen4.Write((_input_dual ? "T" : "F") + ",");
			ropen4.Write((_analysis_csv ? "T" : "F") + ",");
			// These two values come from private fields that XML never sets, so they always hold
			// their initializer values here.
			ropen4.Write((Reports_gps ? "T" : "F") + ",");
			ropen4.Write((Reports_analysis_display ? "T" : "F") + ",");
			ropen4.Write((_analysis_OhioFlat ? "T" : "F") + ",");

			ropen4.Write(Convert.ToString(SlavesEnabled.Enabled) + ",");
			ropen4.Write(Com_SrlPrt + ",");
			ropen4.Write(ComIrq_0 + ",");
			ropen4.Write(ComIrq_1 + ",");
			ropen4.Write(ComIrq_2 + ",");
			ropen4.Write(ComIrq_3 + ",");
			// Enums are written as their underlying integer values, not their names.
			ropen4.Write(Convert.ToString((int)Printer_Type) + ",");
			ropen4.Write(Com_Baud + ",");
			ropen4.Write(Convert.ToString((int)Printer_Port) + ",");

			// A constant 0 fills this position regardless of the object's state.
			ropen4.Write(Convert.ToString(0) + ",");
			ropen4.Write(Convert.ToString(Block_One_Inch_E, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Block_One_Inch_M, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Block_Half_Inch_E, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Block_Half_Inch_M, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Block_Quarter_Inch_E, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Block_Quarter_Inch_M, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(Convert.ToString(Mill_fill_ski_type)+ ",");
			ropen4.Write(Convert.ToString(Mill_fill_ski_length_e) + ",");
			ropen4.Write(Convert.ToString(Mill_fill_ski_length_m) + ",");
			ropen4.Write(Convert.ToString(Mill_fill_action) + ",");
			ropen4.Write(Convert.ToString(Mill_fill_depth_e, CultureInfo.InvariantCulture) + ",");
			ropen4.Write(Convert.ToString(Mill_fill_depth_m, CultureInfo.InvariantCulture) + ",");

			ropen4.Write(ComArg_0 + ",");
			ropen4.Write(ComArg_1 + ",");
			ropen4.Write(ComArg_2 + ",");
			ropen4.Write(ComArg_3 + ",");
			ropen4.Write(ComArg_4 + ",");

			ropen4.Write(Convert.ToString(_profiler_rs485bauddiv) + ",");
			ropen4.Write(Convert.ToString(Profiler_SerialNumber) + ",");
			ropen4.Write(Convert.ToString(Profiler_ModelNumber) + ",");
			ropen4.Write((_profiler_profilerquadDMI == true ? "T" : "F") + ",");
			// This is the last field, so it has no trailing comma. A directory path containing a
			// comma would still split into two fields.
			ropen4.Write(ProjectDirectory);

			// Close flushes the StreamWriter's buffer and releases the file. Text written before
			// this call may not be on disk until it runs.
			ropen4.Close();
		}
	}

}
