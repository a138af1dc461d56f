using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenveDor
{
	public static class Crypto
	{
		/// <summary>
		/// Key and IV are both the ASCII bytes of this string. It must therefore be exactly 8 ASCII
		/// characters, the DES key and block size; any other length throws when assigned.
		/// Encryption and every decryption must use the same value.
		/// </summary>
		static string sKey = "CHANGEME";

		/// <summary>
		/// Generates a new DES key and returns it as a string.
		/// The Key MUST be exchange between the Encrypt & Decrypt parties.
		/// </summary>
		static string GenerateKey()
		{
			// Create a New DES Crypto
			DESCryptoServiceProvider desCrypto = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();

			return Encoding.ASCII.GetString(desCrypto.Key);
		}

		/// <summary>
		/// This method is used to Encrypt the input File
		/// A output file will be given from the User when they call this method
		/// </summary>
		public static void EncryptFile(
			string sInputFilename,
			string sOutputFilename)
		{
			FileStream fsInput = new FileStream(sInputFilename,
				FileMode.Open,
				FileAccess.Read);

			DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();

			desCrypto.Key = Encoding.ASCII.GetBytes(sKey);
			desCrypto.IV = Encoding.ASCII.GetBytes(sKey);


			ICryptoTransform desencrypt = desCrypto.CreateEncryptor();

			// The whole input is read into memory before the output file is opened.
			byte[] bytearrayinput = new byte[fsInput.Length];

			fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
			fsInput.Close();

			FileStream fsEncrypted = new FileStream(sOutputFilename,
				FileMode.Create,
				FileAccess.Write);
			CryptoStream cryptostream = new CryptoStream(fsEncrypted,
					desencrypt,
					CryptoStreamMode.Write);
			cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);
			// Closing the CryptoStream writes the final padded block, so it must close before
			// fsEncrypted.
			cryptostream.Close();

			fsEncrypted.Close();
		}

		/// <summary>
		/// This method is used to Decrypt the input File.
		/// A output file is given by the user.
		/// </summary>
		public static void DecryptFile(
			string sInputFilename,
			string sOutputFilename)
		{
			DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
			DES.Key = Encoding.ASCII.GetBytes(sKey);
			DES.IV = Encoding.ASCII.GetBytes(sKey);

			FileStream fsread = new FileStream(sInputFilename,
				FileMode.Open,
				FileAccess.Read);
			ICryptoTransform desdecrypt = DES.CreateDecryptor();
			CryptoStream cryptostreamDecr = new CryptoStream(fsread,
				desdecrypt,
				CryptoStreamMode.Read);
			StreamWriter fsDecrypted = new StreamWriter(sOutputFilename);
			// The plaintext passes through StreamReader and StreamWriter as text, UTF-8 by
			// default, so this suits text content.
			using (StreamReader reader = new StreamReader(cryptostreamDecr))
				fsDecrypted.Write(reader.ReadToEnd());
			fsDecrypted.Flush();
			fsDecrypted.Close();
		}

		/// <summary>
		/// The whole plaintext is held in memory, and the caller owns the returned stream.
		/// </summary>
		public static MemoryStream DecryptToMemory(string aInputFilename)
		{
			DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
			DES.Key = Encoding.ASCII.GetBytes(sKey);
			DES.IV = Encoding.ASCII.GetBytes(sKey);

			FileStream fileStream = new FileStream(aInputFilename, FileMode.Open, FileAccess.Read);
			ICryptoTransform desdecrypt = DES.CreateDecryptor();
			CryptoStream cryptostreamDecr = new CryptoStream(fileStream, desdecrypt, CryptoStreamMode.Read);
			MemoryStream memoryStream = new MemoryStream();
			cryptostreamDecr.CopyTo(memoryStream);
			// This also closes the file stream underneath.
			cryptostreamDecr.Close();
			// Rewound so callers read from the start.
			memoryStream.Position = 0;
			return memoryStream;
		}

		public static MemoryStream DecryptToMemory(Stream stream)
		{
			DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
			DES.Key = Encoding.ASCII.GetBytes(sKey);
			DES.IV = Encoding.ASCII.GetBytes(sKey);

			ICryptoTransform desdecrypt = DES.CreateDecryptor();
			CryptoStream cryptostreamDecr = new CryptoStream(stream, desdecrypt, CryptoStreamMode.Read);
			MemoryStream memoryStream = new MemoryStream();
			cryptostreamDecr.CopyTo(memoryStream);
			// This also closes the caller's stream, so the caller must not use it afterwards.
			cryptostreamDecr.Close();
			memoryStream.Position = 0;
			return memoryStream;
		}
	}
}
