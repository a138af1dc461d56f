/*
 * Encrypts and decrypts whole files with DES, taking both key and IV from one static string. A
 * file made by EncryptFile can be read back by DecryptFile or DecryptToMemory only while that
 * string is unchanged. EncryptFile buffers the whole input in memory before writing. The two
 * decrypt methods stream through a CryptoStream instead.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace FileFormats
{
	[System.Runtime.InteropServices.ClassInterface(
		 System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
	 System.Runtime.InteropServices.Guid("5b76675e-de32-11db-8314-0800200c9a66")]
	public static class Crypto
    {
        /// <summary>
        /// Every method sets Key and IV from the ASCII bytes of this string, so it must stay 8
        /// ASCII characters, the DES key and block size; any other length makes those setters
        /// throw.
        /// </summary>
        private static string sKey = "CHANGEME";

        private static string GenerateKey()
        {
            // Create a new DES security key.
            DESCryptoServiceProvider desCrypto = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();
            return ASCIIEncoding.ASCII.GetString(desCrypto.Key);
        }

        public static void EncryptFile(string sInputFilename, string sOutputFilename)
        {
            try
            {
                FileStream fsInput = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
                DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                desCrypto.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                desCrypto.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

                // Create a DES encryptor from this instance
                ICryptoTransform desencrypt = desCrypto.CreateEncryptor();

                byte[] fsInputBytes = new byte[fsInput.Length];
                fsInput.Read(fsInputBytes, 0, fsInputBytes.Length);
                fsInput.Close();

                FileStream fsOutput = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);

                // Closing the CryptoStream writes the final padded block, so the output is
                // incomplete without it; the Close also closes fsOutput.
                CryptoStream csEncrypt = new CryptoStream(fsOutput, desencrypt, CryptoStreamMode.Write);
                csEncrypt.Write(fsInputBytes, 0, fsInputBytes.Length);
                csEncrypt.Close();
                fsOutput.Close();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static void DecryptFile(string sInputFilename, string sOutputFilename)
        {
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
            desCrypto.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            desCrypto.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

            FileStream fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            ICryptoTransform desdecrypt = desCrypto.CreateDecryptor();
            CryptoStream crypto = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);
            // The decrypted bytes are decoded as text by the StreamReader and re-encoded by the
            // StreamWriter, so the output holds the decoded text in the writer's default encoding
            // rather than a byte-for-byte copy.
            StreamWriter fsDecrypted = new StreamWriter(sOutputFilename);
            using (StreamReader reader = new StreamReader(crypto))
                fsDecrypted.Write(reader.ReadToEnd());
            fsDecrypted.Flush();
            fsDecrypted.Close();
        }

        public static MemoryStream DecryptToMemory(string aInputFilename)
        {
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
            desCrypto.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            desCrypto.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

            FileStream rFStream = new FileStream(aInputFilename, FileMode.Open, FileAccess.Read);

            ICryptoTransform desdecrypt = desCrypto.CreateDecryptor();
            
            CryptoStream crypto = new CryptoStream(rFStream, desdecrypt, CryptoStreamMode.Read);
            
            MemoryStream ms = new MemoryStream();
            // CopyTo drains the CryptoStream, which strips the padding from the last block;
            // closing it afterwards also closes the file.
            crypto.CopyTo(ms);
            
            crypto.Close();

            // Rewound so the caller reads from the first decrypted byte; the caller owns and must
            // close the returned stream.
            ms.Position = 0;

            return ms;
        }
    }
}
