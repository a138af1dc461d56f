/*
 * Collects the fixed, ordered set of metadata entries for a profile export from one RaltalinData,
 * then serializes them as a 4-byte entry count followed by each entry's own bytes. The entry list
 * is filled once in the constructor and is not changed afterwards. PavementProfileFile uses the
 * byte length of ProVALFormatted to place the longitudinal data offset, so adding or removing an
 * entry here shifts every later section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using FenveDor;

namespace FileFormats.PavementProfile
{
	/// <summary>
	/// Base Metadata structure
	/// </summary>
	public class Metadata
	{
		private List<MetadataEntry> _mdes = new List<MetadataEntry>();

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="raltalinData">The RaltalinData structure which contains the necessary metadata values</param>
		public Metadata(RaltalinData raltalinData) {
			_mdes.Add(new MetadataEntry(MetadataTags.OriginalFilename, raltalinData.FilePath));
			_mdes.Add(new MetadataEntry(MetadataTags.SectionTitle, raltalinData.Job));
			// The channel count is the length of the Profiles array, so it must match the number
			// of profiles written by ProfileData.
			_mdes.Add(new MetadataEntry(MetadataTags.NumberOfLongitudinalElevationChannels, raltalinData.Profiles.Length));			
			_mdes.Add(new MetadataEntry(MetadataTags.NumberOfTransverseElevationChannels, 0));
			// Total points across all channels, e.g. two profiles with 1000 and 1200 collected
			// values give 2200.
			int count = 0;
			foreach (Profile prof in raltalinData.Profiles) {
				count +=  prof.CollectionData.Length;
			}
			_mdes.Add(new MetadataEntry(MetadataTags.NumberOfLongitudinalDataPoints, count));
			_mdes.Add(new MetadataEntry(MetadataTags.NumberOfTransverseProfilesDataPoints, 0));
			_mdes.Add(new MetadataEntry(MetadataTags.LongitudinalSensorSpacing, 4));
			_mdes.Add(new MetadataEntry(MetadataTags.LongitudinalDataStorageFormat, 2));		// RaltalinPROVAL only handels INT16
			// Reads only the first profile, so Profiles must hold at least one element or indexing
			// throws IndexOutOfRangeException.
			_mdes.Add(new MetadataEntry(MetadataTags.LongitudinalDistanceBetweenTransverseProfiles, (float)raltalinData.Profiles[0].SampleRate));
			_mdes.Add(new MetadataEntry(MetadataTags.UnitsForLongitudinalDistances, (int)Units.Feet));
			_mdes.Add(new MetadataEntry(MetadataTags.UnitsForElevationData, (int)Units.Mils));
			_mdes.Add(new MetadataEntry(MetadataTags.ProfilerTradeNameAndModelNumber, raltalinData.ModelNumber));
			// Short date and time strings follow the current culture, so the stored text differs
			// between machines.
			_mdes.Add(new MetadataEntry(MetadataTags.DateDataWasCollected, raltalinData.CollectedDateTime.ToShortDateString()));
			_mdes.Add(new MetadataEntry(MetadataTags.TimeDataWasCollected, raltalinData.CollectedDateTime.ToShortTimeString()));
			_mdes.Add(new MetadataEntry(MetadataTags.AgencyDistrict, raltalinData.District));
			_mdes.Add(new MetadataEntry(MetadataTags.CountyNumber, raltalinData.County));
			_mdes.Add(new MetadataEntry(MetadataTags.RoadwayDesignation, raltalinData.Pavement));			
			_mdes.Add(new MetadataEntry(MetadataTags.LaneIdentification, raltalinData.Lane));
			_mdes.Add(new MetadataEntry(MetadataTags.ReferenceMarkerOfBeginningPoint, Convert.ToString(raltalinData.BeginningReference)));
			// The import date and time are taken when this object is built, not when the file is
			// written.
			_mdes.Add(new MetadataEntry(MetadataTags.DateFileImportedFromOriginalFile, DateTime.Now.ToShortDateString()));
			_mdes.Add(new MetadataEntry(MetadataTags.TimeFileImportedFromOriginalFile, DateTime.Now.ToShortTimeString()));
		}

		public MetadataEntry[] MDEs
		{
			// ToArray returns a new array on each call, so callers cannot change the stored list
			// through it.
			get { return _mdes.ToArray(); }
		}
		public int NumberOfMDEs
		{
			get { return _mdes.Count; }
		}

		/// <summary>
		/// ProVAL compliant data structure.
		/// </summary>
		public byte[] ProVALFormatted
		{
			get
			{
				MemoryStream ms = new MemoryStream();

				// The count uses BitConverter, so it is in the machine's byte order, as are the
				// fields inside each entry.
				ms.Write(BitConverter.GetBytes(MDEs.Length), 0, 4);
				foreach (MetadataEntry mde in MDEs) 
				{
					byte[] mdew = mde.ProVALFormatted;
					ms.Write(mdew, 0, mdew.Length);
				}

				byte[] result = new byte[ms.Length];
				ms.Position = 0;
				ms.Read(result, 0, result.Length);

				return result;
			}
		}
	}
}
