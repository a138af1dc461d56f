/*
 * Reads and writes LDF laser profile files, where each 16-bit little-endian word holds an
 * elevation in its low 13 bits and an event flag in its top 3 bits. Read parses the header through
 * LDFHeader, decodes every word of the first file, and records marker and speed-flag events. It
 * then splits the samples into pre-run, collection and post-run arrays using the header's PrePost
 * distance. If a second-track file exists, it decodes that file's elevations into the second
 * profile. It also takes marker comments from a matching EVN text file. Write reverses this,
 * producing one numbered file per profile, and BuildSample encodes each word.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using FenveDor;
using Analysis;
using SpectralFilters;

namespace FileFormats 
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5b766758-de32-11db-8314-0800200c9a66")]
    public class LaserDataFormat
    {
        /// <summary>
        /// Instance wrapper over the static Read, because COM clients reach this class only through
        /// its AutoDual instance interface.
        /// </summary>
        public RaltalinData ReadLDF(string filepath, bool dualtrack)
        {
            return Read(filepath, dualtrack);
        }

        /// <summary>
        /// Returns the parsed data even when the header, sample loop or array split throws, because
        /// those exceptions are swallowed or only printed, so fields can stay at their defaults.
        /// </summary>
        public static RaltalinData Read(string filepath, bool dualtrack)
        {
            RaltalinData data = new RaltalinData();
            FileInfo file = new FileInfo(filepath);
            BinaryReader reader = new BinaryReader(new FileStream(filepath, FileMode.Open, FileAccess.Read));          
            List<double> elevations = new List<double>();

            // Dual-track mode needs a partner file whose name differs only in a leading '1' or
            // '2'; for example "1road.ldf" needs "2road.ldf" in the same folder, otherwise only
            // one profile is built.
            if (dualtrack)
            {
                FileInfo CurrT = new FileInfo(filepath);
                if (CurrT.Name.StartsWith("1"))
                    dualtrack = (new FileInfo(Path.Combine(file.DirectoryName, "2" + CurrT.Name.Substring(1)))).Exists;
                else if (CurrT.Name.StartsWith("2"))
                    dualtrack = (new FileInfo(Path.Combine(file.DirectoryName, "1" + CurrT.Name.Substring(1)))).Exists;
                else dualtrack = false;
            }

            // Process LDF header in unsynchronized secific manner...
            try 
            {
                // If parsing throws, data stays the empty instance created above and decoding
                // continues from wherever the reader stopped.
                data = LDFHeader.ParseHeader(ref reader);
            }
            catch (Exception)
            {
            }

            data.Profiles = new Profile[dualtrack ? 2 : 1];

            for (int i = 0; i < data.Profiles.Length; i++)
            {
                data.Profiles[i] = new Profile();
                data.Profiles[i].Label = "ODS " + (i + 1);
                // Each profile copies the header values here, because the later split reads
                // Profiles[i].SampleRate rather than data.SampleRate.
                data.Profiles[i].PrePostRun = data.PrePost;
                data.Profiles[i].HorizontalCalibrationFactor = data.HorizontalCalFactor;
                data.Profiles[i].SampleRate = data.SampleRate;
            }

            // Read entire profile into memory byte-by-byte and convert into meters
            List<int> speeds = new List<int>();
            int currentindex = 0;
            Ignore scratch = new Ignore();
            try
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // A word whose top bits are 0x2000, 0x4000, 0x6000 or 0x8000 is followed by an
                    // extra word that is read inside the same pass as the marker's type. The
                    // marker sits at currentindex * SampleRate - PrePost, measured from the start
                    // of collection.
                    ushort profile = reader.ReadUInt16();
                    // The low 13 bits span 0..8191 in steps of 1/204.8. For example, raw 4300
                    // gives 4300 / 204.8 - 20 ≈ 0.996, and raw 0 gives -20.
                    double profilevalue = ((profile & (0x1FFF)) / 204.8) - 20.0;
                    elevations.Add(profilevalue);

                    // Mile Marker, Ref Marker, Intersection Marker, Bridge
                    if ((profile & (0xe000)) == (0x2000) ||
                        (profile & (0xe000)) == (0x4000) ||
                        (profile & (0xe000)) == (0x6000) ||
                        (profile & (0xe000)) == (0x8000))
                        data.Events.AddMarker(new Marker((currentindex * data.Profiles[0].SampleRate - data.PrePost), reader.ReadUInt16()));

                    // data[Speed]
                    if ((profile & (0xe000)) == (0xa000))
                        speeds.Add(currentindex);

                    // Only elevation words advance the index, so the consumed marker type word
                    // does not shift later sample positions.
                    currentindex++;
                }
                reader.Close();
            }
            catch (Exception)
            {
            }

            //Create Ignore 
            if (speeds.Count > 0)
                scratch.StartingPoint = speeds[0] * data.SampleRate - data.PrePost;

            // Speed-flagged sample indices closer than 5 apart form one Ignore range. For example,
            // [10, 11, 12, 20, 21] gives ranges 10–12 and 20–21, each converted to distance as
            // index * SampleRate - PrePost.
            for (int i = 1; i < speeds.Count; i++)
                if ((speeds[i] - speeds[i - 1]) > 4)
                {
                    scratch.StopingPoint = speeds[i - 1] * data.SampleRate - data.PrePost;
                    data.Events.AddIgnore(scratch);
                    scratch = new Ignore();
                    scratch.StartingPoint = speeds[i] * data.SampleRate - data.PrePost;
                }

            // The last flagged run ends with the data
            if (speeds.Count > 0)
            {
                scratch.StopingPoint = speeds[speeds.Count - 1] * data.SampleRate - data.PrePost;
                data.Events.AddIgnore(scratch);
            }

            try
            {
                // Pre and post sample counts come from PrePost / SampleRate, truncated. For
                // example, PrePost 50 and SampleRate 0.5 give 100 samples at each end, with the
                // rest as collection.
                int prepostsamplecount = (int)(data.PrePost / data.Profiles[0].SampleRate);

                double[] profiles = new double[prepostsamplecount];
                Array.Copy(elevations.ToArray(), profiles, profiles.Length);
                data.Profiles[0].PreRunData = profiles;

                // If there are fewer than twice prepostsamplecount samples, the size is negative
                // and the throw is caught below, leaving the collection and post-run arrays unset.
                profiles = new double[elevations.Count - (2 * prepostsamplecount)];
                Array.Copy(elevations.ToArray(), prepostsamplecount, profiles, 0, profiles.Length);
                data.Profiles[0].CollectionData = profiles;

                profiles = new double[prepostsamplecount];
                Array.Copy(elevations.ToArray(), elevations.Count - prepostsamplecount, profiles, 0, profiles.Length);
                data.Profiles[0].PostRunData = profiles;
                data.Profiles[0].Identifier.Identifier = FenveDor.DefaultSamples.Profile_1.Profile.Identifier;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            reader.Close();

            // The second track adds only elevations. Its header result is discarded, and its
            // markers and speed flags create no events, so all events come from track 1.
            if (dualtrack)
            {
                //opens track 2 and adds it to the collection list
                string filename = file.Name;
                if (file.Name.StartsWith("1"))
                    filename = "2" + filename.Substring(1);
                else if (file.Name.StartsWith("2"))
                    filename = "1" + filename.Substring(1);
                reader = new BinaryReader(new FileStream(Path.Combine(file.DirectoryName, filename), FileMode.Open, FileAccess.Read));

                LDFHeader.ParseHeader(ref reader);
                elevations.Clear();

                // Read entire profile into memory byte-by-byte and convert into meters
                try
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        ushort profile = reader.ReadUInt16();
                        // Marker type words are still consumed so they are not mistaken for
                        // elevations; speed-flagged words are kept as ordinary samples.
                        elevations.Add(((profile & (0x1FFF)) / 204.8) - 20.0);
                    
                        // Mile Marker, Ref Marker, Intersection Marker
                        if ((profile & (0xe000)) == (0x2000) ||
                            (profile & (0xe000)) == (0x4000) ||
                            (profile & (0xe000)) == (0x6000) ||
                            (profile & (0xe000)) == (0x8000))
                            reader.ReadUInt16();
                    }
                }
                catch (Exception)
                {
                }
                reader.Close();

                try
                {
                    // Uses track 1's PrePost, with the same sample rate copied into both profiles.
                    int prepostsamplecount = (int)(data.PrePost / data.Profiles[1].SampleRate);

                    double[] profiles = new double[prepostsamplecount];
                    Array.Copy(elevations.ToArray(), profiles, profiles.Length);
                    data.Profiles[1].PreRunData = profiles;

                    profiles = new double[elevations.Count - (2 * prepostsamplecount)];
                    Array.Copy(elevations.ToArray(), prepostsamplecount, profiles, 0, profiles.Length);
                    data.Profiles[1].CollectionData = profiles;

                    profiles = new double[prepostsamplecount];
                    Array.Copy(elevations.ToArray(), elevations.Count - prepostsamplecount, profiles, 0, profiles.Length);
                    data.Profiles[1].PostRunData = profiles;
                    data.Profiles[1].Identifier.Identifier = FenveDor.DefaultSamples.Profile_2.Profile.Identifier;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            }
            
            // All leading '1' and '2' characters are trimmed and the name is lowercased before
            // ".ldf" is swapped. For example, "1Road.LDF" looks for "road.EVN".
            string EVNFile = file.Name.TrimStart(new char[] { '1', '2' }).ToLower().Replace(".ldf", ".EVN");
            FileInfo fEVN = new FileInfo(Path.Combine(file.DirectoryName, EVNFile));

            if (fEVN.Exists)
            {
                try
                {
                    StreamReader EVNReader = new StreamReader(fEVN.FullName);
                    String EVNAnnotations = EVNReader.ReadToEnd();
                    EVNReader.Close();

                    // Comments are fixed 25-character fields matched to markers in order. Marker i
                    // takes characters i*25 to i*25+24, and the last field may be shorter.
                    for (int i = 0; (i < data.Events.MarkerValues.Length) && ((i * 25) < EVNAnnotations.Length); i++)
                    {
                        // Every character other than ASCII letters and digits becomes a space, and
                        // the result is then trimmed.
                        data.Events.MarkerValues[i].Comment = Regex.Replace(EVNAnnotations.Substring(i * 25, Math.Min(25, EVNAnnotations.Length - i * 25)), "[^a-z0-9]", " ", RegexOptions.IgnoreCase);

                        data.Events.MarkerValues[i].Comment = data.Events.MarkerValues[i].Comment.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ' });
                    }
                }
                catch { }
            }

            // Set default analysis range
            data.AnalysisStart = (int)data.BeginningReference;
            // By default the analysis covers the whole collection: it runs from the truncated
            // beginning reference for the first profile's CollectionFeet.
            data.AnalysisEnd = (int)(data.AnalysisStart + data.Profiles[0].CollectionFeet);

            // Set Data Source File Path
            data.FilePath = filepath;

            // Every profile gets the same average speed, which comes from data.Speeds and not from
            // the speed flags decoded above.
            for (int i = 0; i < data.Profiles.Length; i++)
                if (data.Profiles[i] != null)
                    data.Profiles[i].ReverseFilterData(data.Speeds.Average);

            return data;
        }

        /// <summary>
        /// A zero step makes the overload below use the data's SampleRate.
        /// </summary>
        public static void Write(RaltalinData amesdata, string filepath)
        {
            Write(amesdata, filepath, 0);
        }

        public static void Write(RaltalinData amesdata, string filepath, double samplestep)
        {
            for (int i = 0; i < amesdata.Profiles.Length; i++)
            {
                FileInfo file = new FileInfo(filepath);
                // Each profile goes to the file name prefixed with its 1-based number, for example
                // "1road.ldf" and "2road.ldf", which is the naming Read expects for dual tracks.
                BinaryWriter writer = new BinaryWriter(new FileStream(Path.Combine(file.Directory.FullName, (i + 1) + file.Name), FileMode.Create));

                // samplestep is reassigned on the first pass, so every profile is written with the
                // same step.
                if (samplestep <= 0)
                    samplestep = amesdata.SampleRate;

                writer.Write(LDFHeader.BuildHeader(amesdata));

                double[] profiledata = amesdata.Profiles[i].InterpolatePreRun(samplestep);
                foreach (double temp in profiledata) // Write pre-run/pre-test
                    writer.Write(LaserDataFormat.BuildSample(temp, EventDefinition.NONE));

                profiledata = amesdata.Profiles[i].InterpolateCollection(samplestep);
                // events is indexed by collection sample, so events[j] gives the flag encoded into
                // sample j.
                EventDefinition[] events = amesdata.Events.ToArray(amesdata.Profiles[i].CollectionFeet, samplestep);

                for (int j = 0; j < profiledata.Length; j++)
                {
                    writer.Write(LaserDataFormat.BuildSample(profiledata[j], events[j]));
                    // After a MARKER sample, the first marker whose Location / samplestep
                    // truncates to j supplies the type word that Read consumes. If none matches,
                    // no type word is written.
                    if (events[j] == EventDefinition.MARKER) // the marker's type follows its sample
                        foreach (Marker m in amesdata.Events.MarkerValues)
                            if ((int)(m.Location / samplestep) == j)
                            {
                                writer.Write(m.Type);
                                break;
                            }
                }

                profiledata = amesdata.Profiles[i].InterpolatePostRun(samplestep);
                foreach (double temp in profiledata) // Write post-run/post-test
                    writer.Write(LaserDataFormat.BuildSample(temp, EventDefinition.NONE));

                writer.Close();
            }
        }

        /// <summary>
        /// Encodes one value as the inverse of Read's decoding and returns the two bytes
        /// little-endian, matching BinaryReader.ReadUInt16.
        /// </summary>
        private static byte[] BuildSample(double value, EventDefinition evt)
        {
            byte[] sample = new byte[2];
            // Truncates rather than rounds, then clamps to 0..8191. For example, 1.0 gives 21 *
            // 204.8 = 4300.8, which becomes 4300 (0x10CC).
            int tempsample = (int)((value + 20.0) * 204.8);
            
            if (tempsample > (0x1FFF))
                tempsample = (0x1FFF);

            if (tempsample < 0)
                tempsample = 0;
            
            // Set value in first octet
            sample[1] = (byte)((tempsample >> 8) & 0x1F);
            // For 0x10CC, sample[0] is 0xCC and sample[1] is 0x10, so the word reads back as
            // 0x10CC.
            sample[0] = (byte)(tempsample & 0xFF);

            switch (evt)
            {
                case EventDefinition.MARKER:
                    // OR-ing the high byte sets the word's top bits to 0x2000 for a marker or
                    // 0xA000 for speed, the patterns Read tests for.
                    sample[1] = (byte)(sample[1] | 0x20);
                    break;
                case EventDefinition.SPEED:
                    sample[1] = (byte)(sample[1] | 0xA0);
                    break;
                case EventDefinition.NONE:
                default:
                    break;
            }

            return sample;
        }
    }
}
