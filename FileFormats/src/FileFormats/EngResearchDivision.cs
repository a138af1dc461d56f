using System;
using System.IO;
using System.Windows.Forms;
using Analysis;
using FenveDor;
using System.Xml.Serialization;

namespace FileFormats
{
	public class EngResearchDivision
	{
		/// @brief ERD Generator. 
		///
		/// Generates ERD format file.  Performs nessary sampling and interpolation 
		/// for each profile based on either an arbitrary sample interval or native sample interval.
		/// @param amesdata 	Profilers data structure
		/// @param path 		Path of ERD file to export too
		/// @param samplespace 	Optional sample spacing.  If missing or 0, use native
		public static void WriteFile(RaltalinData amesdata, string path, double samplespace)
		{
			// Only the directory of the target path is used below; the file is written to the path
			// exactly as given.
			FileInfo fi = new FileInfo(path);
			string dir = fi.DirectoryName;
			string name = fi.Name;
			string ext = fi.Extension;
			name = name.TrimEnd(ext.ToCharArray());

			// Find profile with lowest SR
			Profile lprofile = amesdata.Profiles[0];
			// The profile with the lowest sample rate sets both the default spacing and the length
			// in feet. Every profile is resampled over that profile's length.
			foreach (Profile p in amesdata.Profiles)
			{
				if (p.SampleRate < lprofile.SampleRate)
					lprofile = p;
			}
			// if not changed, use lowest SR
			if (samplespace <= 0)
			{
				samplespace = lprofile.SampleSpacing;
			}
			

			// Create cubic splines
			CubicSpline[] cspline = new CubicSpline[amesdata.Profiles.Length];
			for (int i = 0; i < amesdata.Profiles.Length; i++)
			{
				cspline[i] = new CubicSpline(amesdata.Profiles[i].CollectionLocations,
					amesdata.Profiles[i].CollectionData, false);
			}

			// Write values from setpfeet to lastfoot
			StreamWriter sw = new StreamWriter(path);
			string erdformat = "ERDFILEV2.00";

			int records = 0;
			// This must use the same bound and step as the data loop below, or the record count in
			// the header will not match the rows written. For example, 100 ft at 0.5 ft gives 201
			// records.
			for (double i = 0; i <= lprofile.CollectionFeet; i += samplespace)
				records++;

			sw.WriteLine(erdformat);
			// The header line holds the profile count, the record count, fixed fields, and the
			// spacing written to six decimals.
			sw.WriteLine(string.Format("{0}, {1}, {2}, {3}, {4}, {5:0.000000}, {6},", amesdata.Profiles.Length,
				records, -1, 1, 5, (float)samplespace, -1));
			string filename = amesdata.FilePath;
			// If the stored path cannot be parsed as a file, the title keeps the full path.
			try
			{
				filename = new FileInfo(amesdata.FilePath).Name;
			}
			catch (Exception) { }
			sw.WriteLine("TITLE   " + filename);
			sw.Write("SHORTNAM");
			if (amesdata.Profiles.Length == 1)
				sw.WriteLine("Elev.");
			else if (amesdata.Profiles.Length == 2)
				sw.WriteLine("LElev.  RElev.");
			else
			{
				for (int i = 0; i < amesdata.Profiles.Length; i++)
				{
					sw.Write((i + 1) + "Elev.  ");
				}
				sw.WriteLine();
			}
			
			sw.Write("UNITSNAM");
			for (int i = 0; i < amesdata.Profiles.Length; i++)
			{
				sw.Write("in      ");
			}
			sw.WriteLine();
			sw.WriteLine("XLABEL  Distance ");
			sw.WriteLine("XUNITS  ft ");
			sw.WriteLine("SURVDATE " + amesdata.CollectedDateTime.ToShortDateString() +
				" " + amesdata.CollectedDateTime.ToShortTimeString());
			sw.WriteLine("DISTRICT " + amesdata.District);
			sw.WriteLine("COUNTY " + amesdata.County);
			if (amesdata.Profiles.Length > 0)
				sw.WriteLine("IRILWP   " + (int)(amesdata.Profiles[0].IRI));
			if (amesdata.Profiles.Length > 1)
				sw.WriteLine("IRIRWP   " + (int)(amesdata.Profiles[1].IRI));
			sw.WriteLine("END");

			// write usin lowest SR
			for (double i = 0; i <= lprofile.CollectionFeet; i += samplespace)
			{
				// There is one column per profile, in profile order, matching the SHORTNAM and
				// UNITSNAM columns written above.
				foreach (CubicSpline csp in cspline)
					sw.Write(csp.interpolate(i) + " ");
				sw.WriteLine();
			}

			sw.Close();
		}                          
	}
}
