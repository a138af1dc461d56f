/*
 * Computes a file's CRC-32 by reading the whole file into memory and passing the bytes to
 * SharpZipLib's Crc32, returning the checksum as a long.
 */
using System;

namespace FileFormats
{
	[System.Runtime.InteropServices.ClassInterface(
		 System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
    System.Runtime.InteropServices.Guid("5b76675d-de32-11db-8314-0800200c9a66")]
	public class Crc32
	{
		#region Public Methods

        public static long GetChecksum(string path)
        {
            System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            byte[] bytes = new byte[br.BaseStream.Length];
            br.Read(bytes, 0, bytes.Length);
            br.Close();

            ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc32.Update(bytes);
            // The CRC is a 32-bit unsigned value held in a long, so the result is never negative.
            return crc32.Value;
        }

		#endregion
	}
}
