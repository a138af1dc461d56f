/*
 * Unit tests that build raw profiler packets byte by byte and check how the Packets decoders
 * validate, scale and turn them into samples. Local helpers pack three-, seven- and sixteen-byte
 * frames with the nibble-sum or CRC checks the decoders verify, so a test can build a valid frame
 * and then flip one bit to prove the check rejects it. The event and GPS tests expect later packet
 * objects to behave differently from earlier ones, so the decoders keep state between instances,
 * and the order of calls and the Thread.Sleep pauses matter.
 */
using System;
using System.Linq;
using System.Threading;
using FenveDor;
using Packets;
using Xunit;

namespace Tests
{
	public class PacketsTests
	{
		// A GPS fix as the profiler packs it: 30.123456 N, 97.654321 W, 2026-12-10 13:45:30
		static readonly byte[] Fix = { 0x01, 30, 0, 0x40, 0xE2, 0x09, 97, 0, 0xF1, 0xFB, 0, 26, 86, 0x5E, 0xDB, 0 };

		// The same fix 15 seconds later: 13:45:45
		static readonly byte[] LateSecond = Fix.Take(13).Concat(new byte[] { 0x6D, 0xDB, 0 }).ToArray();

		/// <summary>
		/// Checksum nibble: adds both nibbles of each data byte plus the status code and keeps the
		/// low four bits. For 4301 (0x10CD) with code 0 the sum is 13+12+0+1+0 = 26, and 26 &amp;
		/// 0x0F = 10, so the header byte is 0xA0.
		/// </summary>
		static int Nibbles(byte a, byte b, byte status)
		{ return ((a & 0x0F) + (a >> 4) + (b & 0x0F) + (b >> 4) + status) & 0x0F; }

		/// <summary>
		/// Packs a header, the low byte and the high byte. The header holds the checksum in its
		/// high nibble and the code in its low nibble, so the code must fit in four bits.
		/// </summary>
		static byte[] ThreeByte(byte code, int value)
		{
			byte lo = (byte)value;
			byte hi = (byte)(value >> 8);
			return new byte[] { (byte)((Nibbles(lo, hi, code) << 4) | code), lo, hi };
		}

		static byte[] SevenByte(byte status1, int first, byte status2, int second)
		{
			byte[] p = { 0, (byte)first, (byte)(first >> 8), 0, (byte)second, (byte)(second >> 8), 9 };
			// Each header is filled only after its value bytes are in place, because Nibbles reads
			// them.
			p[0] = (byte)((Nibbles(p[1], p[2], status1) << 4) | status1);
			p[3] = (byte)((Nibbles(p[4], p[5], status2) << 4) | status2);
			return p;
		}

		// CRC-16/XMODEM (polynomial 0x1021, initial 0), bit by bit
		static byte[] SixteenByte(int number, Packets.SixteenByte.PacketType type, byte status, byte[] data, ushort sequence)
		{
			byte[] p = new byte[16];
			// Header byte: packet number in the high nibble, type in the low nibble.
			p[0] = (byte)((number << 4) | (int)type);
			p[1] = status;
			// At most ten data bytes are copied. Shorter data leaves the rest zero.
			Array.Copy(data, 0, p, 2, Math.Min(10, data.Length));
			p[12] = (byte)sequence;
			p[13] = (byte)(sequence >> 8);
			int crc = 0;
			// The CRC covers bytes 0 to 13 and is stored low byte first in bytes 14 and 15.
			for (int i = 0; i < 14; i++)
			{
				crc ^= p[i] << 8;
				for (int bit = 0; bit < 8; bit++)
					crc = ((crc & 0x8000) != 0) ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
			}
			p[14] = (byte)crc;
			p[15] = (byte)(crc >> 8);
			return p;
		}

		static byte[] Ids(Sample[] samples)
		{ return samples.Select(s => s.Identifier).ToArray(); }

		[Fact]
		public void ThreeBytePacketChecksItsNibbleSumAndDecodesTheLaser()
		{
			// With ValidSend left false, the packet is expected to be invalid even though its
			// checksum is right.
			Packets.ThreeByte.Packet normal = new Packets.ThreeByte.Packet(ThreeByte(0x00, 4301));
			Assert.False(normal.IsValid);
			normal.ValidSend = true;
			Assert.True(normal.IsValid);
			Assert.Equal(4301, normal.Value);
			// Code 0 scales by 204.8 with a -20 offset: 4301 / 204.8 = 21.0009765625, giving
			// 1.0009765625.
			Assert.Equal(4301 / 204.8 - 20.0, normal.LaserValue, 9);
			Assert.True(normal.NoErrors);

			byte[] corrupt = ThreeByte(0x00, 4301);
			// Flipping bit 0 of the low byte changes the nibble sum by one, so the stored checksum
			// no longer matches.
			corrupt[1] ^= 0x01;
			Assert.False(new Packets.ThreeByte.Packet(corrupt) { ValidSend = true }.IsValid);

			Packets.ThreeByte.Packet hiRes = new Packets.ThreeByte.Packet(ThreeByte(0x0B, 40000)) { ValidSend = true };
			Assert.True(hiRes.IsValid);
			Assert.True(hiRes.NoErrors);
			// Code 0x0B uses the 1638.4 scale: 40000 / 1638.4 = 24.4140625, giving 4.4140625.
			Assert.Equal(40000 / 1638.4 - 20.0, hiRes.LaserValue, 9);

			// The error flags are checked without setting ValidSend.
			Assert.True(new Packets.ThreeByte.Packet(ThreeByte(0x03, 0)).CommErrors);
			Assert.True(new Packets.ThreeByte.Packet(ThreeByte(0x0D, 0)).BadLength);
			Assert.True(new Packets.ThreeByte.Packet(ThreeByte(0x0E, 0)).BadRs485CRC);
			Assert.True(new Packets.ThreeByte.Packet(ThreeByte(0x0F, 0)).LaserAlarm);
			Assert.False(new Packets.ThreeByte.Packet(ThreeByte(0x0F, 0)).NoErrors);
		}

		[Fact]
		public void SevenBytePacketGivesProfileAndSpecialSamples()
		{
			Packets.SevenByte.Packet normal = new Packets.SevenByte.Packet(SevenByte(0x00, 4301, 0x00, 3890));
			Assert.True(normal.IsValid);
			Assert.Equal(4301 / 204.8 - 20.0, normal.Sensor1, 9);
			// Both status codes at 0 give the two profile samples 0x11 and 0x21.
			Assert.Equal(new byte[] { 0x11, 0x21 }, Ids(normal.Samples));
			Assert.Equal(3890 / 204.8 - 20.0, normal.Samples[1].Value, 4);

			byte[] corrupt = SevenByte(0x00, 4301, 0x00, 3890);
			// Bit 4 of the second value's high byte is in its high nibble, so the second checksum
			// fails and the whole packet is invalid.
			corrupt[5] ^= 0x10;
			Assert.False(new Packets.SevenByte.Packet(corrupt).IsValid);

			// With first status 1, the second status decides what the two values mean.
			Sample[] speed = new Packets.SevenByte.Packet(SevenByte(0x01, 170, (byte)Packets.SevenByte.PacketType.SpeedAndBattery, 553)).Samples;
			Assert.Equal(new byte[] { DefaultSamples.Velocity, 0x02 }, Ids(speed));
			Assert.Equal(55.3, speed[0].Value, 3);
			Assert.Equal(10.0, speed[1].Value, 3);

			Sample[] sensors = new Packets.SevenByte.Packet(SevenByte(0x01, 4096, (byte)Packets.SevenByte.PacketType.Sensor3and4Data, 4301)).Samples;
			Assert.Equal(new byte[] { DefaultSamples.ODS3, DefaultSamples.ODS4 }, Ids(sensors));
			// 4096 / 204.8 = 20, so this reading is 0.0 after the offset.
			Assert.Equal(0.0, sensors[0].Value, 4);
			Assert.Equal(new byte[] { DefaultSamples.ODS5 }, Ids(new Packets.SevenByte.Packet(SevenByte(0x01, 4096, (byte)Packets.SevenByte.PacketType.Sensor5and6Data, 0)).Samples));
			// ErrorCode packets carry no samples.
			Assert.Empty(new Packets.SevenByte.Packet(SevenByte(0x01, 0, (byte)Packets.SevenByte.PacketType.ErrorCode, 0)).Samples);
		}

		[Fact]
		public void SevenByteEventsAreDebouncedAndIgnoreReportsChanges()
		{
			// With no event bits set, the packet gives only the two profile samples before the
			// pause.
			Assert.Equal(2, new Packets.SevenByte.Packet(SevenByte(0x00, 4096, 0x00, 4096)).Samples.Length);
			Thread.Sleep(800);

			Assert.Contains(DefaultSamples.Events.DeckEdge, Ids(new Packets.SevenByte.Packet(SevenByte(0x08, 4096, 0x00, 4096)).Samples));
			// The same bytes in a new instance no longer report DeckEdge, so the debounce state is
			// held outside each Packet.
			Assert.DoesNotContain(DefaultSamples.Events.DeckEdge, Ids(new Packets.SevenByte.Packet(SevenByte(0x08, 4096, 0x00, 4096)).Samples));

			Assert.Contains(DefaultSamples.Events.JointValid1, Ids(new Packets.SevenByte.Packet(SevenByte(0x04, 4096, 0x00, 4096)).Samples));
			Assert.DoesNotContain(DefaultSamples.Events.JointValid1, Ids(new Packets.SevenByte.Packet(SevenByte(0x04, 4096, 0x00, 4096)).Samples));
			// Clearing the joint bit is expected to report JointValid1 again.
			Assert.Contains(DefaultSamples.Events.JointValid1, Ids(new Packets.SevenByte.Packet(SevenByte(0x00, 4096, 0x00, 4096)).Samples));

			Thread.Sleep(600);
			// After 600 ms, status 0x0A (bits 0x08 and 0x02) is expected to report JointNot1 while
			// DeckEdge stays suppressed.
			Sample[] start = new Packets.SevenByte.Packet(SevenByte(0x0A, 4096, 0x00, 4096)).Samples;
			Assert.Contains(DefaultSamples.Events.JointNot1, Ids(start));
			Assert.DoesNotContain(DefaultSamples.Events.DeckEdge, Ids(start));
		}

		[Fact]
		public void SixteenBytePacketChecksItsCrcAndDecodesProfileAndStatus()
		{
			// Data bytes are little-endian counts: 0x00, 0x80 is 32768, and 32768 / 1638.4 - 20 =
			// 0. The byte 5 comes out as sample 0x31, unscaled.
			byte[] profile = SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x00,
				new byte[] { 0x00, 0x80, 0x66, 0x86, 5, 0, 0, 0, 0, 0 }, 0x1234);
			Packets.SixteenByte.Packet packet = new Packets.SixteenByte.Packet(profile);
			Assert.True(packet.IsValid);
			Assert.Equal(Packets.SixteenByte.PacketType.Standard_Profile, packet.Type);
			Assert.Equal(0x1234, packet.SequenceNumber);
			Sample[] samples = packet.Samples;
			Assert.Equal(new byte[] { 0x11, 0x21, 0x31 }, Ids(samples));
			Assert.Equal(32768 / 1638.4 - 20.0, samples[0].Value, 4);
			Assert.Equal(0x8666 / 1638.4 - 20.0, samples[1].Value, 4);
			Assert.Equal(5, samples[2].Value);

			// A flip at any of the 16 positions, the CRC bytes included, must make the packet
			// invalid.
			for (int i = 0; i < 16; i++)
			{
				byte[] corrupt = (byte[])profile.Clone();
				corrupt[i] ^= 0x04;
				Assert.False(new Packets.SixteenByte.Packet(corrupt).IsValid);
			}

			byte[] statusBytes = SixteenByte(3, Packets.SixteenByte.PacketType.System_Status, 0,
				new byte[] { 0x00, 0x80, 170, 0x02, 0x01, 0x10, 3, 0, 0, 0 }, 1);
			Packets.SixteenByte.Packet status = new Packets.SixteenByte.Packet(statusBytes);
			Assert.True(status.IsValid);
			Assert.Equal(3, status.Number);
			Sample[] errors = status.Samples;
			Assert.Equal(new byte[] { 0x01, 0x02, 0x2D, 0x1E, 0x5F, 0x06 }, Ids(errors));
			// The first two data bytes scale by 655.35, so 32768 gives about 50.0008.
			Assert.Equal(32768 / 655.35, errors[0].Value, 3);
			Assert.Equal(10.0, errors[1].Value, 3);
			Assert.Equal(3.0, errors[5].Value, 3);

			// SystemStatus reads the flag bits from the packet buffer at offset 2 with length 10,
			// which is the data region.
			Packets.SixteenByte.SystemStatus flags = new Packets.SixteenByte.SystemStatus(ref statusBytes, 2, 10);
			Assert.True(flags.Laser.LaserAlarm_Sensor2 && flags.DMI.NoiseDectected);
			Assert.False(flags.Laser.LaserAlarm_Sensor1);
			Assert.True(flags.Accelerometer.AccelerometerAlarm_Sensor1 && flags.Temperature.TemperatureAlarm_Sensor5);

			byte[] several = SixteenByte(3, Packets.SixteenByte.PacketType.System_Status, 0,
				new byte[] { 0, 0, 0, 0x03, 0x03, 0x03, 0, 0, 0, 0 }, 2);
			// Flag bytes of 0x03 are expected to add six ids after 0x01 and 0x02. Those two appear
			// even when their values are zero.
			Assert.Equal(new byte[] { 0x01, 0x02, 0x1D, 0x2D, 0x1E, 0x2E, 0x1F, 0x2F }, Ids(new Packets.SixteenByte.Packet(several).Samples));
		}

		[Fact]
		public void SixteenByteEventsAreDebouncedAndIgnoreReportsChanges()
		{
			// Both lasers read 0x8000. The status byte carries the event bits under test.
			byte[] lasers = { 0x00, 0x80, 0x00, 0x80, 0, 0, 0, 0, 0, 0 };
			Assert.Equal(2, new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x00, lasers, 0)).Samples.Length);
			Thread.Sleep(800);

			Assert.Contains(DefaultSamples.Events.DeckEdge, Ids(new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x04, lasers, 1)).Samples));
			// A repeat of status 0x04 is suppressed even though its sequence number differs.
			Assert.DoesNotContain(DefaultSamples.Events.DeckEdge, Ids(new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x04, lasers, 2)).Samples));
			Assert.Contains(DefaultSamples.Events.JointValid1, Ids(new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x02, lasers, 3)).Samples));
			Assert.DoesNotContain(DefaultSamples.Events.JointValid1, Ids(new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x02, lasers, 4)).Samples));
			// Status 0x05 gives the two lasers, then JointNot1 and JointValid1, in this order.
			Assert.Equal(new byte[] { 0x11, 0x21, DefaultSamples.Events.JointNot1, DefaultSamples.Events.JointValid1 },
				Ids(new Packets.SixteenByte.Packet(SixteenByte(0, Packets.SixteenByte.PacketType.Standard_Profile, 0x05, lasers, 5)).Samples));
		}

		[Fact]
		public void SixteenByteGpsPairGivesFourGpsSamples()
		{
			// The 16-byte fix is split across packets numbered 1 and 2: ten bytes, then six, with
			// the remaining data bytes zero.
			byte[] first = Fix.Take(10).ToArray();
			byte[] second = Fix.Skip(10).ToArray();
			Assert.Empty(new Packets.SixteenByte.Packet(SixteenByte(1, Packets.SixteenByte.PacketType.GPS_Format, 0, first, 7)).Samples);
			Sample[] gps = new Packets.SixteenByte.Packet(SixteenByte(2, Packets.SixteenByte.PacketType.GPS_Format, 0, second, 8)).Samples;

			Assert.Equal(new byte[] { DefaultSamples.Gps1, DefaultSamples.Gps2, DefaultSamples.Gps3, DefaultSamples.Gps4 }, Ids(gps));
			// Joining the four samples' data gives back the whole fix.
			Assert.Equal(Fix, gps.SelectMany(s => s.Data).ToArray());
			// Repeating the second half alone yields nothing, so the pair is used up once decoded.
			Assert.Empty(new Packets.SixteenByte.Packet(SixteenByte(2, Packets.SixteenByte.PacketType.GPS_Format, 0, second, 9)).Samples);

			// GPS decodes whatever array is assigned to Data. An instance with no data reports
			// DateTime.MinValue.
			Packets.SixteenByte.GPS holder = new Packets.SixteenByte.GPS();
			holder.Data = Fix;
			Assert.Equal(-97.654321, holder.Longitude, 6);
			holder.Data = LateSecond;
			Assert.Equal(new DateTime(2026, 12, 10, 13, 45, 45), holder.DateAndTime);
			Assert.Equal(DateTime.MinValue, new Packets.SixteenByte.GPS().DateAndTime);
		}

		[Fact]
		public void SevenByteGpsDecodesFourParts()
		{
			Packets.SevenByte.GPS gps = new Packets.SevenByte.GPS();
			gps.GPS1 = Fix.Take(4).ToArray();
			gps.GPS2 = Fix.Skip(4).Take(4).ToArray();
			// DataSync stays false until all four parts are set.
			Assert.False(gps.DataSync);
			gps.GPS3 = Fix.Skip(8).Take(4).ToArray();
			gps.GPS4 = Fix.Skip(12).ToArray();

			Assert.True(gps.DataOK);
			Assert.True(gps.DataSync);
			Assert.Equal(30.123456, gps.Latitude, 6);
			Assert.Equal(-97.654321, gps.Longitude, 6);
			Assert.Equal(new DateTime(2026, 12, 10, 13, 45, 30), gps.DateAndTime);
			Assert.Equal(Fix, gps.Samples.SelectMany(s => s.Data).ToArray());
			gps.Data = LateSecond;
			Assert.Equal(new DateTime(2026, 12, 10, 13, 45, 45), gps.DateAndTime);
			Assert.Equal(DateTime.MinValue, new Packets.SevenByte.GPS().DateAndTime);

			byte[] south = (byte[])Fix.Clone();
			south[0] |= 0x10;
			south[5] |= 0xC0;
			// These bits are expected to flip the sign of the latitude and make DataOK false.
			gps.Data = south;
			Assert.Equal(-30.123456, gps.Latitude, 6);
			Assert.False(gps.DataOK);

			Packets.SevenByte.GPS late = new Packets.SevenByte.GPS();
			late.GPS1 = Fix.Take(4).ToArray();
			// With a 150 ms gap after the first part and only two parts set, Samples is expected
			// to be empty.
			Thread.Sleep(150);
			late.GPS2 = Fix.Skip(4).Take(4).ToArray();
			Assert.Empty(late.Samples);
		}

		[Fact]
		public void UdpDatagramsGiveDataSequenceAndHandshakes()
		{
			// 4096 data bytes are followed by a big-endian sequence, so 0x01, 0x02 gives 0x0102.
			byte[] dgram = new byte[4098];
			dgram[0] = 0xAA;
			dgram[4095] = 0x55;
			dgram[4096] = 0x01;
			dgram[4097] = 0x02;
			TextureDatagram texture = new TextureDatagram(dgram);
			Assert.Equal(4096, texture.Data.Length);
			Assert.Equal(0xAA, texture.Data[0]);
			Assert.Equal(0x55, texture.Data[4095]);
			Assert.Equal(0x0102, texture.Sequence);
			// A 100-byte datagram is expected to give sequence 0.
			Assert.Equal(0, new TextureDatagram(new byte[100]).Sequence);

			// Layout: byte 0 is the reply code (6 ACK, 21 NAK), byte 1 the sequence, and bytes 2
			// and 3 a big-endian CRC, so 0xBE, 0xEF gives 0xBEEF.
			Packets.UdpHandshaking.Packet ack = new Packets.UdpHandshaking.Packet(new byte[] { 6, 42, 0xBE, 0xEF });
			Assert.True(ack.ACK);
			Assert.False(ack.NAK);
			Assert.Equal(42, ack.SEQ);
			Assert.Equal(0xBEEF, ack.CRC);
			Assert.True(new Packets.UdpHandshaking.Packet(new byte[] { 21, 0, 0, 0 }).NAK);
		}
	}
}
