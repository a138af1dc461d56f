using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using FileFormats;

namespace FileFormats.PavementProfile
{
	/// @brief Definds the Metadata Entry (MDE) data structure
	///
	/// MDEs are used throughout the PPF file.  Each metadata entry contains a tag
	/// which defines the type of Mdata, the data type, count, and the value itself
	public class MetadataEntry
	{
		public Int32 Tag;
		public DataTypes Data_Type;
		public Int32 Array_Size;
		public Int32 Count;
		public Int32 Name_Length;
		public string Name;

		public byte[] MDE;

		/// <summary>
		/// Every typed constructor sets Array_Size to -1 and an empty Name. This one stores a
		/// single 4-byte value.
		/// </summary>
		public MetadataEntry(MetadataTags tag, Int32 mde) {
			Tag = (Int32)tag;
			Data_Type = DataTypes.Int32;			
			Array_Size = -1;
			Count = 1;
			Name_Length = 0;
			Name = "";
			MDE = BitConverter.GetBytes(mde);
		}
		public MetadataEntry(MetadataTags tag, float mde) {
			Tag = (Int32)tag;
			Data_Type = DataTypes.Single;			
			Array_Size = -1;
			Count = 1;
			Name_Length = 0;
			Name = "";
			MDE = BitConverter.GetBytes(mde);
		}
		public MetadataEntry(MetadataTags tag, string mde) {
			Tag = (Int32)tag;
			Data_Type = DataTypes.String;			
			Array_Size = -1;
			// Count is the character count, which under ASCII equals the byte count. A null string
			// gives Count 0 and no value bytes.
			Count = (mde != null) ? mde.Length : 0;
			Name_Length = 0;
			Name = "";
			MDE = (mde != null) ? new ASCIIEncoding().GetBytes(mde) : new byte[0];
		}
		public MetadataEntry(int tag, DataTypes type, int arraysize, int count, string name, byte[] mde) {
			Tag = tag;
			Data_Type = type;
			Array_Size = arraysize;
			Count = count;
			// name must not be null.
			Name_Length = name.Length;
			Name = name;
			MDE = mde;
		}

		/// <summary>
		/// ProVAL formatted data.  Casts data elements appropriate to ProVAL format.
		/// </summary>
		public byte[] ProVALFormatted
		{
			get
			{
				MemoryStream ms = new MemoryStream();

				// The layout is five 4-byte ints (20 bytes), then the name bytes, then the value.
				// For example, an Int32 entry with an empty name is 20 + 0 + 4 = 24 bytes.
				ms.Write(BitConverter.GetBytes(Tag), 0, 4);
				ms.Write(BitConverter.GetBytes((int)Data_Type), 0, 4);
				ms.Write(BitConverter.GetBytes(Array_Size), 0, 4);
				ms.Write(BitConverter.GetBytes(Count), 0, 4);
				ms.Write(BitConverter.GetBytes(Name_Length), 0, 4);
				// Name.Length serves as the byte count, which holds because ASCII uses one byte
				// per character.
				ms.Write(new ASCIIEncoding().GetBytes(Name), 0, Name.Length);
				ms.Write(MDE, 0, MDE.Length);

				byte[] result = new byte[ms.Length];
				ms.Position = 0;
				ms.Read(result, 0, result.Length);

				return result;
			}
		}
	}
}
