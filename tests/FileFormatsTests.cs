/*
 * Integration tests for the file formats: the ADF tar archive built by Writer and read by
 * RaltalinDataFile, the LDF, XDF, ERD, PPF, PRO and texture exports, and the XML settings classes.
 * FileFormatsTestBase supplies a per-test temporary folder, a smooth test elevation, an in-memory
 * two-profile run and a Collect helper that feeds a Writer sample by sample through its PRE_RUN,
 * COLLECTION, POST_RUN and STOP states, as a profiler program would. The ADF tests then read these
 * archives back and compare lengths, values, events and checksums. The format tests inspect exact
 * bytes, lines and offsets of each output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using FenveDor;
using FileFormats;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace Tests
{
	public class FileFormatsTestBase : IDisposable
	{
		/// <summary>
		/// Each test class instance makes its own folder, so tests never see each other's files.
		/// </summary>
		protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{ Directory.Delete(Dir, true); }

		protected static double Shape(int i, double offset)
		{ return offset + Math.Sin(i * 0.3); }

		/// A run of two profiles: pre-run, collection with a marker and an ignored stretch, post-run.
		protected static RaltalinData TwoProfileRun(string path, double offset)
		{
			// Pre-run is −1 − k and post-run 1 + k for profile k, so each section can be told
			// apart after a round trip; the 41 collection samples span 10 ft at the default 0.25
			// ft.
			RaltalinData data = new RaltalinData();
			data.FilePath = path;
			data.Operator = "Pat " + offset;
			data.District = "12";
			data.County = "045";
			data.Pavement = "IH35";
			data.Lane = "L1";
			data.Profiles = new Profile[2];
			data.PrePost = 3;
			for (int k = 0; k < 2; k++)
			{
				data.Profiles[k] = new Profile();
				data.Profiles[k].Identifier = (k == 0) ? DefaultSamples.Profile_1.Profile : DefaultSamples.Profile_2.Profile;
				for (int i = 0; i < 12; i++)
				{
					data.Profiles[k].AddPreRun(-1 - k);
					data.Profiles[k].AddPostRun(1 + k);
				}
				for (int i = 0; i < 41; i++)
					data.Profiles[k].AddCollection(Shape(i, offset + k));
			}
			// The marker at 2.5 ft falls on collection sample 10, and the ignore covers 5 to 6 ft,
			// samples 20 to 24.
			data.Events.AddMarker(new Marker(2.5, 4));
			data.Events.AddIgnore(new Ignore { StartingPoint = 5, StopingPoint = 6 });
			return data;
		}

		/// <summary>
		/// Sends Profile_1 and Profile_2 samples alternately, one pair per step.
		/// </summary>
		protected static void Send(Writer writer, int count, double offset)
		{
			for (int i = 0; i < count; i++)
			{
				writer.AddSample(new Sample(DefaultSamples.Profile_1.Profile, Shape(i, offset)));
				writer.AddSample(new Sample(DefaultSamples.Profile_2.Profile, Shape(i, offset + 1)));
			}
		}

		/// <summary>
		/// The payload sent with marker and ignore events.
		/// </summary>
		protected static readonly byte[] Flag = BitConverter.GetBytes(Int32.MaxValue);

		/// Collects a run through Writer as a profiler program does.
		protected static RaltalinData Collect(string path, double offset, double analogFilter = 0)
		{
			// Slots 0 and 1 hold Profile_1 and Profile_2; the analog filter is set on the run so
			// that Read can apply the reverse filter.
			RaltalinData data = new RaltalinData();
			data.FilePath = path;
			data.Operator = "Pat " + offset;
			data.Profiles[0] = new Profile();
			data.Profiles[0].Identifier = DefaultSamples.Profile_1.Profile;
			data.Profiles[1] = new Profile();
			data.Profiles[1].Identifier = DefaultSamples.Profile_2.Profile;
			data.AnalogFilter = analogFilter;

			Writer writer = new Writer(data);
			writer.State = State.PRE_RUN;
			Send(writer, 4, 5);
			writer.State = State.COLLECTION;
			// Speed samples of 40 and 50 average 45, the value the tests expect.
			writer.AddSample(new Sample(DefaultSamples.System.Speed, 40));
			Send(writer, 11, offset);
			// After 11 collection samples the marker sits at the last one, 10 · 0.25 = 2.5 ft.
			writer.AddSample(new Sample(DefaultSamples.Events.Marker, Flag));
			Send(writer, 10, offset + 11);
			// The first ignore comes after 21 samples (5.0 ft) and the second after 29 (7.0 ft);
			// 29 samples span 28 · 0.25 = 7.0 ft.
			writer.AddSample(new Sample(DefaultSamples.Events.Ignore, Flag));
			Send(writer, 8, offset + 21);
			writer.AddSample(new Sample(DefaultSamples.Events.Ignore, Flag));
			writer.AddSample(new Sample(DefaultSamples.System.Speed, 50));
			// A texture word is kept as is, and two bytes are stored as one little-endian word,
			// 0x0201.
			writer.AddTexture((ushort)0x4123);
			writer.AddTexture(new byte[] { 0x01, 0x02 });
			writer.State = State.POST_RUN;
			Send(writer, 3, 7);
			// Setting STOP makes the writer build the archive at data.FilePath.
			writer.State = State.STOP;
			return data;
		}

		/// <summary>
		/// Lists entry names in archive order.
		/// </summary>
		protected static List<string> Entries(string adf)
		{
			List<string> names = new List<string>();
			using (TarInputStream tar = new TarInputStream(File.OpenRead(adf), Encoding.ASCII))
				for (TarEntry entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
					names.Add(entry.Name);
			return names;
		}

		protected static string Extract(string adf, string folder)
		{
			Directory.CreateDirectory(folder);
			using (TarArchive tar = TarArchive.CreateInputTarArchive(File.OpenRead(adf), Encoding.ASCII))
				tar.ExtractContents(folder);
			return folder;
		}
	}

	public class AdfTests : FileFormatsTestBase
	{
		[Fact]
		public void WriterCollectsARunIntoAnAdfThatReadsBack()
		{
			string adf = Path.Combine(Dir, "run.adf");
			Collect(adf, 0);

			// Only the archive remains in the folder; the pieces written while collecting are
			// gone.
			Assert.Equal(new[] { "run.adf" }, Directory.GetFiles(Dir).Select(Path.GetFileName));
			// The archive holds, in this order, the header, data, texture, events and check
			// pieces, each named after the archive.
			Assert.Equal(new[] { "run.adf.hdr", "run.adf.dat", "run.adf.txr", "run.adf.evt", "run.adf.chk" }, Entries(adf));

			string pieces = Extract(adf, Path.Combine(Dir, "pieces"));
			IntegrityCheck check;
			// The check piece is XML holding the CRC-32 of the header, data and events pieces.
			using (StreamReader reader = new StreamReader(Path.Combine(pieces, "run.adf.chk")))
				check = (IntegrityCheck)new XmlSerializer(typeof(IntegrityCheck)).Deserialize(reader);
			Assert.Equal(Crc32.GetChecksum(Path.Combine(pieces, "run.adf.hdr")), check.Header);
			Assert.Equal(Crc32.GetChecksum(Path.Combine(pieces, "run.adf.dat")), check.Data);
			Assert.Equal(Crc32.GetChecksum(Path.Combine(pieces, "run.adf.evt")), check.Events);

			RaltalinData run = new RaltalinDataFile().ReadADF(adf);
			Assert.Equal("Pat 0", run.Operator);
			Assert.Equal(adf, run.FilePath);
			Assert.Equal(2, run.Profiles.Length);
			// Four pre-run, 11 + 10 + 8 collection and 3 post-run samples per profile.
			Assert.Equal(new double[] { 4, 29, 3 }, new double[] { run.Profile_1.PreRunData.Length, run.Profile_1.CollectionData.Length, run.Profile_1.PostRunData.Length });
			// Stored values come back within four decimals, the resolution of the five-byte
			// samples.
			Assert.Equal(Shape(3, 5), run.Profile_1.PreRunData[3], 4);
			Assert.Equal(Shape(7, 1), run.Profile_2.CollectionData[7], 4);
			Assert.Equal(Shape(2, 8), run.Profile_2.PostRunData[2], 4);
			Assert.Equal(7.0, run.Distance);
			Assert.Equal(45, run.Speeds.Average, 3);
			Assert.Single(run.Events.MarkerValues);
			Assert.Equal(2.5, run.Events.MarkerValues[0].Location);
			Assert.Equal(5.0, run.Events.IgnoreValues[0].StartingPoint);
			Assert.Equal(7.0, run.Events.IgnoreValues[0].StopingPoint);
			Assert.Equal(new ushort[] { 0x4123, 0x0201 }, run.Texture.Samples);
		}

		[Fact]
		public void ReadAppliesTheReverseFilterAtTheAverageSpeed()
		{
			// Both runs are collected from the same samples; only the second has a 0.3 Hz analog
			// filter set.
			RaltalinData raw = RaltalinDataFile.Read(Collect(Path.Combine(Dir, "raw.adf"), 0).FilePath);
			RaltalinData filtered = RaltalinDataFile.Read(Collect(Path.Combine(Dir, "filtered.adf"), 0, 0.3).FilePath);

			// Applying the filter by hand at 45 mph, the average of the recorded speeds, must give
			// what Read produced.
			Profile expected = raw.Profile_2;
			expected.AnalogFilter = 0.3;
			expected.ReverseFilterData(45);
			Assert.NotEqual(raw.Profile_1.CollectionData, filtered.Profile_1.CollectionData);
			Assert.Equal(expected.CollectionData, filtered.Profile_2.CollectionData);
		}

		[Fact]
		public void WriterSkipsSensorsWithoutAProfileAndCreateArchivesGivenFiles()
		{
			RaltalinData data = new RaltalinData();
			data.FilePath = Path.Combine(Dir, "one.adf");
			data.Profiles[0] = new Profile();
			data.Profiles[0].Identifier = DefaultSamples.Profile_1.Profile;
			Writer writer = new Writer(data);
			writer.State = State.PRE_RUN;
			writer.State = State.COLLECTION;
			// A sample for a sensor with no profile slot is dropped, and the archive holds only
			// the one profile.
			writer.AddSample(new Sample(DefaultSamples.Profile_3.Profile, 1));
			Send(writer, 5, 0);
			writer.State = State.POST_RUN;
			writer.State = State.STOP;

			RaltalinData run = RaltalinDataFile.Read(data.FilePath);
			Assert.Single(run.Profiles);
			Assert.Equal(5, run.Profile_1.CollectionData.Length);

			RaltalinData bad = new RaltalinData();
			bad.FilePath = Path.Combine(Dir, "bad.adf");
			// With a ProfilerType outside the enum, the header cannot be written, so no archive
			// appears, but the data piece is left on disk.
			bad.Type = (ProfilerType)9;
			Writer failing = new Writer(bad);
			failing.State = State.COLLECTION;
			failing.State = State.STOP;
			Assert.False(File.Exists(bad.FilePath));
			Assert.True(File.Exists(bad.FilePath + ".dat"));

			string note = Path.Combine(Dir, "note.txt");
			File.WriteAllText(note, "hello");
			RaltalinData other = new RaltalinData();
			other.FilePath = Path.Combine(Dir, "files.adf");
			// Create archives the listed files without deleting them.
			new Writer(other).Create(new[] { note });
			Assert.Single(Entries(other.FilePath));
			Assert.EndsWith("note.txt", Entries(other.FilePath)[0]);
			Assert.True(File.Exists(note));
		}

		[Fact]
		public void ReadOfAMissingOrLockedFileThrowsAndAReadOnlyOneReads()
		{
			// A missing archive throws exactly System.Exception.
			Assert.Throws<Exception>(() => RaltalinDataFile.Read(Path.Combine(Dir, "missing.adf")));

			string adf = Collect(Path.Combine(Dir, "run.adf"), 0).FilePath;
			// Another reader holding the file with FileShare.Read does not block Read, but
			// FileShare.None does.
			using (File.Open(adf, FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.Equal(29, RaltalinDataFile.Read(adf).Profile_1.CollectionData.Length);
			using (File.Open(adf, FileMode.Open, FileAccess.Read, FileShare.None))
				Assert.ThrowsAny<Exception>(() => RaltalinDataFile.Read(adf));
		}

		[Fact]
		public void UpdateAndRepackageRewriteHeaderAndEventsKeepingTheSamples()
		{
			string adf = Path.Combine(Dir, "run.adf");
			Collect(adf, 0);
			// The current directory is process-wide, so it is switched to the test folder for
			// these calls and always restored in finally.
			string current = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Dir;
			try
			{
				RaltalinData run = RaltalinDataFile.Read(adf);
				run.Operator = "Lee";
				run.Events.AddMarker(new Marker(6.5, 2));
				// Update rewrites the header and events but keeps the collected samples, and
				// leaves only the archive in the folder.
				RaltalinDataFile.Update(adf, run);

				RaltalinData updated = RaltalinDataFile.Read(adf);
				Assert.Equal("Lee", updated.Operator);
				Assert.Equal(2, updated.Events.MarkerValues.Length);
				Assert.Equal(29, updated.Profile_2.CollectionData.Length);

				Assert.Equal(new[] { "run.adf" }, Directory.GetFiles(Dir).Select(Path.GetFileName));

				string moved = Directory.CreateDirectory(Path.Combine(Dir, "moved")).FullName;
				File.Move(adf, Path.Combine(moved, "run.adf"));
				adf = Path.Combine(moved, "run.adf");
				Environment.CurrentDirectory = moved;
				// After the move, Repackage rebuilds the five entries and writes the new location
				// into the header's FilePath.
				FileFormats.ADF.Repair.Repackage(adf);
				Assert.Equal(5, Entries(adf).Count);
				Assert.Equal(new[] { "run.adf" }, Directory.GetFiles(moved).Select(Path.GetFileName));
				Assert.Equal(adf, RaltalinData.Deserialize(Path.Combine(Extract(adf, Path.Combine(Dir, "pieces")), "run.adf.hdr")).FilePath);

				RaltalinData repaired = RaltalinDataFile.Read(adf);
				Assert.Equal("Lee", repaired.Operator);
				Assert.Equal(2, repaired.Events.MarkerValues.Length);
				Assert.Equal(updated.Profile_1.CollectionData, repaired.Profile_1.CollectionData);

				// An archive whose only entry sits in a subfolder makes Update throw, and the
				// archive is left as it was.
				string nested = Path.Combine(moved, "nested.adf");
				File.WriteAllText(Path.Combine(Dir, "note.txt"), "hello");
				using (TarArchive tar = TarArchive.CreateOutputTarArchive(File.Create(nested), Encoding.ASCII))
				{
					TarEntry entry = TarEntry.CreateEntryFromFile(Path.Combine(Dir, "note.txt"));
					entry.Name = "sub/note.txt";
					tar.WriteEntry(entry, false);
				}
				Assert.ThrowsAny<Exception>(() => RaltalinDataFile.Update(nested, repaired));
				Assert.Equal(new[] { "sub/note.txt" }, Entries(nested));
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}
		}

		[Fact]
		public void ProjectKeepsRunsAndReloadsTheirProfiles()
		{
			// The project file keeps each run's path, and loading it reads the profiles back from
			// those archives.
			RaltalinData first = Collect(Path.Combine(Dir, "a.adf"), 0);
			RaltalinData second = Collect(Path.Combine(Dir, "b.adf"), 3);
			string project = Path.Combine(Dir, "job.xml");
			Project.Serialize(project, new[] { first, second });

			RaltalinData[] runs = Project.Deserialize(project);
			Assert.Equal(2, runs.Length);
			Assert.Equal("Pat 3", runs[1].Operator);
			Assert.Equal(Path.Combine(Dir, "b.adf"), runs[1].FilePath);
			Assert.Equal(29, runs[1].Profile_2.CollectionData.Length);
			Assert.Equal(Shape(0, 3), runs[1].Profile_1.CollectionData[0], 4);
		}
	}

	public class ProfileFileTests : FileFormatsTestBase
	{
		/// An LDF header field, scrambled as the format stores it: the low nibbles of mirrored bytes swap with 8 added.
		static byte[] Field(string text, int length)
		{
			// Example: "AB" is 0x41 0x42; the first byte keeps 0x40 and takes (0x42 + 8) & 0x0F =
			// 0x0A, giving 0x4A, and the second becomes 0x49.
			byte[] value = new byte[length];
			for (int i = 0; i < Math.Min(text.Length, length); i++)
				value[i] = (byte)text[i];
			for (int i = 0; i < length / 2; i++)
			{
				byte first = value[i];
				byte last = value[length - 1 - i];
				value[i] = (byte)((first & 0xF0) | ((last + 8) & 0x0F));
				value[length - 1 - i] = (byte)((last & 0xF0) | ((first + 8) & 0x0F));
			}
			// An odd length leaves a middle byte with no mirror, so its two nibbles are swapped
			// instead.
			if (length % 2 == 1)
				value[length / 2] = (byte)((value[length / 2] << 4) | (value[length / 2] >> 4));
			return value;
		}

		/// <summary>
		/// Reads a little-endian 16-bit word.
		/// </summary>
		static int Word(byte[] file, int offset)
		{ return file[offset] | file[offset + 1] << 8; }

		[Fact]
		public void LdfWrittenReadsBackWithHeaderProfilesMarkersIgnoresAndComments()
		{
			RaltalinData data = TwoProfileRun(Path.Combine(Dir, "run.adf"), 0);
			data.SerialNumber = "600107";
			data.Comments = "Test run";
			data.BeginningReference = 100;
			data.CollectionDir = CollectionDirection.Negative;
			data.CollectedDateTime = new DateTime(2026, 12, 10, 13, 45, 30);
			data.County = "089";
			data.HorizontalCalFactor = 79.5;
			data.Speeds.AddSpeed(0, 55);
			data.Events.MarkerValues[0].Comment = "Bridge deck";
			data.Events.AddMarker(new Marker(7.5, 1) { Comment = "Culvert under the road at 7" });
			// Each profile goes to its own file, named with its number in front.
			LaserDataFormat.Write(data, Path.Combine(Dir, "run.ldf"));
			Assert.True(File.Exists(Path.Combine(Dir, "1run.ldf")));
			Assert.True(File.Exists(Path.Combine(Dir, "2run.ldf")));
			data.Events.WriteEVN(Path.Combine(Dir, "run.EVN"));

			// With the second flag false, only the named file is read; with true, its sibling
			// profile files are read too.
			RaltalinData single = LaserDataFormat.Read(Path.Combine(Dir, "1run.ldf"), false);
			Assert.Single(single.Profiles);

			RaltalinData run;
			// The files stay readable while others hold them open with FileShare.Read.
			using (File.Open(Path.Combine(Dir, "1run.ldf"), FileMode.Open, FileAccess.Read, FileShare.Read))
			using (File.Open(Path.Combine(Dir, "2run.ldf"), FileMode.Open, FileAccess.Read, FileShare.Read))
				run = new LaserDataFormat().ReadLDF(Path.Combine(Dir, "1run.ldf"), true);
			Assert.Equal("600107", run.SerialNumber);
			Assert.Equal(79.5, run.HorizontalCalFactor);
			Assert.Equal("Test run", run.Comments);
			Assert.Equal("IH35", run.Pavement);
			Assert.Equal("089", run.County);
			// 55 mph is about 88.5 km/h and comes back as 88 km/h, so the file keeps whole km/h.
			Assert.Equal(88 / 1.609344, run.Speeds.Average, 6);
			Assert.Equal(100, run.BeginningReference);
			Assert.Equal(CollectionDirection.Negative, run.CollectionDir);
			Assert.Equal(new DateTime(2026, 12, 10, 13, 45, 30), run.CollectedDateTime);
			Assert.Equal(3, run.PrePost);
			Assert.Equal(2, run.Profiles.Length);
			Assert.Equal(0x21, run.Profile_2.Identifier.Identifier);
			for (int k = 0; k < 2; k++)
			{
				Assert.Equal(12, run.Profiles[k].PreRunData.Length);
				Assert.Equal(12, run.Profiles[k].PostRunData.Length);
				Assert.Equal(-1 - k, run.Profiles[k].PreRunData[0], 2);
				Assert.Equal(1 + k, run.Profiles[k].PostRunData[11], 2);
				double[] collection = run.Profiles[k].CollectionData;
				Assert.Equal(41, collection.Length);
				// Elevations come back at or just below the original, by less than one step of
				// 1/204.8.
				for (int i = 0; i < 41; i++)
					Assert.InRange(Shape(i, k) - collection[i], 0, 1 / 204.8);
			}
			Assert.Equal(2, run.Events.MarkerValues.Length);
			Assert.Equal(2.5, run.Events.MarkerValues[0].Location);
			Assert.Equal((ushort)4, run.Events.MarkerValues[0].Type);
			Assert.Equal("Bridge deck", run.Events.MarkerValues[0].Comment);
			// Marker comments are cut to 22 characters.
			Assert.Equal("Culvert under the road", run.Events.MarkerValues[1].Comment);
			Assert.Single(run.Events.IgnoreValues);
			Assert.Equal(5.0, run.Events.IgnoreValues[0].StartingPoint);
			// The ignore's stop comes back at 5.75, one spacing short of 6.
			Assert.Equal(5.75, run.Events.IgnoreValues[0].StopingPoint);

			// A trailing word on the second file does not change its 12 pre-run samples.
			using (FileStream two = new FileStream(Path.Combine(Dir, "2run.ldf"), FileMode.Append))
				two.Write(new byte[] { 0x00, 0x20 }, 0, 2);
			Assert.Equal(12, LaserDataFormat.Read(Path.Combine(Dir, "1run.ldf"), true).Profiles[1].PreRunData.Length);
		}

		/// An old header: its fields, then the time and date bytes, the year, the beginning reference and the direction.
		static MemoryStream OldHeader(string[] fields, int[] lengths)
		{
			MemoryStream file = new MemoryStream();
			for (int i = 0; i < fields.Length; i++)
				file.Write(Field(fields[i], lengths[i]), 0, lengths[i]);
			// Hours, minutes, seconds, month and day as single bytes.
			file.Write(new byte[] { 13, 45, 30, 12, 10 }, 0, 5);
			file.Write(Field("2026", 4), 0, 4);
			file.Write(Field("250", 10), 0, 10);
			// 'N' reads as a negative collection direction.
			file.WriteByte((byte)'N');
			return file;
		}

		[Fact]
		public void OldLdfHeadersAreReadWithTheirSpeedInKphAndTheirOwnFields()
		{
			// A V4.7 header of 19 fields, with the speed field in km/h; the empty field is kept as
			// padding.
			MemoryStream file = OldHeader(new[] { "V4.7", "A1", "Raltalin", "Pat", "C9", "01012026", "12", "J1", "045", "1", "2", "IH35", "L1", "R7", "1", "Old run", "80", "", "79.5" },
				new[] { 4, 21, 25, 25, 20, 8, 25, 7, 3, 2, 2, 21, 10, 21, 21, 116, 3, 21, 21 });
			// 134 data words; the asserted results agree with 65 pre-run, 4 collection and 65
			// post-run samples, since 65 · 0.25 = 16.25 ft.
			for (int i = 0; i < 134; i++)
				file.Write(new byte[] { 0x00, 0x10 }, 0, 2);
			File.WriteAllBytes(Path.Combine(Dir, "old.ldf"), file.ToArray());

			RaltalinData run = LaserDataFormat.Read(Path.Combine(Dir, "old.ldf"), false);
			Assert.Equal("A1", run.SerialNumber);
			Assert.Equal("Old run", run.Comments);
			Assert.Equal(80 / 1.609344, run.Speeds.Average, 6);
			Assert.Equal(79.5, run.HorizontalCalFactor);
			Assert.Equal(new DateTime(2026, 12, 10, 13, 45, 30), run.CollectedDateTime);
			Assert.Equal(250, run.BeginningReference);
			Assert.Equal(CollectionDirection.Negative, run.CollectionDir);
			Assert.Equal(16.25, run.PrePost);
			Assert.Equal(4, run.Profile_1.CollectionData.Length);

			// V4.8 adds three fields, and the pre- and post-run length is read from the header as
			// 12.
			file = OldHeader(new[] { "V4.8", "A1", "Raltalin", "Pat", "C9", "01012026", "12", "J1", "045", "1", "2", "IH35", "L1", "R7", "1", "Old run", "80", "4", "0.3", "12", "", "79.5" },
				new[] { 4, 21, 25, 25, 20, 8, 25, 7, 3, 2, 2, 21, 10, 21, 21, 116, 3, 3, 4, 7, 21, 21 });
			File.WriteAllBytes(Path.Combine(Dir, "old48.ldf"), file.ToArray());
			RaltalinData run48 = LaserDataFormat.Read(Path.Combine(Dir, "old48.ldf"), false);
			Assert.Equal(12, run48.PrePost);
			Assert.Equal(79.5, run48.HorizontalCalFactor);
		}

		[Fact]
		public void XdfWritesThreeByteSamplesWithMarkerAndIgnoreFlags()
		{
			RaltalinData data = TwoProfileRun(Path.Combine(Dir, "run.adf"), 0);
			ExtendedDataFormat.Write(data, Path.Combine(Dir, "run.xdf"), 0.25);
			byte[] ldf = File.ReadAllBytes(Path.Combine(Dir, "1run.xdf"));
			byte[] two = File.ReadAllBytes(Path.Combine(Dir, "2run.xdf"));
			Assert.Equal(ldf.Length, two.Length);

			// The last 3 · (12 + 41 + 12) bytes hold the samples, three bytes each.
			int start = ldf.Length - 3 * (12 + 41 + 12);
			// The low 21 bits are (elevation + 1024) · 1024, so −1 is stored as 1023 · 1024.
			Func<int, int> raw = j => ldf[start + 3 * j] | ldf[start + 3 * j + 1] << 8 | (ldf[start + 3 * j + 2] & 0x1F) << 16;
			Assert.Equal(-1, raw(0) / 1024.0 - 1024, 2);
			Assert.Equal(Shape(3, 0), raw(12 + 3) / 1024.0 - 1024, 2);
			// The top three bits of each third byte hold flags: the marker sample 10 has 0x20, the
			// ignore start (sample 20) has 0xA0, and sample 24 (6 ft) has none.
			Assert.Equal(0x20, ldf[start + 3 * (12 + 10) + 2] & 0xE0);
			Assert.Equal(0xA0, ldf[start + 3 * (12 + 20) + 2] & 0xE0);
			Assert.Equal(0x00, ldf[start + 3 * (12 + 24) + 2] & 0xE0);

			// Reversed over the 10 ft run, the marker moves from 2.5 to 7.5 ft, collection sample
			// 30, and sample 10 loses its flag.
			data.AnalysisDir = AnalysisDirection.Reverse;
			ExtendedDataFormat.Write(data, Path.Combine(Dir, "back.xdf"), 0.25);
			foreach (string name in new[] { "1back.xdf", "2back.xdf" })
			{
				byte[] back = File.ReadAllBytes(Path.Combine(Dir, name));
				Assert.Equal(0x20, back[start + 3 * (12 + 30) + 2] & 0xE0);
				Assert.Equal(0x00, back[start + 3 * (12 + 10) + 2] & 0xE0);
			}
		}

		[Fact]
		public void ErdWritesHeaderIriAndOneLinePerStep()
		{
			RaltalinData data = TwoProfileRun(Path.Combine(Dir, "run.adf"), 0);
			string path = Path.Combine(Dir, "run.erd");
			EngResearchDivision.WriteFile(data, path, 0);
			string[] lines = File.ReadAllLines(path);

			Assert.Equal("ERDFILEV2.00", lines[0]);
			// Two columns and 41 rows at 0.25 ft; with step 0.5 the same 10 ft gives 21 rows.
			Assert.Equal("2, 41, -1, 1, 5, 0.250000, -1,", lines[1]);
			Assert.Equal("TITLE   run.adf", lines[2]);
			Assert.Equal("SHORTNAMLElev.  RElev.", lines[3]);
			Assert.Contains("DISTRICT 12", lines);
			// The IRI lines hold the integer part of each profile's IRI.
			Assert.Contains("IRILWP   " + (int)data.Profiles[0].IRI, lines);
			Assert.Contains("IRIRWP   " + (int)data.Profiles[1].IRI, lines);
			// The data rows follow the END line, one per step, with one column per profile.
			string[] rows = lines.SkipWhile(l => l != "END").Skip(1).ToArray();
			Assert.Equal(41, rows.Length);
			double[] row = rows[4].Trim().Split(' ').Select(double.Parse).ToArray();
			Assert.Equal(Shape(4, 0), row[0], 9);
			Assert.Equal(Shape(4, 1), row[1], 9);

			EngResearchDivision.WriteFile(data, path, 0.5);
			lines = File.ReadAllLines(path);
			Assert.Equal("2, 21, -1, 1, 5, 0.500000, -1,", lines[1]);
			Assert.Equal(21, lines.SkipWhile(l => l != "END").Skip(1).Count());
		}

		[Fact]
		public void PpfWritesHeaderMetadataElevationsInMilsAndTrailer()
		{
			RaltalinData data = TwoProfileRun(Path.Combine(Dir, "run.adf"), 0);
			string path = Path.Combine(Dir, "run.ppf");
			PavementProfileFile.WriteFile(data, path);
			byte[] ppf = File.ReadAllBytes(path);

			Assert.Equal("SPPF1.00", Encoding.ASCII.GetString(ppf, 0, 8));
			// Three 32-bit offsets follow the signature; they count from 1, so a byte index is the
			// offset minus 1.
			int metadata = BitConverter.ToInt32(ppf, 16);
			int longitudinal = BitConverter.ToInt32(ppf, 20);
			int transverse = BitConverter.ToInt32(ppf, 24);
			Assert.Equal(29, metadata);
			// Profile 1's 41 floats come first, then profile 2's, 4 bytes each.
			Assert.Equal(2 * 41 * 4, transverse - longitudinal);
			Assert.Equal(21, BitConverter.ToInt32(ppf, 28));
			Assert.Equal(0x0109, BitConverter.ToInt32(ppf, 32));
			Assert.Equal(8, BitConverter.ToInt32(ppf, 36));
			Assert.Equal(ppf.Length - 3, transverse - 1);
			Assert.Equal((float)(Shape(5, 0) * 1000), BitConverter.ToSingle(ppf, longitudinal - 1 + 4 * 5), 2);
			Assert.Equal((float)(Shape(0, 1) * 1000), BitConverter.ToSingle(ppf, longitudinal - 1 + 4 * 41), 2);
			// The file ends with a three-byte trailer.
			Assert.Equal("@@@", Encoding.ASCII.GetString(ppf, ppf.Length - 3, 3));
		}

		[Fact]
		public void TexasProWritesHeadLinesAndMilsPerWheelPath()
		{
			RaltalinData data = TwoProfileRun(Path.Combine(Dir, "run.adf"), 0);
			data.CollectedDateTime = new DateTime(2026, 12, 10);
			data.BeginningReference = 1234.5;
			data.ModelNumber = "M6000";
			string path = Path.Combine(Dir, "run.pro");
			Texas.Write(data, path, 0.5);
			string[] lines = File.ReadAllLines(path);

			// The reference 1234.5 ft is written as whole hundreds and the rest: 12 + 34.5.
			Assert.Equal("HEAD3,12102026,12,045,IH35,0012+34.500,L1", lines[0]);
			Assert.StartsWith("CMET3,M6000,", lines[1]);
			Assert.Equal("RaltalinEngineering,mil,LR,6,i", lines[2]);
			Assert.Equal("COMMENT", lines[3]);
			Assert.Equal("COMMENT", lines[4]);
			// Five head lines, then 21 rows at 0.5 ft from the 41 samples.
			Assert.Equal(21, lines.Length - 5);
			// Row 1 is 0.5 ft, sample 2; elevations are truncated to whole mils, with a 0 in the
			// third column.
			Assert.Equal((int)(Shape(2, 0) * 1000) + "," + (int)(Shape(2, 1) * 1000) + ",0", lines[6]);
		}

		[Fact]
		public void TextureFileGivesDistanceAndHeightPerWord()
		{
			RaltalinData empty = new RaltalinData();
			empty.Profiles = new[] { new Profile() };
			LaserDataFormat.Write(empty, Path.Combine(Dir, "tex.ldf"));
			string path = Path.Combine(Dir, "1tex.ldf");
			// Texture words are appended after the header of an LDF with one empty profile.
			using (FileStream file = new FileStream(path, FileMode.Append))
				foreach (ushort word in new ushort[] { 0, 100, 200, 0x4000 | 300, 400, 0x4000 | 500 })
					file.Write(BitConverter.GetBytes(word), 0, 2);

			Texture texture = new Texture(path);
			double[] x = null;
			double[] y = null;
			texture.Spatial(ref x, ref y);
			Assert.Equal(6, x.Length);
			Assert.Equal(new[] { 0, 0.083333, 0.166667, 0.25, 0.375, 0.5 }, x.Select(v => Math.Round(v, 6)));
			// The 0x4000 bit is not part of the height: the fourth word reads as 300.
			Assert.Equal(300 * 0.0012303149609375 - 2.5, y[3], 9);
			Assert.Equal(100 * 0.0012303149609375 - 2.5, y[1], 9);
		}
	}

	public class SettingsTests : FileFormatsTestBase
	{
		[Fact]
		public void SetupSavesLoadsAndWritesTheSetup52Line()
		{
			Setup setup = new Setup();
			setup.Units = SetupUnits.Metric;
			setup.HorizCalFact = 80.125;
			setup.Profiler_SerialNumber = "600200";
			setup.Identification_OperatorName = "Pat";
			setup.Sensors_ODS2Profile = true;
			setup.Printer_Type = PrinterTypes.Epson_LQ570_8Pin;
			string path = Path.Combine(Dir, "setup.xml");
			// Serialize reports success, and the loaded setup remembers its own path.
			Assert.True(setup.Serialize(path));

			Setup back = Setup.Deserialize(path);
			Assert.Equal(SetupUnits.Metric, back.Units);
			Assert.Equal(80.125, back.HorizCalFact);
			Assert.Equal("600200", back.Profiler_SerialNumber);
			Assert.Equal("Pat", back.Identification_OperatorName);
			Assert.True(back.SlavesEnabled.ODS_2);
			Assert.Equal(PrinterTypes.Epson_LQ570_8Pin, back.Printer_Type);
			Assert.Equal(path, back.SetupFullPath);

			string setup52 = Path.Combine(Dir, "setup52.dat");
			back.WriteSetup52(setup52);
			string[] values = File.ReadAllText(setup52).Split(',');
			Assert.Equal(new[] { "528", "100", "250", "75", "M", "T" }, values.Take(6));
			Assert.Contains("Pat".PadRight(25), values);
			Assert.Contains("80.125", values);
			Assert.Contains("3", values);
			Assert.Equal("600200", values[values.Length - 4]);
			Assert.Equal(@"C:\Jobs", values[values.Length - 1]);

			// Writing again under a culture with a decimal comma must give the same values, so the
			// numbers are formatted without regard to the current culture.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{ back.WriteSetup52(setup52); }
			finally
			{ System.Globalization.CultureInfo.CurrentCulture = culture; }
			Assert.Equal(values, File.ReadAllText(setup52).Split(','));
		}

		[Fact]
		public void JobWithItsSaveInfoSavesAndLoads()
		{
			Job job = new Job();
			Assert.Equal(HeaderForm.Northeast, job.Form);
			Assert.Equal(SuffixType.Number, job.FileSettings.Suffix);
			job.JobNumber = "42";
			job.Units = LinearUnits.Meters;
			job.FileSettings.Prefix = "IH35";
			job.FileSettings.Suffix = SuffixType.Date;
			string path = Path.Combine(Dir, "job.xml");
			job.Serialize(path);

			Job back = new Job().Deserialize(path);
			Assert.Equal("42", back.JobNumber);
			Assert.Equal(LinearUnits.Meters, back.Units);
			Assert.Equal("IH35", back.FileSettings.Prefix);
			Assert.Equal(SuffixType.Date, back.FileSettings.Suffix);
			Assert.Equal(HeaderForm.Northeast, back.Form);
			// A missing file loads with the job number "0".
			Assert.Equal("0", new Job().Deserialize(Path.Combine(Dir, "missing.xml")).JobNumber);
		}

		[Fact]
		public void ViewerConfigSavesLoadsAndDefaults()
		{
			// A missing file gives the defaults instead of throwing.
			ViewerConfig config = ViewerConfig.Deserialize(Path.Combine(Dir, "missing.xml"));
			Assert.True(config.ERD_UseNative);
			Assert.Equal(10, config.PPF_SamplesPerFoot);
			Assert.True(config.ShowMarkers);
			Assert.Equal(FILE_VIEW_SETTINGS.OneWindowPerPlot, config.FileOpen);

			config.LDF_UseNative = false;
			config.XDF_SamplesPerFoot = 4;
			config.FileOpen = FILE_VIEW_SETTINGS.OneWindowForAllPlots;
			config.LastFilePath = "runs";
			string path = Path.Combine(Dir, "view.xml");
			config.Serialize(path);

			ViewerConfig back = ViewerConfig.Deserialize(path);
			Assert.False(back.LDF_UseNative);
			Assert.Equal(4, back.XDF_SamplesPerFoot);
			Assert.Equal(FILE_VIEW_SETTINGS.OneWindowForAllPlots, back.FileOpen);
			Assert.Equal("runs", back.LastFilePath);
		}

		[Fact]
		public void CalibrationStampsAndPrinterReportsSaveAndLoad()
		{
			CalibrationStamps stamps = new CalibrationStamps();
			stamps.SerialNumber = "600107";
			stamps.BounceTest.Update = new DateTime(2026, 12, 1);
			stamps.BounceTest.Message = "IRI 3";
			stamps.UpdateNumber = 7;
			string path = Path.Combine(Dir, "stamps.xml");
			Assert.True(stamps.Serialize(path));

			CalibrationStamps back = CalibrationStamps.Deserialize(path);
			Assert.Equal(7, back.UpdateNumber);
			Assert.Equal("IRI 3", back.BounceTest.Message);
			Assert.Equal(new DateTime(2026, 12, 1), back.BounceTest.Update);
			Assert.Contains("Serial# 600107", back.Header);

			PrinterReports reports = new PrinterReports();
			reports.BounceTest = true;
			reports.HorizontalTest = true;
			reports.Serialize(Path.Combine(Dir, "reports.xml"));
			PrinterReports loaded = PrinterReports.Deserialize(Path.Combine(Dir, "reports.xml"));
			Assert.True(loaded.BounceTest && loaded.HorizontalTest);
			Assert.False(loaded.SimpleVerticalTest);
		}

		[Fact]
		public void MarkerTypesDefaultKeyAndCsv()
		{
			MarkerTypes types = MarkerTypes.Deserialize(Path.Combine(Dir, "missing.xml"));
			// A missing file gives the eleven default marker types; GetKey returns a description's
			// index, or 0 when it is unknown.
			Assert.Equal(11, types.Descriptions.Length);
			Assert.Equal(2, types.GetKey("Culvert"));
			Assert.Equal(10, types.GetKey("Roller Marks"));
			Assert.Equal(0, types.GetKey("Pothole"));

			string csv = Path.Combine(Dir, "markers.csv");
			types.WriteCSV(csv);
			// The CSV lists the descriptions in key order, each followed by a comma.
			Assert.Equal("None,Intersection,Culvert,Access Hole,Mile Marker,Ref Marker,Header,End of Day,Bridge ends,RR Tracks,Roller Marks,", File.ReadAllText(csv));

			types.Descriptions = new[] { "None", "Pothole" };
			types.Serialize(Path.Combine(Dir, "markers.xml"));
			MarkerTypes back = MarkerTypes.Deserialize(Path.Combine(Dir, "markers.xml"));
			Assert.Equal(new[] { "None", "Pothole" }, back.Descriptions);
			Assert.Equal(1, back.GetKey("Pothole"));
		}

		[Fact]
		public void SetupSlavesMasksSetAndReadTheSensorFlags()
		{
			SetupSlaves slaves = new SetupSlaves();
			// 0x36 sets bits 1, 2, 4 and 5, which read as ODS_2, SwitchPod, ODS_3 and ODS_4, and
			// the byte reads back unchanged.
			slaves.Standard = 0x36;
			Assert.False(slaves.ODS_1);
			Assert.True(slaves.ODS_2 && slaves.SwitchPod && slaves.ODS_3 && slaves.ODS_4);
			Assert.False(slaves.TextureTrack_1 || slaves.TextureTrack_2 || slaves.GPS_Receiver);
			Assert.Equal(0x36, slaves.Standard);

			slaves.Standard = 0x01;
			Assert.True(slaves.ODS_1);
			Assert.False(slaves.TextureTrack_1 || slaves.TextureTrack_2);

			// The wider Enabled mask also round-trips, and sets ODS_1, GPS_Receiver and ODS_5
			// here.
			slaves.Enabled = 0x0180 | 0x0040 | 0x0001;
			Assert.True(slaves.ODS_1 && slaves.GPS_Receiver && slaves.ODS_5);
			Assert.False(slaves.TextureTrack_1 || slaves.TextureTrack_2 || slaves.ODS_2);
			Assert.Equal(0x0180 | 0x0040 | 0x0001, slaves.Enabled);

			slaves.Enabled = 0x0180;
			Assert.Equal(0x0180, slaves.Enabled);
			slaves.Enabled = 0x0280;
			Assert.Equal(0x0280, slaves.Enabled);
		}

		[Fact]
		public void Crc32IsTheStandardChecksumOfTheFile()
		{
			string path = Path.Combine(Dir, "check.txt");
			File.WriteAllText(path, "123456789");
			// 0xCBF43926 is the standard CRC-32 check value for "123456789".
			Assert.Equal(0xCBF43926, Crc32.GetChecksum(path));
		}

		[Fact]
		public void EitherCryptoDecryptsWhatTheOtherEncrypted()
		{
			string plain = Path.Combine(Dir, "plain.txt");
			string secret = Path.Combine(Dir, "secret.bin");
			string back = Path.Combine(Dir, "back.txt");
			File.WriteAllText(plain, "Serial 600107, licence for two sensors");

			// Each Crypto class decrypts what the other encrypted, to a file or into memory.
			FenveDor.Crypto.EncryptFile(plain, secret);
			Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(secret));
			FileFormats.Crypto.DecryptFile(secret, back);
			Assert.Equal(File.ReadAllText(plain), File.ReadAllText(back));
			byte[] memory = FenveDor.Crypto.DecryptToMemory(secret).ToArray();
			Assert.Equal(File.ReadAllBytes(plain), memory);

			string secret2 = Path.Combine(Dir, "secret2.bin");
			string back2 = Path.Combine(Dir, "back2.txt");
			FileFormats.Crypto.EncryptFile(plain, secret2);
			FenveDor.Crypto.DecryptFile(secret2, back2);
			Assert.Equal(File.ReadAllText(plain), File.ReadAllText(back2));
			Assert.Equal(File.ReadAllBytes(plain), FileFormats.Crypto.DecryptToMemory(secret2).ToArray());
			// DecryptToMemory also accepts an open stream.
			using (FileStream stream = File.OpenRead(secret2))
				Assert.Equal(File.ReadAllBytes(plain), FenveDor.Crypto.DecryptToMemory(stream).ToArray());
		}
	}
}
