/*
 * Simulates a profiler run from start to finish. It builds a two-profile RaltalinData, encodes
 * synthetic left and right readings into 7-byte packets, and decodes each one through Packet.
 * Valid samples are handed to a Writer, whose State is stepped from PRE_RUN through COLLECTION and
 * POST_RUN to STOP, with packets sent only while each state is set. The written ADF is then read
 * back, summarised on the console and exported as ERD and PPF files beside it.
 */
using System;
using System.IO;
using System.Threading;
using FenveDor;
using FileFormats;
using Packets.SevenByte;

namespace Example
{
	/// <summary>
	/// Collects a two-profile run as a profiler program does: the profiler's 7-byte packets are
	/// decoded into samples and fed to Writer, then the ADF is read back and exported.
	/// </summary>
	class Program
	{
		static int Nibbles(byte a, byte b, byte status)
		{
			// Adds the four nibbles of both data bytes plus the status and keeps the low 4 bits;
			// for example a=0x12, b=0x34, status=0 gives 2+1+4+3=10, or 0x0A.
			return ((a & 0x0F) + (a >> 4) + (b & 0x0F) + (b >> 4) + status) & 0x0F;
		}

		/// A 7-byte packet: status and two 16-bit readings, each half led by its nibble sum.
		static byte[] Packet(byte status1, int first, byte status2, int second)
		{
			// Each reading is stored low byte first in bytes 1–2 and 4–5, and any bits above 16
			// are dropped by the byte casts.
			byte[] packet = { 0, (byte)first, (byte)(first >> 8), 0, (byte)second, (byte)(second >> 8), 0 };
			// The checksum goes in the high nibble and the status in the low nibble, so a status
			// above 0x0F would spill into the checksum.
			packet[0] = (byte)((Nibbles(packet[1], packet[2], status1) << 4) | status1);
			packet[3] = (byte)((Nibbles(packet[4], packet[5], status2) << 4) | status2);
			return packet;
		}

		/// A sensor reading in the packet's 5/1024 in units.
		static int Reading(double inches)
		{
			// Shifts by 20 in and scales by 1024/5; Reading(0) is 4096 and Reading(0.3) is
			// round(4157.44), which is 4157.
			return (int)Math.Round((inches + 20.0) * 204.8);
		}

		static void Receive(Writer writer, byte[] bytes)
		{
			Packet packet = new Packet(bytes);
			// Packets that fail the check are dropped without notice.
			if (packet.IsValid)
				writer.AddSamples(packet.Samples);
		}

		static byte[] Speed(double mph)
		{
			// Speed is sent in tenths of a mph, so 44 mph becomes 440.
			return Packet(0x01, 200, (byte)PacketType.SpeedAndBattery, (int)(mph * 10));
		}

		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: Example.exe <output folder>");
				return 1;
			}
			// CreateDirectory also succeeds when the folder already exists.
			string folder = Directory.CreateDirectory(args[0]).FullName;
			string adf = Path.Combine(folder, "run.adf");

			RaltalinData run = new RaltalinData();
			run.FilePath = adf;
			run.Operator = "Example";
			run.Profiles[0] = new Profile();
			run.Profiles[0].Identifier = DefaultSamples.Profile_1.Profile;
			run.Profiles[0].Label = "Left";
			run.Profiles[1] = new Profile();
			run.Profiles[1].Identifier = DefaultSamples.Profile_2.Profile;
			run.Profiles[1].Label = "Right";
			run.PrePost = 5;
			run.AnalogFilter = 0.3;

			Writer writer = new Writer(run);
			writer.State = State.PRE_RUN;
			for (int i = 0; i < 20; i++)
				Receive(writer, Packet(0x00, Reading(0), 0x00, Reading(0)));

			writer.State = State.COLLECTION;
			for (int i = 0; i < 400; i++)
			{
				// 400 samples at 0.25 ft spacing cover 0 to 99.75 ft.
				double feet = i * 0.25;
				double left = 0.3 * Math.Sin(2 * Math.PI * feet / 20.0) + 0.05 * Math.Sin(2 * Math.PI * feet / 3.0);
				double right = 0.2 * Math.Sin(2 * Math.PI * feet / 25.0) + 0.1 * Math.Sin(2 * Math.PI * feet / 4.0);
				byte status = 0x00;
				if (i == 100)
				{
					Thread.Sleep(800);	// the operator presses the marker button well after the start
					// Status bit 0x08 marks the marker press.
					status |= 0x08;
				}
				if (i >= 200 && i < 240)
					status |= 0x04;	// ignore switch held
				if (i % 100 == 0)
					Receive(writer, Speed(44 + i / 100));
				Receive(writer, Packet(status, Reading(left), 0x00, Reading(right)));
			}

			writer.State = State.POST_RUN;
			for (int i = 0; i < 20; i++)
				Receive(writer, Packet(0x00, Reading(0), 0x00, Reading(0)));
			writer.State = State.STOP;

			RaltalinData read = RaltalinDataFile.Read(adf);
			Console.WriteLine("Read {0}: {1} profiles, {2:0.00} ft, average speed {3:0.0} mph", adf, read.Profiles.Length, read.Distance, read.Speeds.Average);
			foreach (Profile profile in read.Profiles)
				Console.WriteLine("  {0}: {1} pre-run, {2} collection, {3} post-run samples, IRI {4:0.0} in/mi", profile.Label,
					profile.PreRunData.Length, profile.CollectionData.Length, profile.PostRunData.Length, profile.IRI);
			foreach (Marker marker in read.Events.MarkerValues)
				Console.WriteLine("  Marker at {0:0.00} ft: {1}", marker.Location, marker.Comment);
			foreach (Ignore ignore in read.Events.IgnoreValues)
				Console.WriteLine("  Ignored from {0:0.00} ft to {1:0.00} ft", ignore.StartingPoint, ignore.StopingPoint);

			string erd = Path.Combine(folder, "run.erd");
			string ppf = Path.Combine(folder, "run.ppf");
			EngResearchDivision.WriteFile(read, erd, 0);
			PavementProfileFile.WriteFile(read, ppf);
			foreach (string file in new[] { adf, erd, ppf })
				Console.WriteLine("Wrote {0} ({1} bytes)", file, new FileInfo(file).Length);
			return 0;
		}
	}
}
