using System.IO;
using FileFormats.PavementProfile;

namespace FileFormats
{
	/// <summary>
	/// Base class which abstracts all the inputs and calls ProVAL methods
	/// </summary>
	public class PavementProfileFile
	{
		/// <summary>
		/// Writes the appropriate ppf output file based on the profiler data
		/// </summary>
		/// <param name="raltalinData">The profiler data structure</param>
		/// <param name="path">File to export</param>
		public static void WriteFile(FenveDor.RaltalinData raltalinData, string path)
		{
			Header ppfHeader = new Header();
			Metadata metadata = new Metadata(raltalinData);
			ProfileData profileData = new ProfileData(raltalinData.Profiles);
			Trailer trailer = new Trailer();

			// set offsets
			ppfHeader.Metadata_Offset = ppfHeader.ProVALFormatted.Length + 1;
			// Each offset is the previous offset plus the previous section's length. For example,
			// a 40-byte header puts metadata at 41, and 500 bytes of metadata then put
			// longitudinal data at 541.
			ppfHeader.Longitudinal_Data_Offset = ppfHeader.Metadata_Offset + metadata.ProVALFormatted.Length;
			// No transverse data is written, so this offset points at the trailer.
			ppfHeader.Transverse_Data_Offset = ppfHeader.Longitudinal_Data_Offset + profileData.ProVALFormatted.Length;

			// Write File
			using (BinaryWriter bw = new BinaryWriter(new FileStream(path, FileMode.Create)))
			{
				// The sections must be written in the same order the offsets were chained.
				bw.Write(ppfHeader.ProVALFormatted);
				bw.Write(metadata.ProVALFormatted);
				bw.Write(profileData.ProVALFormatted);
				bw.Write(trailer.ProVALFormatted);
			}
		}
	}
}
