/*
 * Unit tests for the profile maths and the run, event and sample types, written with xUnit.
 * ProfileTests builds Profile objects straight from arrays and checks the spline resampling, the
 * IRI and the reverse high-pass filter. RaltalinDataTests checks the run header's XML round trip,
 * unit handling and per-profile settings. EventsTests checks how event bytes become markers,
 * ignores and texture points, and the EVN layout. SampleTests checks the five-byte sample
 * encoding. The assembly attribute below turns off parallel test runs, so tests that change
 * process-wide state such as the current directory or culture never overlap.
 */
using System;
using System.IO;
using System.Linq;
using Analysis;
using FenveDor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ProfileTests
	{
		/// <summary>
		/// Builds a profile that holds only collection data, so every other setting keeps its
		/// default; the default spacing is 0.25 ft, as the next test shows.
		/// </summary>
		static Profile WithCollection(params double[] data)
		{
			Profile profile = new Profile();
			profile.CollectionData = data;
			return profile;
		}

		[Fact]
		public void CubicSplinePassesThroughItsPointsAndKeepsALineStraight()
		{
			// Five points, so the spline solves for three inner second derivatives; the curve must
			// still pass exactly through each given point.
			double[] x = { 0, 1, 2, 3, 4 };
			CubicSpline curve = new CubicSpline(x, new double[] { 0, 2, -1, 3, 1 }, false);
			Assert.Equal(2, curve.interpolate(1), 9);
			Assert.Equal(-1, curve.interpolate(2), 9);
			Assert.Equal(1, curve.interpolate(4), 9);

			// For evenly spaced points on a line, every right-hand side 6·((7−5)/1 − (5−3)/1) is
			// 0, so all second derivatives are 0 and the spline is the line itself: 5 + 0.5·2 = 6
			// at x = 2.5.
			CubicSpline line = new CubicSpline(x, new double[] { 1, 3, 5, 7, 9 }, false);
			Assert.Equal(6, line.interpolate(2.5), 9);
		}

		[Fact]
		public void InterpolationGivesOneValuePerStepUpToTheLastSample()
		{
			Profile profile = WithCollection(1, 2, 3, 4, 5);
			profile.AddPreRun(7);
			profile.AddPreRun(8);

			// Five samples at 0.25 ft put the last one at (5 − 1) · 0.25 = 1.0 ft.
			Assert.Equal(1.0, profile.CollectionFeet);
			Assert.Equal(new double[] { 0, 0.25, 0.5, 0.75, 1.0 }, profile.CollectionLocations);
			// A step of 0 falls back to the native spacing, which returns the samples unchanged.
			Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, profile.InterpolateCollection(0));
			// Step 0.5 gives (int)(4 · 0.25 / 0.5) + 1 = 3 values, at 0, 0.5 and 1.0 ft, which
			// land on samples 0, 2 and 4.
			double[] coarse = profile.InterpolateCollection(0.5);
			Assert.Equal(3, coarse.Length);
			Assert.Equal(3, coarse[1], 9);
			Assert.Equal(5, coarse[2], 9);
			// Step 0.125 gives (int)(1.0 / 0.125) + 1 = 9 values, and the last one lands exactly
			// on the final sample.
			double[] fine = profile.InterpolateCollection(0.125);
			Assert.Equal(9, fine.Length);
			Assert.Equal(5, fine[8], 9);
			// Two pre-run points are too few for the spline's system, so it stays linear and step
			// 0.25 hits both points; an empty post-run gives an empty array.
			Assert.Equal(new double[] { 7, 8 }, profile.InterpolatePreRun(0.25));
			Assert.Empty(profile.InterpolatePostRun(0.25));
		}

		[Fact]
		public void IriIsZeroForFlatAndSlopedRoadsAndGrowsWithRoughness()
		{
			// Each array covers 2000 samples at 0.25 ft; at that spacing the 250 mm base is
			// round(0.25 / 0.0762) = 3 samples.
			double[] flat = new double[2000];
			double[] sloped = new double[2000];
			double[] rough = new double[2000];
			double[] rougher = new double[2000];
			for (int i = 0; i < 2000; i++)
			{
				sloped[i] = 0.01 * i;
				// A sine of 0.1 in amplitude with a 10 ft wavelength, since i · 0.25 is the
				// location in feet.
				rough[i] = 0.1 * Math.Sin(2 * Math.PI * i * 0.25 / 10.0);
				rougher[i] = 2 * rough[i];
			}

			// Flat data gives zero slopes and a zero start slope, so the quarter-car state never
			// leaves zero.
			Assert.Equal(0, WithCollection(flat).IRI, 9);
			// A constant slope matches the start slope, and with both masses at that slope and no
			// velocity the model's derivatives cancel, so the sprung and unsprung slopes stay
			// equal.
			Assert.Equal(0, WithCollection(sloped).IRI, 6);
			double iri = WithCollection(rough).IRI;
			Assert.True(iri > 10, "IRI " + iri);
			// The quarter-car is linear and the start slope doubles too, so doubling the profile
			// doubles the IRI.
			Assert.Equal(2 * iri, WithCollection(rougher).IRI, 6);
		}

		[Fact]
		public void ReverseFilterRunsOnlyWithAFilterAndASpeed()
		{
			// The analog filter cutoff defaults to 0, so a speed alone leaves the data untouched.
			Profile profile = WithCollection(1, 1, 1, 1, 1, 1);
			profile.ReverseFilterData(50);
			Assert.Equal(new double[] { 1, 1, 1, 1, 1, 1 }, profile.CollectionData);

			// With a cutoff set, a speed of 0 still leaves the data untouched.
			profile.AnalogFilter = 0.3;
			profile.ReverseFilterData(0);
			Assert.Equal(new double[] { 1, 1, 1, 1, 1, 1 }, profile.CollectionData);

			// At 10 mph the speed is 10 · 5280 / 3600 ≈ 14.67 ft/s, so alpha ≈ 0.53 / (0.53 + 0.25
			// / 14.67) ≈ 0.97.
			profile.ReverseFilterData(10);
			double[] filtered = profile.CollectionData;
			// The last sample is copied as is; for constant input each earlier sample is alpha
			// times the next, so values shrink toward the start but stay positive.
			Assert.Equal(1, filtered[5]);
			for (int i = 0; i < 5; i++)
				Assert.True(filtered[i] < filtered[i + 1] && filtered[i] > 0);
		}
	}

	public class RaltalinDataTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance per test, so each test gets its own temporary folder, and
		/// Dispose removes it.
		/// </summary>
		readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{ Directory.Delete(_dir, true); }

		/// <summary>
		/// Slot 0 holds the Profile_2 sensor and slot 1 the Profile_1 sensor, so the tests can show
		/// that the Profile_n accessors go by identifier and not by slot.
		/// </summary>
		static RaltalinData TwoProfiles()
		{
			RaltalinData data = new RaltalinData();
			data.Profiles[0] = new Profile();
			data.Profiles[0].Identifier = DefaultSamples.Profile_2.Profile;
			data.Profiles[0].Label = "Right";
			data.Profiles[0].SampleRate = 0.5;
			data.Profiles[1] = new Profile();
			data.Profiles[1].Identifier = DefaultSamples.Profile_1.Profile;
			data.Profiles[1].Label = "Left";
			data.Profiles[1].AntiAliasing = 24;
			data.Profiles[1].AnalogFilter = 0.3;
			return data;
		}

		[Fact]
		public void HeaderFileKeepsProfilesAndFields()
		{
			RaltalinData data = TwoProfiles();
			data.SerialNumber = "600107";
			data.Operator = "Pat";
			data.ReferenceUnits = LinearUnits.Miles;
			data.BeginningReference = 2;
			data.CollectionDir = CollectionDirection.Negative;
			data.PrePost = 12;
			data.HorizontalCalFactor = 79.92;
			data.CollectedDateTime = new DateTime(2026, 5, 4, 3, 2, 1);
			data.TexasRefString = "0123K-04.500";
			// Profile_3 gives an empty profile even though no slot holds that sensor.
			Assert.Empty(data.Profile_3.CollectionData);
			string path = Path.Combine(_dir, "run.hdr");
			data.Serialize(path);

			RaltalinData back = RaltalinData.Deserialize(path);
			Assert.Equal("600107", back.SerialNumber);
			Assert.Equal("Pat", back.Operator);
			Assert.Equal(LinearUnits.Miles, back.ReferenceUnits);
			Assert.Equal(2, back.BeginningReference, 9);
			Assert.Equal(CollectionDirection.Negative, back.CollectionDir);
			Assert.Equal(new DateTime(2026, 5, 4, 3, 2, 1), back.CollectedDateTime);
			Assert.Equal("0123K-04.500", back.TexasRefString);
			// After the round trip, "Left" (slot 1) comes back as Profile_1, which confirms the
			// lookup by identifier.
			Assert.Equal("Left", back.Profile_1.Label);
			Assert.Equal("Right", back.Profile_2.Label);
			Assert.Equal(0x21, back.Profile_2.Identifier.Identifier);
			Assert.Equal(DefaultSamples.Standard_Profile_Resolution, back.Profile_1.Identifier.Resolution);
			Assert.Equal(0.3, back.Profile_1.AnalogFilter);
			Assert.Equal(24, back.Profile_1.AntiAliasing);
			// PrePost and HorizontalCalFactor were set on the run, yet they come back on a
			// profile, so the run-level setters pass them down.
			Assert.Equal(12, back.Profile_2.PrePostRun);
			Assert.Equal(79.92, back.Profile_2.HorizontalCalibrationFactor);

			RaltalinData fromMemory = RaltalinData.Deserialize(new MemoryStream(File.ReadAllBytes(path)));
			Assert.Equal("Right", fromMemory.Profile_2.Label);

			// A ProfilerType value outside the enum makes Serialize throw.
			data.Type = (ProfilerType)9;
			Assert.ThrowsAny<Exception>(() => data.Serialize(Path.Combine(_dir, "bad.hdr")));
		}

		[Fact]
		public void BeginningReferenceIsKeptInFeetAndShownInTheReferenceUnits()
		{
			// The value is stored in feet, so switching units after setting it converts instead of
			// relabelling: 1 mile reads back as 5280 ft, 1609.344 m and 1.609344 km.
			RaltalinData data = new RaltalinData();
			data.ReferenceUnits = LinearUnits.Miles;
			data.BeginningReference = 1;
			data.ReferenceUnits = LinearUnits.Feet;
			Assert.Equal(5280, data.BeginningReference, 6);
			data.ReferenceUnits = LinearUnits.Meters;
			Assert.Equal(1609.344, data.BeginningReference, 6);
			data.ReferenceUnits = LinearUnits.Kilometers;
			Assert.Equal(1.609344, data.BeginningReference, 9);
			// Set while the units are kilometres, 2 is 2000 m.
			data.BeginningReference = 2;
			data.ReferenceUnits = LinearUnits.Meters;
			Assert.Equal(2000, data.BeginningReference, 6);
		}

		[Fact]
		public void TexasReferenceParsesAndFormats()
		{
			RaltalinData data = new RaltalinData();
			// The reference string is parsed into its number, suffix letter, sign (+ meaning
			// forward) and decimal part, and formats back to the same text.
			data.TexasRefString = "0045R+12.250";
			Assert.Equal(45, data.TexasReference.Int);
			Assert.Equal('R', data.TexasReference.Sufix);
			Assert.True(data.TexasReference.Forward);
			Assert.Equal(12.25, data.TexasReference.Dec);
			Assert.Equal("0045R+12.250", data.TexasRefString);
			data.TexasRefString = "0046L-01.000";
			Assert.False(data.TexasReference.Forward);
			Assert.Equal("0046L-01.000", data.TexasRefString);

			// The PRO name drops the leading profile digit of the LDF name and takes the extension
			// PRO.
			data.FilePath = Path.Combine(_dir, "1run.ldf");
			Assert.Equal("run.PRO", data.TexasProFilename);
		}

		[Fact]
		public void SettingsAggregateOverTheProfilesThatExist()
		{
			RaltalinData data = TwoProfiles();
			data.Profiles[0].CollectionData = new double[] { 0, 0, 0 };
			data.Profiles[1].CollectionData = new double[] { 0, 0, 0, 0, 0 };
			// The profiles have spacings of 0.5 and 0.25 ft, and the run reports 0.25.
			Assert.Equal(0.25, data.SampleRate);
			Assert.Equal(0.3, data.AnalogFilter);
			Assert.Equal(24, data.AnitAliasingFilter);
			// Both profiles span 1.0 ft: 2 · 0.5 and 4 · 0.25.
			Assert.Equal(1.0, data.Distance);

			data.AnalysisDir = AnalysisDirection.Reverse;
			data.AnalogFilter = 0.8;
			// Run-level setters write into every profile; with spacing 1, the five-sample profile
			// spans 4 ft.
			data.SampleRate = 1;
			Assert.Equal(AnalysisDirection.Reverse, data.Profiles[0].AnalysisDir);
			Assert.Equal(0.8, data.Profiles[0].AnalogFilter);
			Assert.Equal(4.0, data.Distance);

			// Copy shares the same Profiles array rather than duplicating it.
			RaltalinData copy = data.Copy();
			Assert.Same(data.Profiles, copy.Profiles);
			Assert.Equal(0.25, new RaltalinData().SampleRate);
		}

		[Fact]
		public void ReverseFilterUsesTheAverageSpeedOrElseTheTargetSpeed()
		{
			RaltalinData slow = TwoProfiles();
			RaltalinData fast = TwoProfiles();
			RaltalinData target = TwoProfiles();
			foreach (RaltalinData data in new[] { slow, fast, target })
				data.Profile_1.CollectionData = new double[] { 1, 1, 1, 1 };
			// Speeds of 5 and 15 average 10 mph, the same as the target speed used when no speeds
			// are recorded, so both runs must filter identically.
			slow.Speeds.AddSpeed(0, 5);
			slow.Speeds.AddSpeed(10, 15);
			fast.Speeds.AddSpeed(0, 40);
			target.TargetSpeed = 10;

			slow.ApplyReverseFilter();
			fast.ApplyReverseFilter();
			target.ApplyReverseFilter();
			Assert.Equal(slow.Profile_1.CollectionData, target.Profile_1.CollectionData);
			// A faster run has a smaller spacing / speed, so alpha is nearer 1 and the first
			// sample decays less.
			Assert.True(fast.Profile_1.CollectionData[0] > slow.Profile_1.CollectionData[0]);
			Assert.True(slow.Profile_1.CollectionData[0] < 1);
		}
	}

	public class EventsTests : IDisposable
	{
		readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{ Directory.Delete(_dir, true); }

		static Events Sample()
		{
			Events events = new Events();
			// Event 0xE1 becomes a marker with a generated comment, two 0xE2 events form one
			// ignore from the first to the second, and a texture start records its location.
			events.AddEvent(1.0, 0xE1);
			events.AddEvent(2.0, 0xE2);
			events.AddEvent(3.0, 0xE2);
			events.AddEvent(4.0, (byte)DefaultSamples.System.Identifiers.TextureStart);
			events.AddMarker(new Marker(1.5, 3) { Comment = "Bridge" });
			return events;
		}

		[Fact]
		public void EventBytesBecomeMarkersIgnoresAndTextures()
		{
			Events events = Sample();
			Assert.Equal(2, events.MarkerValues.Length);
			Assert.Equal(1.0, events.MarkerValues[0].Location);
			Assert.Equal("This is event number 1", events.MarkerValues[0].Comment);
			Assert.Equal("Bridge", events.MarkerValues[1].Comment);
			Assert.Single(events.IgnoreValues);
			Assert.Equal(2.0, events.IgnoreValues[0].StartingPoint);
			Assert.Equal(3.0, events.IgnoreValues[0].StopingPoint);
			Assert.Equal(new double[] { 4.0 }, events.TextureValues);

			// Samples at 0, 0.5 … 3.5 ft, so 3.5 / 0.5 + 1 = 8 entries; index i is location i ·
			// 0.5.
			EventDefinition[] perSample = events.ToArray(3.5, 0.5);
			Assert.Equal(8, perSample.Length);
			// Both markers (1.0 and 1.5 ft) show as arrows, and the ignore flags 2.0 and 2.5 but
			// not its stop at 3.0.
			Assert.Equal(EventDefinition.Arrow, perSample[2]);
			Assert.Equal(EventDefinition.Arrow, perSample[3]);
			Assert.Equal(EventDefinition.IgnoredData, perSample[4]);
			Assert.Equal(EventDefinition.IgnoredData, perSample[5]);
			Assert.Equal(EventDefinition.NoEvent, perSample[6]);

			// Reversing over 10 ft maps each location x to 10 − x, and the ignore 2–3 becomes 7–8,
			// so its start stays below its stop.
			events.Reverse(10);
			Assert.Equal(9.0, events.MarkerValues[0].Location);
			Assert.Equal(7.0, events.IgnoreValues[0].StartingPoint);
			Assert.Equal(8.0, events.IgnoreValues[0].StopingPoint);
			Assert.Equal(6.0, events.TextureValues[0]);

			Events fromZero = new Events();
			// Four 0xE2 events pair off in order, giving 0–10 and 20–30; an event at 0 ft still
			// opens an ignore.
			foreach (double feet in new double[] { 0, 10, 20, 30 })
				fromZero.AddEvent(feet, 0xE2);
			Assert.Equal(2, fromZero.IgnoreValues.Length);
			Assert.Equal(0.0, fromZero.IgnoreValues[0].StartingPoint);
			Assert.Equal(10.0, fromZero.IgnoreValues[0].StopingPoint);
			Assert.Equal(20.0, fromZero.IgnoreValues[1].StartingPoint);
		}

		[Fact]
		public void EventsSaveAndLoadAsXml()
		{
			string path = Path.Combine(_dir, "run.evt");
			Sample().Serialize(path);
			Events back = Events.Deserialize(path);
			Assert.Equal(2, back.MarkerValues.Length);
			Assert.Equal((ushort)3, back.MarkerValues[1].Type);
			Assert.Equal("Bridge", back.MarkerValues[1].Comment);
			Assert.Equal(3.0, back.IgnoreValues[0].StopingPoint);
			Assert.Equal(4.0, back.TextureValues[0]);
			Assert.Equal(2, Events.Deserialize(new MemoryStream(File.ReadAllBytes(path))).MarkerValues.Length);
			// A missing file loads as an empty event set, while saving into a missing folder
			// throws.
			Assert.Empty(Events.Deserialize(Path.Combine(_dir, "missing.evt")).MarkerValues);
			Assert.ThrowsAny<Exception>(() => Sample().Serialize(Path.Combine(_dir, "missing", "run.evt")));
		}

		[Fact]
		public void WriteEvnGivesTypeCommentAndNulPerMarker()
		{
			Events events = new Events();
			// Each EVN record is 25 bytes: the 16-bit type low byte first, the comment padded or
			// cut to 22 characters, then a NUL; two records make 50 bytes.
			events.AddMarker(new Marker(1, 0x0102) { Comment = "AB" });
			events.AddMarker(new Marker(2, 0x0001) { Comment = "Culvert under the road at 7" });
			string path = Path.Combine(_dir, "run.EVN");
			events.WriteEVN(path);
			byte[] evn = File.ReadAllBytes(path);
			Assert.Equal(50, evn.Length);
			Assert.Equal(new byte[] { 0x02, 0x01, (byte)'A', (byte)'B', (byte)' ' }, evn.Take(5).ToArray());
			Assert.Equal(0, evn[24]);
			// The second comment starts at 25 + 2 = 27 and keeps only its first 22 characters.
			Assert.Equal("Culvert under the road", System.Text.Encoding.ASCII.GetString(evn, 27, 22));
			Assert.Equal(0, evn[49]);
		}
	}

	public class SampleTests
	{
		[Fact]
		public void FiveByteFormatCarriesIdentifierAndValue()
		{
			// The five bytes are the identifier and a little-endian 32-bit count; −1.5 is stored
			// as −24576, which is 16384 counts per unit.
			Sample sample = new Sample(DefaultSamples.Profile_1.Profile, -1.5);
			byte[] bytes = sample.FiveByteFormat;
			Assert.Equal(0x11, bytes[0]);
			Assert.Equal(-24576, BitConverter.ToInt32(bytes, 1));

			Sample back = new Sample(bytes);
			Assert.Equal(0x11, back.Identifier);
			Assert.Equal(-1.5, back.Value);

			// Assigning FiveByteFormat to an existing sample decodes it again; a speed sample
			// reads back as DefaultSamples.Velocity.
			Sample speed = new Sample(new byte[5]);
			speed.FiveByteFormat = new Sample(DefaultSamples.System.Speed, 45.5).FiveByteFormat;
			Assert.Equal(DefaultSamples.Velocity, speed.Identifier);
			Assert.Equal(45.5, speed.Value, 3);
		}

		[Fact]
		public void ByteIdentifiersResolveToTheirDescriptions()
		{
			// The lookup returns the shared descriptor objects themselves, so reference equality
			// holds.
			Assert.Same(DefaultSamples.Profile_5.Profile, DefaultSamples.GetByteIdentifier(DefaultSamples.ODS5));
			Assert.Same(DefaultSamples.GPS.Part_3, DefaultSamples.GetByteIdentifier(DefaultSamples.Gps3));
			Assert.Same(DefaultSamples.Events.Ignore, DefaultSamples.GetByteIdentifier(DefaultSamples.Events.JointValid1));
			Assert.Same(DefaultSamples.System.EndOfRun, DefaultSamples.GetByteIdentifier(0x0F));
			// An unknown byte gives a descriptor whose identifier is 0 instead of throwing.
			Assert.Equal(0x00, DefaultSamples.GetByteIdentifier(0x77).Identifier);
			Assert.Same(DefaultSamples.Events.ReStation, DefaultSamples.GetByteIdentifier(0xE4));

			Sample texture = new Sample(new Sample(DefaultSamples.Profile_2.Texture, 0.5).FiveByteFormat);
			Assert.Equal(0x29, texture.Identifier);
			Assert.Equal(0.5, texture.Value);
		}
	}
}
