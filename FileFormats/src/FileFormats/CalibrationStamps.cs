/*
 * Holds a device serial number, five dated calibration and test stamps and an update counter, and
 * keeps them as XML in the common application data folder. Deserialize returns a default instance
 * when the file cannot be read or parsed, writing the exception to standard error. Serialize
 * replaces the file in UTF-16 and reports failure as false instead of throwing. Header builds a
 * printable banner with carriage-return line breaks and the current time.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace FileFormats
{
	/// <summary>
	/// Records when a calibration procedure took place, and configuration at the time
	/// </summary>
	public class CalibrationStamps
	{
		public String SerialNumber  = "";
		public Stamp HorizontalCalibration = new Stamp();
		public Stamp HorizontalTest = new Stamp();
		public Stamp SimpleVerticalTest = new Stamp();
		public Stamp ExtensiveTest = new Stamp();
		public Stamp BounceTest = new Stamp();

		public int UpdateNumber;
		/// <summary>
		/// Rebuilt on every read, so the printed time is the time of access; the setter discards
		/// its value, so a Header element read back from XML changes nothing.
		/// </summary>
		public string Header
		{
			get
			{
				String header  = "";
				header += "\r";
				header += "            Raltalin Engineering\r";
				header += "\r";
				header += "                Profiler\r";
				header += "\r";
				header += "               Serial# " + SerialNumber + "\r";
				header += "\r";
				header += "    Printed: " + DateTime.Now.ToShortDateString() + " " +
					DateTime.Now.ToLongTimeString() + "\r\r\r\r\r";
				return header;
			}
			set {}
		}

		public static CalibrationStamps Deserialize()
		{
			return Deserialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinCalStamp.xml");
		}
		/// <summary>
		/// On any failure the result is a fresh instance: empty serial number, and every Stamp at
		/// DateTime.MinValue with an empty message.
		/// </summary>
		public static CalibrationStamps Deserialize(string path)
		{
			CalibrationStamps cs = new CalibrationStamps();
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(CalibrationStamps));
				using (TextReader reader = new StreamReader(path))
					cs = (CalibrationStamps)serializer.Deserialize(reader);
			}
			catch (Exception exp)
			{
				Console.Error.WriteLine(exp);
			}
			return cs;
		}
		public bool Serialize()
		{		
			return this.Serialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinCalStamp.xml");
		}
		public bool Serialize(string path)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(CalibrationStamps));
				using (TextWriter writer = new StreamWriter(path, false, Encoding.Unicode))
					serializer.Serialize(writer, this);
				return true;
			}
			catch (Exception)
			{				
			}
			return false;
		}
	}
}
