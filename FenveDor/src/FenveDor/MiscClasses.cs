using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using FenveDor;

namespace FenveDor
{
	/// <summary>
	/// Speeds (mph) recorded along a run.
	/// </summary>
	public class Speeds
	{
		private List<double> _speeds = new List<double>();

		public void AddSpeed(double distance, double speed)
		{ _speeds.Add(speed); }

		public double Average
		{
			get
			{
				double sum = 0;
				foreach (double speed in _speeds)
					sum += speed;
				// An empty list gives 0, which RaltalinData.ApplyReverseFilter takes as no
				// recorded speed.
				return (_speeds.Count > 0) ? sum / _speeds.Count : 0;
			}
		}
	}

	/// <summary>
	/// The run's texture words, as the .txr piece of the ADF holds them.
	/// </summary>
	public class TextureData
	{
		public ushort[] Samples = new ushort[0];

		public TextureData()
		{
		}

		public TextureData(ref RaltalinData raltalinData, Stream stream)
		{
			List<ushort> words = new List<ushort>();
			BinaryReader br = new BinaryReader(stream);
			// Reads little-endian 16-bit words until fewer than 2 bytes remain, so a trailing odd
			// byte is dropped. The stream must support Length and Position.
			while (stream.Length - stream.Position >= 2)
				words.Add(br.ReadUInt16());
			Samples = words.ToArray();
		}
	}

	/// <summary>
	/// CRC32s of the ADF's pieces, kept as its .chk piece.
	/// </summary>
	[XmlRoot("IntegrityCheck")]
	public class IntegrityCheck
	{
		public long Header;
		public long Data;
		public long Events;

		public void Serialize(string path)
		{
			XmlSerializer xs = new XmlSerializer(typeof(IntegrityCheck));
			// Overwrites any existing file.
			TextWriter tw = new StreamWriter(path, false, Encoding.ASCII);
			xs.Serialize(tw, this);
			tw.Close();
		}
	}
}
