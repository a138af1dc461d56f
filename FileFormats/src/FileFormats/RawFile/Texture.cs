/*
 * Loads a raw file of 16-bit samples after skipping a header the same length as the one
 * LDFHeader.BuildHeader produces for an empty RaltalinData. Spatial turns the samples into value
 * and distance arrays, placing flagged samples on a fixed grid and spacing the samples between
 * flags evenly.
 */
using System.Collections.Generic;
using System.IO;

namespace FileFormats
{
	public class Texture
	{
		public ushort[] _samples;
		private float _samplerate = (0.250F);

		public Texture(string path)
		{
			List<ushort> tl = new List<ushort>();
			BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
			byte[] header = LDFHeader.BuildHeader(new FenveDor.RaltalinData());
			br.Read(header, 0, header.Length);
			try
			{
				while (true)
				{
					// Reads until ReadInt16 throws at the end of the stream; the empty catch ends
					// the loop, and an odd trailing byte is dropped.
					tl.Add((ushort)br.ReadInt16());
				}
			}
			catch { };
			br.Close();

			_samples = tl.ToArray();
		}

		public void Spatial(ref double[] x, ref double[] y)
		{
			x = new double[_samples.Length];
			y = new double[_samples.Length];
			int count = 0;
			int lastlocn = 0;
			int lastcount = 0;
			for (int i = 1; i < _samples.Length; i++)
			{
				y[i] = ((_samples[i] & 0x1fff) * 0.0012303149609375) - 2.5;
				if ((_samples[i] & 0x4000) != 0)
				{
					count++;
					x[i] = count * _samplerate;
					// With flags at samples 4 and 8, df is 0.25/4 = 0.0625, so samples 5, 6 and 7
					// get 0.3125, 0.375 and 0.4375, and sample 8 gets 0.5.
					double df = (_samplerate / (i - lastlocn));
					for (int j = i - lastcount; j < i; j++)
					{
						x[j] = x[j - 1] + df;
					}
					lastlocn = i;
					lastcount = 0;
				}
				else lastcount ++;				 
			}
		}
	}
}
