/*
 * Writes each present profile of a run to its own binary file beside filepath, with a running
 * number put before the file name. Each file holds an LDFHeader header, then pre-run, collection
 * and post-run readings packed 3 bytes each by one fixed-point rule. Collection readings are
 * resampled every feetpersample feet from a cubic spline and carry event flags in their top bits.
 * For reverse runs events.Reverse is applied once, before any profile is written.
 */
using System;
using FenveDor;
using System.IO;

namespace FileFormats
{
    public class ExtendedDataFormat
    {
        public static void Write(RaltalinData amesdata, string filepath, double feetpersample)
        {
            // Counts only written profiles: null ones are skipped and a failed one doesn't advance
            // it, so profiles 0 and 2 with filepath run.ldf give 1run.ldf and 2run.ldf.
            int iprofile = 1;
            Events events = amesdata.Events;
            if (amesdata.AnalysisDir == AnalysisDirection.Reverse)
            	events.Reverse(amesdata.Distance);

            for (int i = 0; i < amesdata.Profiles.Length; i++)
            {
                if (amesdata.Profiles[i] != null)
                {
                    // An exception here is swallowed and the loop moves on to the next profile.
                    try
                    {
                        System.IO.FileInfo fi = new FileInfo(filepath);
                        // FileMode.Create overwrites any existing file of that name.
                        BinaryWriter bwNew = new BinaryWriter(new FileStream(Path.Combine(fi.Directory.FullName, iprofile + fi.Name), FileMode.Create));

                        byte[] hdrbuffer = LDFHeader.BuildHeader(amesdata);
                        bwNew.Write(hdrbuffer, 0, hdrbuffer.Length);

                        double[] bump = amesdata.Profiles[i].InterpolatePreRun(feetpersample);
                        for (int j = 0; j < bump.Length; j++)
                        {
                            byte[] bump1 = new byte[3];
                            // Fixed point in 1/1024 steps offset by 1024: a reading of 0.5 gives
                            // 1024.5 × 1024 = 1049088 = 0x100200, stored low byte first as 00 02
                            // 10. Only 21 bits are kept, so readings from -1024 to just under 1024
                            // survive, and the top three bits of the third byte stay free for
                            // flags.
                            int value = (int)((bump[j] + 1024) * 1024.0);
                            bump1[2] = (byte)((value >> 16) & 0x1F);
                            bump1[1] = (byte)((value >> 8) & 0XFF);
                            bump1[0] = (byte)((value) & 0XFF);
                            bwNew.Write(bump1, 0, bump1.Length);
                        }

                        // Fitting the spline to the recorded locations lets the output fall on an
                        // even grid whatever the raw sample spacing.
                        Analysis.CubicSpline cs = new Analysis.CubicSpline(amesdata.Profiles[i].CollectionLocations,
                                                                amesdata.Profiles[i].CollectionData, false);
                        
                        // The marker array's length sets how many collection samples are written;
                        // sample j is read from the spline at j × feetpersample.
                        EventDefinition[] eventmarkers = events.ToArray(amesdata.Profiles[i].CollectionFeet, feetpersample);

                        for (int j = 0; j < eventmarkers.Length; j++)
                        {
                            byte[] sample = new byte[3];
                            
                            int value = (int)((cs.interpolate((j * feetpersample)) + 1024) * 1024.0);

                            sample[2] = (byte)((value >> 16) & 0x1F);
                            sample[1] = (byte)((value >> 8) & 0XFF);
                            sample[0] = (byte)((value) & 0XFF);

                            // DeckEdge sets bit 0x20 of the third byte and JointValid1 sets 0xA0
                            // (bits 0x80 and 0x20); JointNot1 and any other marker leave the
                            // reading unflagged.
                            switch (eventmarkers[j])
                            {
                                case EventDefinition.DeckEdge:
                                    sample[2] = (byte)(sample[2] | 0x20);
                                    break;
                                case EventDefinition.JointValid1:
                                    sample[2] = (byte)(sample[2] | 0xA0);
                                    break;
                                case EventDefinition.JointNot1:
                            		break;
                            }
                            
                            bwNew.Write(sample, 0, sample.Length);
                        }

                        bump = amesdata.Profiles[i].InterpolatePostRun(feetpersample);
                        for (int j = 0; j < bump.Length; j++)
                        {
                            byte[] bump1 = new byte[3];
                            int value = (int)((bump[j] + 1024) * 1024.0);
                            bump1[2] = (byte)((value >> 16) & 0x1F);
                            bump1[1] = (byte)((value >> 8) & 0XFF);
                            bump1[0] = (byte)((value) & 0XFF);
                            bwNew.Write(bump1, 0, bump1.Length);
                        }

                        bwNew.Close();

                        iprofile++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Packs one reading and event into 3 bytes with the same fixed-point rule and flag bits
        /// that Write applies inline.
        /// </summary>
        private static byte[] BuildSample(double value, EventDefinition evt)
        {
            byte[] bmp = new byte[3];

            int iReading = (int) ((value + 1024) * 1024);
            bmp[2] = (byte) ((iReading >> 16) & 0x1F);
            bmp[1] = (byte) ((iReading >> 8) & 0XFF);
            bmp[0] = (byte) ((iReading) & 0XFF);

            switch (evt)
            {
                case EventDefinition.DeckEdge:
                    bmp[2] = (byte)(bmp[2] | 0x20);
                    break;
                case EventDefinition.JointValid1:
                    bmp[2] = (byte)(bmp[2] | 0xA0);
                    break;
            }

            return bmp;
        }
    }
}
