/*
 * Viewer options stored as XML under the root element RaltalinViewConfiguration in the common
 * application data folder. The five per-format export settings are private, so each one's
 * UseNative and SamplesPerFoot are exposed through separate public properties that XmlSerializer
 * writes as their own elements. Serialize stamps LastUpdate before writing. Deserialize returns
 * defaults whenever the file cannot be read.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace FileFormats
{
	/// <summary>
	/// Defines the general option setting for the Viewer
	/// </summary>
	[XmlRoot("RaltalinViewConfiguration")]
	public class ViewerConfig
	{
		/// <summary>
		/// The initializers run on every construction, including during deserialization, so any
		/// element missing from the file keeps these defaults; a file without Updated keeps the
		/// load time.
		/// </summary>
		private DateTime _lastUpdate = DateTime.Now;
		private FILE_VIEW_SETTINGS _fileOpen = FILE_VIEW_SETTINGS.OneWindowPerPlot;
		private bool _showSpeed; 
		private bool _showMarkers = true;
		private bool _showIgnores = true;
		private string _lastFilePath = "";
		private string _eventsTypePath = "";
		private FILE_EXPORT_SETTINGS _erd;
		private FILE_EXPORT_SETTINGS _ldf;
		private FILE_EXPORT_SETTINGS _ppf;
		private FILE_EXPORT_SETTINGS _pro;
		private FILE_EXPORT_SETTINGS _xdf;

		/// <summary>
		/// Each export format starts out using native spacing, with 10 samples per foot kept for
		/// when native spacing is turned off.
		/// </summary>
		public ViewerConfig() {
			_erd.UseNative = true;
			_ldf.UseNative = true;
			_ppf.UseNative = true;
			_pro.UseNative = true;
			_xdf.UseNative = true;
			_erd.SamplesPerFoot = 10;
			_ldf.SamplesPerFoot = 10;
			_ppf.SamplesPerFoot = 10;
			_pro.SamplesPerFoot = 10;
			_xdf.SamplesPerFoot = 10;
		}

		[XmlElement("Updated")]
		public DateTime LastUpdate
		{
			get { return _lastUpdate; }
			set { _lastUpdate = value; }
		}

		[XmlElement("LastOpenFilePath")]
		public string LastFilePath
		{
			get { return _lastFilePath; }
			set { _lastFilePath = value; }
		}
		[XmlElement("EventTypePath")]
		public string EventsTypePath
		{
			get { return _eventsTypePath; }
			set { _eventsTypePath = value; }
		}
		[XmlElement("FileOpen")]
		public FILE_VIEW_SETTINGS FileOpen
		{
			get { return _fileOpen; }
			set { _fileOpen = value; }
		}
		[XmlElement("ShowSpeed")]
		public bool ShowSpeed
		{
			get { return _showSpeed; }
			set { _showSpeed = value; }
		}
		[XmlElement("ShowMarkers")]
		public bool ShowMarkers
		{
			get { return _showMarkers; }
			set { _showMarkers = value; }
		}
		[XmlElement("ShowIgnores")]
		public bool ShowIgnores
		{
			get { return _showIgnores; }
			set { _showIgnores = value; }
		}
		/// <summary>
		/// These accessors read and write the field itself, so a value set here is kept; reading a
		/// copy of the settings first and changing that copy would lose the change.
		/// </summary>
		[XmlElement("ERDSettingsUseNative")]
		public bool ERD_UseNative
		{
			get { return _erd.UseNative; }
			set { _erd.UseNative = value; }
		}
		[XmlElement("ERDSettingsSamplesPerFoot")]
		public double ERD_SamplesPerFoot
		{
			get { return _erd.SamplesPerFoot; }
			set { _erd.SamplesPerFoot = value; }
		}
		[XmlElement("LDFSettingsUseNative")]
		public bool LDF_UseNative
		{
			get { return _ldf.UseNative; }
			set { _ldf.UseNative = value; }
		}
		[XmlElement("LDFSettingsSamplesPerFoot")]
		public double LDF_SamplesPerFoot
		{
			get { return _ldf.SamplesPerFoot; }
			set { _ldf.SamplesPerFoot = value; }
		}
		[XmlElement("PPFSettingsUseNative")]
		public bool PPF_UseNative
		{
			get { return _ppf.UseNative; }
			set { _ppf.UseNative = value; }
		}
		[XmlElement("PPFSettingsSamplesPerFoot")]
		public double PPF_SamplesPerFoot
		{
			get { return _ppf.SamplesPerFoot; }
			set { _ppf.SamplesPerFoot = value; }
		}
		[XmlElement("PROSettingsUseNative")]
		public bool PRO_UseNative
		{
			get { return _pro.UseNative; }
			set { _pro.UseNative = value; }
		}
		[XmlElement("PROSettingsSamplesPerFoot")]
		public double PRO_SamplesPerFoot
		{
			get { return _pro.SamplesPerFoot; }
			set { _pro.SamplesPerFoot = value; }
		}
		[XmlElement("XDFSettingsUseNative")]
		public bool XDF_UseNative
		{
			get { return _xdf.UseNative; }
			set { _xdf.UseNative = value; }
		}
		[XmlElement("XDFSettingsSamplesPerFoot")]
		public double XDF_SamplesPerFoot
		{
			get { return _xdf.SamplesPerFoot; }
			set { _xdf.SamplesPerFoot = value; }
		}

		public void Serialize()
		{
			Serialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinViewConfig.xml");
		}
		public void Serialize(string aPath)
		{
			// The in-memory LastUpdate changes too, so callers see the time of the last save.
			LastUpdate = DateTime.Now;
			XmlSerializer serializer = new XmlSerializer(typeof(ViewerConfig));
			// ASCII encoding turns any non-ASCII character in stored paths into a question mark,
			// and a path saved that way does not read back the same.
			using (TextWriter writer = new StreamWriter(aPath, false, Encoding.ASCII))
				serializer.Serialize(writer, this);
		}
		public static ViewerConfig Deserialize()
		{
			return Deserialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinViewConfig.xml");
		}
		/// <summary>
		/// A missing file or malformed XML gives a default configuration without reporting any
		/// error.
		/// </summary>
		public static ViewerConfig Deserialize(string aPath)
		{
			ViewerConfig settings = new ViewerConfig();
			try
			{				
				XmlSerializer serializer = new XmlSerializer(typeof(ViewerConfig));
				using (TextReader reader = new StreamReader(aPath))
					settings = (ViewerConfig)serializer.Deserialize(reader);
			}
			catch (Exception)
			{
			}
			return settings;
		}
	}
}
