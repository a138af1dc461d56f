/*
 * Five flags that choose which calibration and test reports get printed, kept as ASCII XML in the
 * current working directory by default. Deserialize falls back to all flags false on any error,
 * while Serialize lets I/O and serialization exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace FileFormats
{
	/// <summary>
	/// Used to dettermine wich reports are to being printed
	/// </summary>
	public class PrinterReports
	{
		public bool HorizontalCalibration;
		public bool HorizontalTest;
		public bool SimpleVerticalTest;
		public bool ExtensiveVerticalTest;
		public bool BounceTest;

		public PrinterReports()
		{
		}

		public void Serialize()
		{
			// The default path depends on the process's current directory at the time of the call,
			// so a change of directory moves the file.
			Serialize(Environment.CurrentDirectory + "\\PrinterReports.xml");
		}
		public void Serialize(string path)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(PrinterReports));
			TextWriter writer = new StreamWriter(path, false, Encoding.ASCII);
			serializer.Serialize(writer, this);
			writer.Close();
		}
		public static PrinterReports Deserialize()
		{
			return Deserialize(Environment.CurrentDirectory + "\\PrinterReports.xml");
		}
		/// <summary>
		/// Missing or malformed files are ignored silently and give a default instance.
		/// </summary>
		public static PrinterReports Deserialize(string path)
		{
			PrinterReports pr = new PrinterReports();
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(PrinterReports));
				using (TextReader reader = new StreamReader(path))
					pr = (PrinterReports)serializer.Deserialize(reader);
			}
			catch (Exception)
			{
			}
			return pr;
		}
	}
}
