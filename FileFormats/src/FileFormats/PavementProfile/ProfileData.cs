/*
 * Builds binary blocks of 32-bit floats from profile data. ProLocationData packs one location and
 * its elevations. ProfileData fits a cubic spline to each profile's collection data and samples
 * every spline at the first profile's spacing.
 */
using System;
using System.IO;
using System.Text;

namespace FileFormats.PavementProfile
{
    internal class ProLocationData
    {
        private float Location;
        private float[] Elevations;

        public ProLocationData(float location, float[] elevations)
        {
            Location = location;
            Elevations = elevations;
        }

        public byte[] ProVALFormatted
        {
            get
            {
                // Produces 4 bytes for the location and 4 per elevation, in the platform byte
                // order used by BitConverter; two elevations give 12 bytes.
                byte[] locdata = new byte[4 + (Elevations.Length * 4)];
                System.Array.Copy(BitConverter.GetBytes(Location), 0, locdata, 0, 4);
                for (int i = 0; i < Elevations.Length; i++)
                    System.Array.Copy(BitConverter.GetBytes(Elevations[i]), 0, locdata, (i + 1) * 4, 4);
                return locdata;
            }
        }
    }

    public class ProfileData
    {
        private double[] _locations = new double[0];
        private Analysis.CubicSpline[] _splines = new Analysis.CubicSpline[0];
        
        public ProfileData(FenveDor.Profile[] devices)
        {
            // With no devices, both arrays stay empty, and ProVALFormatted returns zero bytes.
            if (devices.Length < 1)
                return;

            // All sample points come from the first profile: its sample count and i * SampleRate.
            // For example, SampleRate 0.25 gives 0, 0.25, 0.5 and so on.
            _locations = new double[devices[0].CollectionData.Length];
            for (int i = 0; i < _locations.Length; i++)
                _locations[i] = devices[0].SampleRate * i;

            //Create Cubic Splines for each wheelpath
            _splines = new Analysis.CubicSpline[devices.Length];
            for (int i = 0; i < _splines.Length; i++)
                _splines[i] = new Analysis.CubicSpline(devices[i].CollectionLocations, devices[i].CollectionData, false);
        }
 
        public byte[] ProVALFormatted 
        { 
            get 
            {
                MemoryStream dataset = new MemoryStream();
                // The output is written profile by profile, not interleaved: all points for the
                // first spline, then all points for the next. Each value is multiplied by 1000 and
                // stored as a 4-byte float, so two profiles with 100 points give 800 bytes.
                for (int i = 0; i < _splines.Length; i++)
                    foreach (double temp in _locations)
                        dataset.Write(BitConverter.GetBytes((float)(_splines[i].interpolate(temp) * 1000)), 0, 4);
                byte[] buffer = new byte[dataset.Length];
                dataset.Position = 0;
                dataset.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }
    }
}
