using System;
using System.Text;
using System.IO;
using FileFormats;

namespace FileFormats.PavementProfile
{
	/// @brief Base PPF data structure
	///
	/// Each PPF file starts with a Header, each section of the PPF has an offset
	/// which reletive to the beginning of the headr wher the metadata, 
	/// longitudinal data, transvere data, and trailer section start
	public class Header
	{
		public byte[] Signature = { 0x53, 0x50, 0x50, 0x46 };		// SPPF
		public byte[] Version = { 0x31, 0x2E, 0x30, 0x30 };			// 1.00
		public byte[] SW_Version = { 0x41, 0x4D, 0x45, 0x53, 0x31, 0x2E, 0x30, 0x30 };// RALTALIN1.00
		public Int32 Metadata_Offset;
		public Int32 Longitudinal_Data_Offset;
		public Int32 Transverse_Data_Offset;

		/// <summary>
		/// ProVAL Formatted data structure.  Writes data as per PPF spec.
		/// </summary>
		public byte[] ProVALFormatted
		{
			get
			{
				// Fields are written in this fixed order with no padding, so with the default
				// arrays the result is 4+4+8+3*4 = 28 bytes.
				MemoryStream ms = new MemoryStream();

				ms.Write(Signature, 0, Signature.Length);
				ms.Write(Version, 0, Version.Length);
				ms.Write(SW_Version, 0, SW_Version.Length);
				// BitConverter uses the host byte order, so the offsets come out little-endian
				// only on little-endian machines.
				ms.Write(BitConverter.GetBytes(Metadata_Offset), 0, 4);
				ms.Write(BitConverter.GetBytes(Longitudinal_Data_Offset), 0, 4);
				ms.Write(BitConverter.GetBytes(Transverse_Data_Offset), 0, 4);

				byte[] result = new byte[ms.Length];
				// Rewind first; otherwise Read starts at the end and copies nothing.
				ms.Position = 0;
				ms.Read(result, 0, result.Length);

				return result;
			}
		}
	}
}
