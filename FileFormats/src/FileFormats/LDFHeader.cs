/*
 * Reads and writes the fixed-width header of an LDF file. Each text field is stored in a
 * reversible byte scramble. ParseHeader reads a 4-byte version tag, unscrambles it and hands the
 * same BinaryReader to one version-specific reader. That reader pulls fields strictly in file
 * order, so each read depends on every earlier read having used its exact width. BuildHeader does
 * the opposite: it scrambles the fields of a RaltalinData into the "V5.0" layout that ReadHeader50
 * parses. The written header is always 420 bytes.
 */
using System;
using System.Text;
using System.IO;
using FenveDor;
using Analysis;
using FenveDor.Analysis;
using System.Runtime.InteropServices;

namespace FileFormats
{
    /// <summary>
    /// Holds only static helpers and no instance state; the header position lives entirely in the
    /// caller's BinaryReader.
    /// </summary>
    [Guid("5b76675f-de32-11db-8314-0800200c9a66")]
    class LDFHeader
    {
        #region Read Format

        /// <summary>
        /// Reads one fixed-width field and returns it unscrambled and trimmed. If the stream ends
        /// early or Read throws, the unread bytes stay zero, so a field is never skipped partly,
        /// and a later field is never misread because of a short one.
        /// </summary>
        static private string ReadValue(ref BinaryReader br, int length)
        {
            byte[] packet = new byte[length];

            try
            {
                br.Read(packet, 0, length);
            }
            catch (Exception) { }

            return EncodeString(packet).Trim();
        }

        static private String EncodeString(byte[] b)
        {
            // Code page 28591 maps each byte to the char with the same value, so the char-to-byte
            // cast in the other overload gets back the raw bytes. Running the scramble again
            // undoes it, and the result is read as ASCII.
            string returnString = Encoding.ASCII.GetString(EncodeString(Encoding.GetEncoding(28591).GetString(b), b.Length));

            try
            {
                // Cuts the text at the first NUL. When none is present, IndexOf returns -1,
                // Substring throws, and the catch keeps the whole string.
                returnString = returnString.Substring(0, returnString.IndexOf('\0'));
            }
            catch { }
            try
            {
                // Cuts the text at the first backspace character, falling back in the same way
                // when there is none.
                returnString = returnString.Substring(0, returnString.IndexOf('\u0008'));
            }
            catch { }
            return returnString;
        }

        /// <summary>
        /// Copies the string into a buffer of exactly length bytes, cut off or zero-padded as
        /// needed. It then mixes the low nibbles of mirrored bytes. A null string returns
        /// unscrambled zero bytes.
        /// </summary>
        static private byte[] EncodeString(string s, int length)
        {
            if (s == null) return new byte[length];

            byte[] value = new byte[length];

            // Any characters past length are dropped. For example, "1234" written to 3 bytes keeps
            // "123".
            int min = Math.Min(s.Length, value.Length);
            for (int i = 0; i < min; i++)
                value[i] = (byte)(s[i]);
            // Swaps the low nibbles of byte i and its mirror, adding 8 mod 16 to each. For
            // example, 0x41,0x42 becomes 0x4A,0x49. Running the loop again gives 0x41,0x42 back,
            // because 8+8 wraps to 0. This is why the same routine both encodes and decodes.
            for (int i = 0; i < value.Length / 2; i++)
            {
                byte temp = value[value.Length - 1 - i];
                byte temp2 = value[i];
                value[value.Length - 1 - i] = (byte)(temp & 0xF0 | ((temp2 & 0x0F) + 8 & 0x0F));
                value[i] = (byte)(((temp & 0x0F) + 8) & 0x0F | (temp2 & 0xF0));
            }
            // On an odd length, the middle byte has no partner, so its two nibbles are swapped
            // instead. Doing this twice also restores the byte.
            if (value.Length % 2 == 1)
                value[value.Length / 2] = (byte)((value[value.Length / 2] & 0x0F) << 4 | (value[value.Length / 2] & 0xF0) >> 4);

            byte[] returnVal = new byte[length];
            Array.Copy(value, returnVal, Math.Min(value.Length, returnVal.Length));
            return returnVal;
        }

        /// <summary>
        /// Unknown version tags match no case, so the returned object keeps only what the
        /// RaltalinData constructor sets, and the reader has used just the 4 version bytes.
        /// </summary>
        static public FenveDor.RaltalinData ParseHeader(ref BinaryReader header)
        {
            FenveDor.RaltalinData ad = new RaltalinData();

            byte[] version = new byte[4];
            header.Read(version, 0, 4);

            string ver = EncodeString(version);
            
            switch (ver)
            {
                case "V4.5":
                case "V4.6":
                    ReadHeader45(ref ad, ref header);
                    break;
                case "V4.7":
                    ReadHeader47(ref ad, ref header);
                    break;
                case "V4.8":
                case "V4.9":
                    ReadHeader48(ref ad, ref header);
                    break;
                case "V5.0":
                case "V5.1":
                case "V5.2":
                    ReadHeader50(ref ad, ref header);
                    break;
            }

            return ad;
        }

        static private void ReadHeader45(ref FenveDor.RaltalinData ad, ref BinaryReader br)
        {
            ad.SerialNumber = ReadValue(ref br, 21);
            ad.Company = ReadValue(ref br, 25);
            ad.Operator = ReadValue(ref br, 25);
            ad.CertificationNumber = ReadValue(ref br, 20);
            ad.CertificationDate = ReadValue(ref br, 8);
            ad.District = ReadValue(ref br, 25);
            ad.Job = ReadValue(ref br, 7);
            ad.County = ReadValue(ref br, 3);
            ad.Division = ReadValue(ref br, 2);
            ad.Resident = ReadValue(ref br, 2);
            ad.Pavement = ReadValue(ref br, 21);
            ad.Lane = ReadValue(ref br, 10);
            ad.Route = ReadValue(ref br, 21);
            ad.Pass = ReadValue(ref br, 21);
            ad.Comments = ReadValue(ref br, 116);
            ad.Speeds.AddSpeed(0, 10); // Default to 10 MPH since the speed is not stored.
            // This 21-byte field is read and thrown away only to move the reader past it, keeping
            // the following fields aligned.
            ReadValue(ref br, 21); // What does this information hold?
            ad.HorizontalCalFactor = Convert.ToDouble(ReadValue(ref br, 21));
            // The time and date are five single raw bytes (hour, minute, second, month, day),
            // followed by a 4-character year. An invalid combination makes the DateTime
            // constructor throw.
            int hour = br.ReadByte();
            int min = br.ReadByte();
            int sec = br.ReadByte();
            int month = br.ReadByte();
            int day = br.ReadByte();
            int year = 2000;
            if (!Int32.TryParse(ReadValue(ref br, 4), out year))
                year = 2000;
            ad.CollectedDateTime = new DateTime(year, month, day, hour, min, sec);
            ad.BeginningReference = Convert.ToDouble(ReadValue(ref br, 10));
            // A raw direction byte of 78 means Negative; any other value means Positive.
            ad.CollectionDir = (br.ReadByte() == 78) ? CollectionDirection.Negative : CollectionDirection.Positive;
            ad.PrePost = 16.25; // Just default since it is not available
            ad.SampleRate = SampleRate.Standard;
            ad.AnalogFilter = 0.3;
            ad.AnitAliasingFilter = 24;
        }

        /// <summary>
        /// Same layout as 4.5 except for a 3-character speed. That speed is stored in KPH and
        /// converted to MPH before it is recorded.
        /// </summary>
        static private void ReadHeader47(ref FenveDor.RaltalinData ad, ref BinaryReader br)
        {
            ad.SerialNumber = ReadValue(ref br, 21);
            ad.Company = ReadValue(ref br, 25);
            ad.Operator = ReadValue(ref br, 25);
            ad.CertificationNumber = ReadValue(ref br, 20);
            ad.CertificationDate = ReadValue(ref br, 8);
            ad.District = ReadValue(ref br, 25);
            ad.Job = ReadValue(ref br, 7);
            ad.County = ReadValue(ref br, 3);
            ad.Division = ReadValue(ref br, 2);
            ad.Resident = ReadValue(ref br, 2);
            ad.Pavement = ReadValue(ref br, 21);
            ad.Lane = ReadValue(ref br, 10);
            ad.Route = ReadValue(ref br, 21);
            ad.Pass = ReadValue(ref br, 21);
            ad.Comments = ReadValue(ref br, 116);
            ad.Speeds.AddSpeed(0, Convert.ToDouble(ReadValue(ref br, 3)) * Conversions.KPH_TO_MPH);
            ReadValue(ref br, 21); // What does this information hold?
            ad.HorizontalCalFactor = Convert.ToDouble(ReadValue(ref br, 21));
            int hour = br.ReadByte();
            int min = br.ReadByte();
            int sec = br.ReadByte();
            int month = br.ReadByte();
            int day = br.ReadByte();
            int year = 2000;
            if (!Int32.TryParse(ReadValue(ref br, 4), out year))
                year = 2000;
            ad.CollectedDateTime = new DateTime(year, month, day, hour, min, sec);
            ad.BeginningReference = Convert.ToDouble(ReadValue(ref br, 10));
            ad.CollectionDir = (br.ReadByte() == 78) ? CollectionDirection.Negative : CollectionDirection.Positive;
            ad.PrePost = 16.25; // Just default since it is not available
            ad.SampleRate = SampleRate.Standard;
            // The filters depend on the converted speed. An average under 20 gives 0.3 and 24; 20
            // or more gives 0.8 and 132.
            if (ad.Speeds.Average < 20) // assumes in MPH
            {
                ad.AnalogFilter = 0.3;
                ad.AnitAliasingFilter = 24;
            }
            else
            {
                ad.AnalogFilter = 0.8;
                ad.AnitAliasingFilter = 132;
            }
        }

        /// <summary>
        /// Adds sample interval, analog filter and pre/post fields after the speed. From here on,
        /// most fields fall back to a default when they fail to parse. The bytes are used up either
        /// way, so the next field stays aligned.
        /// </summary>
        static private void ReadHeader48(ref FenveDor.RaltalinData ad, ref BinaryReader br)
        {
            ad.SerialNumber = ReadValue(ref br, 21);
            ad.Company = ReadValue(ref br, 25);
            ad.Operator = ReadValue(ref br, 25);
            ad.CertificationNumber = ReadValue(ref br, 20);
            ad.CertificationDate = ReadValue(ref br, 8);
            ad.District = ReadValue(ref br, 25);
            ad.Job = ReadValue(ref br, 7);
            ad.County = ReadValue(ref br, 3);
            ad.Division = ReadValue(ref br, 2);
            ad.Resident = ReadValue(ref br, 2);
            ad.Pavement = ReadValue(ref br, 21);
            ad.Lane = ReadValue(ref br, 10);
            ad.Route = ReadValue(ref br, 21);
            ad.Pass = ReadValue(ref br, 21);
            ad.Comments = ReadValue(ref br, 116);
            try
            {
                ad.Speeds.AddSpeed(0, Convert.ToDouble(ReadValue(ref br, 3)) * Conversions.KPH_TO_MPH); // KPH
            }
            catch
            {
                ad.Speeds.AddSpeed(0, 10); // Default in MPH
            }

            try
            {
                // The stored value is an interval and is inverted. For example, "10" gives 0.1. A
                // stored 0 gives infinity rather than the fallback, because dividing doubles does
                // not throw.
                ad.SampleRate = 1 / Convert.ToDouble(ReadValue(ref br, 3));
            }
            catch
            {
                ad.SampleRate = SampleRate.Standard;
            }

            try
            {
                ad.AnalogFilter = Convert.ToDouble(ReadValue(ref br, 4));
            }
            catch
            {
                ad.AnalogFilter = 0.3;
            }
            
            try
            {
               ad.PrePost = Convert.ToDouble(ReadValue(ref br, 7));
            }
            catch
            {
                ad.PrePost = 300;
            }

            ReadValue(ref br, 21); // What does this information hold?
            try
            {
                ad.HorizontalCalFactor = Convert.ToDouble(ReadValue(ref br, 21));
            }
            catch
            {
                ad.HorizontalCalFactor = 80;
            }

            try
            {
                // The date's raw bytes and year are all read before the DateTime is built. A bad
                // month or day therefore falls back to DateTime's default value without moving the
                // reader any further.
                int hour = br.ReadByte();
                int min = br.ReadByte();
                int sec = br.ReadByte();
                int month = br.ReadByte();
                int day = br.ReadByte();
                int year = Int32.Parse(ReadValue(ref br, 4));
                ad.CollectedDateTime = new DateTime(year, month, day, hour, min, sec);
            }
            catch
            {
                ad.CollectedDateTime = new DateTime();
            }

            try
            {
                ad.BeginningReference = Convert.ToDouble(ReadValue(ref br, 10));
            }
            catch
            {
                ad.BeginningReference = 0;
            }

            ad.CollectionDir = (br.ReadByte() == 78) ? CollectionDirection.Negative : CollectionDirection.Positive;
            // Only the anti-aliasing filter is derived from speed here; the analog filter comes
            // from the file.
            if (ad.Speeds.Average < 20) // assumes in MPH
            {
                ad.AnitAliasingFilter = 24;
            }
            else
            {
                ad.AnitAliasingFilter = 132;
            }
        }

        /// <summary>
        /// The layout BuildHeader writes: like 4.8, but with a 10-character model number after the
        /// serial number, plus extra clean-up on pre/post and the beginning reference.
        /// </summary>
        static private void ReadHeader50(ref FenveDor.RaltalinData ad, ref BinaryReader br)
        {
            ad.SerialNumber = ReadValue(ref br, 21);
            ad.ModelNumber = ReadValue(ref br, 10);
            ad.Company = ReadValue(ref br, 25);
            ad.Operator = ReadValue(ref br, 25);
            ad.CertificationNumber = ReadValue(ref br, 20);
            ad.CertificationDate = ReadValue(ref br, 8);
            ad.District = ReadValue(ref br, 25);
            ad.Job = ReadValue(ref br, 7);
            ad.County = ReadValue(ref br, 3);
            ad.Division = ReadValue(ref br, 2);
            ad.Resident = ReadValue(ref br, 2);
            ad.Pavement = ReadValue(ref br, 21);
            ad.Lane = ReadValue(ref br, 10);
            ad.Route = ReadValue(ref br, 21);
            ad.Pass = ReadValue(ref br, 21);
            ad.Comments = ReadValue(ref br, 116);
            try
            {
                ad.Speeds.AddSpeed(0, Convert.ToDouble(ReadValue(ref br, 3)) * Conversions.KPH_TO_MPH); // KPH
            }
            catch
            {
                ad.Speeds.AddSpeed(0, 10); // Default in MPH
            }

            try
            {
                ad.SampleRate = 1 / Convert.ToDouble(ReadValue(ref br, 3));
            }
            catch
            {
                ad.SampleRate = SampleRate.Standard;
            }

            try
            {
                ad.AnalogFilter = Convert.ToDouble(ReadValue(ref br, 4)); // hertz
            }
            catch
            {
                ad.AnalogFilter = 0.3;
            }
            try
            {
                string temp = ReadValue(ref br, 7); // pre-post
                // Any '?' in the pre/post text is read as a decimal point before parsing. Values
                // over 1000 are replaced by 300, the same as a parse failure.
                temp = temp.Replace('?', '.');
                ad.PrePost = Convert.ToDouble(temp);
                if (ad.PrePost > 1000)
                {
                    ad.PrePost = 300;
                }
            }
            catch
            {
                ad.PrePost = 300;
            }

            ReadValue(ref br, 21);

            try
            {
                ad.HorizontalCalFactor = Convert.ToDouble(ReadValue(ref br, 21));
            }
            catch
            {
                ad.HorizontalCalFactor = 80;
            }
            try
            {
                int hour = br.ReadByte();
                int min = br.ReadByte();
                int sec = br.ReadByte();
                int month = br.ReadByte();
                int day = br.ReadByte();
                int year = Int32.Parse(ReadValue(ref br, 4));
                ad.CollectedDateTime = new DateTime(year, month, day, hour, min, sec);
            }
            catch
            {
                ad.CollectedDateTime = new DateTime(2000, 1, 1, 1, 1, 0);
            }

            try
            {
                string temp = ReadValue(ref br, 10);
                // Removes every character except digits and '-' before parsing, so "12.5" becomes
                // 125. BuildHeader writes this field as an integer, so its own output loses
                // nothing here.
                ad.BeginningReference = Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(temp, "[^0-9-]", ""));
            }
            catch
            {
                ad.BeginningReference = 0;
            }

            // Matches the '+'/'-' byte that BuildHeader writes.
            ad.CollectionDir = (br.ReadByte() == 45) ? CollectionDirection.Negative : CollectionDirection.Positive; // '-' (45) marks the negative direction.
        }
        /// <summary>
        /// Generates the packet to save internally in the LDF file.
        /// </summary>
        /// <param name="amesdata">Header data we need to load to build this packet.</param>
        /// <returns>Byte packet containing all information for the header packet</returns>
        static public byte[] BuildHeader(FenveDor.RaltalinData amesdata)
        {
            // Field order and widths must match ReadHeader50 exactly. Any width change here moves
            // every later field for the reader.
            MemoryStream ms = new MemoryStream();
                        
            ms.Write(EncodeString("V5.0", 4), 0, 4);
            ms.Write(EncodeString(amesdata.SerialNumber, 21), 0, 21);
            ms.Write(EncodeString(amesdata.ModelNumber, 10), 0, 10);
            ms.Write(EncodeString(amesdata.Company, 25), 0, 25);
            ms.Write(EncodeString(amesdata.Operator, 25), 0, 25);
            ms.Write(EncodeString(amesdata.CertificationNumber, 20), 0, 20);
            ms.Write(EncodeString(amesdata.CertificationDate, 8), 0, 8);
            ms.Write(EncodeString(amesdata.District, 25), 0, 25);
            ms.Write(EncodeString(amesdata.Job, 7), 0, 7);
            ms.Write(EncodeString(amesdata.County, 3), 0, 3);
            ms.Write(EncodeString(amesdata.Division, 2), 0, 2);
            ms.Write(EncodeString(amesdata.Resident, 2), 0, 2);
            ms.Write(EncodeString(amesdata.Pavement, 21), 0, 21);
            ms.Write(EncodeString(amesdata.Lane, 10), 0, 10);
            ms.Write(EncodeString(amesdata.Route, 21), 0, 21);
            ms.Write(EncodeString(amesdata.Pass, 21), 0, 21);
            ms.Write(EncodeString(amesdata.Comments, 116), 0, 116);
            // The MPH average is converted to KPH and cut to an integer. It then has to fit in 3
            // characters, since longer text is cut off.
            ms.Write(EncodeString(Convert.ToString((int)(amesdata.Speeds.Average * Conversions.MPH_TO_KPH)), 3), 0, 3); //Assumed MPH in RaltalinData.
            // Stores the inverse of the sample rate as an integer. For example, a rate of 0.1 is
            // written as "10".
            ms.Write(EncodeString(Convert.ToString((int)(1 / amesdata.SampleRate)), 3), 0, 3);
            // A non-positive analog filter is replaced with 0.1 so the field always holds a
            // positive value. The text form is cut to 4 characters, so 0.125 becomes "0.12".
            ms.Write(EncodeString(Convert.ToString((amesdata.AnalogFilter > 0) ? amesdata.AnalogFilter : 0.1), 4), 0, 4);
            ms.Write(EncodeString(Convert.ToString((int)amesdata.PrePost), 7), 0, 7);
            // Writes a placeholder into the 21-byte field that every reader skips.
            ms.Write(EncodeString(Convert.ToString(0), 21), 0, 21); // What does this information hold?
            ms.Write(EncodeString(Convert.ToString(amesdata.HorizontalCalFactor), 21), 0, 21);
            ms.WriteByte((byte)amesdata.CollectedDateTime.Hour);
            ms.WriteByte((byte)amesdata.CollectedDateTime.Minute);
            ms.WriteByte((byte)amesdata.CollectedDateTime.Second);
            ms.WriteByte((byte)amesdata.CollectedDateTime.Month);
            ms.WriteByte((byte)amesdata.CollectedDateTime.Day);
            ms.Write(EncodeString(Convert.ToString(amesdata.CollectedDateTime.Year), 4), 0, 4);
            // The beginning reference is cut to an integer, and its text form is then cut to 10
            // characters.
            ms.Write(EncodeString(Convert.ToString((int)amesdata.BeginningReference), 10), 0, 10);
            ms.WriteByte((amesdata.CollectionDir == CollectionDirection.Positive) ? ((byte)'+') : ((byte)'-'));

            // Rewinds the stream and copies out everything written, giving the 420-byte header.
            ms.Position = 0;
            byte[] tempPacket = new byte[ms.Length];
            ms.Read(tempPacket, 0, tempPacket.Length);
            return tempPacket;
        }

        #endregion
    }
}
