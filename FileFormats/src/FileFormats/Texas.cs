/*
 * Writes profiles as a comma-separated text file with HEAD3 and CMET3 header lines, a format line,
 * and two COMMENT lines. After those comes one row per sample step, holding every wheel path's
 * spline-interpolated value times 1000 and ending with a 0 column. Errors are shown in a message
 * box instead of being thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace FileFormats
{
    public class Texas
    {
        public static void Write(FenveDor.RaltalinData amesdata, string path, double samplestep)
        {
            if (amesdata.Profiles.Length == 0)
                return;

            // The profile with the smallest SampleRate sets the default step and the row range; on
            // ties the earlier profile wins.
            FenveDor.Profile preferedsource = amesdata.Profiles[0];
            foreach (FenveDor.Profile temp in amesdata.Profiles)
                if (temp.SampleRate < preferedsource.SampleRate)
                    preferedsource = temp;

            if (samplestep <= 0)
                samplestep = preferedsource.SampleSpacing;

            //Create Cubic Splines for each wheelpath
            Analysis.CubicSpline[] wheelpaths = new Analysis.CubicSpline[amesdata.Profiles.Length];
            for (int i = 0; i < amesdata.Profiles.Length; i++)
                wheelpaths[i] = new Analysis.CubicSpline(amesdata.Profiles[i].CollectionLocations, amesdata.Profiles[i].CollectionData, false);

            try
            {
                StreamWriter outputfile = new StreamWriter(path);
                // The date is written as MMDDYYYY. The beginning reference is written as hundreds
                // plus remainder; for example, 12345.6 gives "0123+45.600".
                string line1 = string.Format("{0},{1:00}{2:00}{3:0000},{4:00},{5:000},{6},{7},{8}", 
                    "HEAD3", 
                    amesdata.CollectedDateTime.Month, amesdata.CollectedDateTime.Day, amesdata.CollectedDateTime.Year,
                    amesdata.District, amesdata.County, amesdata.Pavement, 
                    string.Format("{0:0000}+{1:00.000}", Math.Floor(amesdata.BeginningReference / 100.0), (amesdata.BeginningReference % 100.0)), amesdata.Lane);
                outputfile.WriteLine(line1);

                string line2 = string.Format( "{0},{1},{2},{3},{4},{5},{6},{7}",
                    "CMET3", amesdata.ModelNumber, "", "", "", "", amesdata.CertificationNumber, amesdata.CertificationDate);
                outputfile.WriteLine(line2);

                string wheelPathIndicator = amesdata.WheelPath;
                // The profile count overrides the stored WheelPath: two profiles give "LR" and one
                // gives "L", and only other counts use amesdata.WheelPath.
                if (amesdata.Profiles.Length == 2)
                    wheelPathIndicator = "LR";
                else if (amesdata.Profiles.Length == 1)
                    wheelPathIndicator = "L";

                // The step written is samplestep times 12; for example, a step of 0.5 writes 6.
                string line3 = string.Format("{0},{1},{2},{3},{4}",
                    "RaltalinEngineering", "mil", wheelPathIndicator, samplestep * 12, "i");
                outputfile.WriteLine(line3);

                outputfile.WriteLine("COMMENT");
                outputfile.WriteLine("COMMENT");

                // Rows run from 0 up to and including the preferred profile's CollectionFeet. Each
                // value is truncated to an int after being multiplied by 1000, so 0.0127 writes
                // 12.
                for (double interpoint = 0; interpoint <= preferedsource.CollectionFeet; interpoint += (samplestep))
                {
                    for (int j = 0; j < wheelpaths.Length; j++)
                        outputfile.Write((int)(wheelpaths[j].interpolate(interpoint) * 1000) + ",");
                    outputfile.WriteLine("0");
                }
                outputfile.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source);
            }
        }
    }
}
