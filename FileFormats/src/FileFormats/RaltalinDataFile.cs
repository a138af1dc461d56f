/*
 * Reads ADF data files into RaltalinData and rewrites them with updated header and event data.
 * Read unpacks the file through Package.UnPack, records its path and applies the reverse filter.
 * Update extracts each tar entry into the current directory and saves .hdr and .evt files beside
 * the archive. It then rebuilds the archive from the extracted entries and deletes them. ParseData
 * decodes a stream of 5-byte samples into speeds, per-profile pre-run, collection and post-run
 * values, and GPS parts, using a three-state machine switched by start and end markers.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Packets.SevenByte;
using FenveDor;
using System.Runtime.InteropServices;

namespace FileFormats
{
	///@brief Reads a raw ADF file
	///This class essentially read the speed, accel, and elevation values
	///from an ADF format file and splits it into seperate structurs of type
	///FenveDor.RaltalinData
	[Guid("569EF371-4CF2-4e15-891F-C52495ABF02E")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class  RaltalinDataFile
	{		
		/// <summary>
		/// Depends on the current directory staying the same from extraction through rewrite, since
		/// entries are written and read back by relative name.
		/// </summary>
		public static void Update(string filepath, FenveDor.RaltalinData amesdata)
		{
			// Get List of files in TAR
			System.Collections.Generic.List<string> FilesInTar = new System.Collections.Generic.List<string>();
			try
			{
				FileStream source = new FileStream(filepath, FileMode.Open);
				ICSharpCode.SharpZipLib.Tar.TarInputStream tarin = new ICSharpCode.SharpZipLib.Tar.TarInputStream(source);
				ICSharpCode.SharpZipLib.Tar.TarEntry currEntry = new ICSharpCode.SharpZipLib.Tar.TarEntry( new ICSharpCode.SharpZipLib.Tar.TarHeader());
						
				// At the end of the archive GetNextEntry yields null; reading Name then throws,
				// the catch sees a null entry and swallows it, and the while test ends the loop.
				// Errors on a real entry are rethrown.
				do 
				{
					try 
					{
						currEntry = tarin.GetNextEntry();
						// Entries whose names resolve outside the current directory are neither
						// extracted nor listed, so the rebuilt archive leaves them out.
						if (!IsInsideCurrentDirectory(currEntry.Name))
							continue;
						FilesInTar.Add(currEntry.Name);
						// FileMode.Create overwrites any file of the same relative name in the
						// current directory.
						using (FileStream destFile = new FileStream(currEntry.Name, FileMode.Create))
							tarin.CopyEntryContents(destFile);
					} 
					catch (Exception) 
					{
						if (currEntry != null)
							throw;
					};
				} while (currEntry != null);
				source.Close();
			} 
			catch (Exception) 
			{				
				throw;
			}	
		
			// Save Header and Events files
			amesdata.Serialize(filepath + ".hdr");
			amesdata.Events.Serialize(filepath + ".evt");

			// Re-Write ADF
			try
			{
				// FileMode.Create truncates the original archive; from here its contents exist
				// only as the extracted files.
				FileStream destinationStream = new FileStream(filepath, FileMode.Create);
				ICSharpCode.SharpZipLib.Tar.TarArchive tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(destinationStream);
				foreach (string file in FilesInTar)
				{
					try 
					{
						// Each entry is rebuilt from the file of that name in the current
						// directory, in the order the names were read.
						ICSharpCode.SharpZipLib.Tar.TarEntry entry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateEntryFromFile(file);
						tarArchive.WriteEntry(entry, false);
					} 
					catch (Exception) { throw; }
				}
				tarArchive.Close();
			}
			catch (Exception)
			{ throw; }

			// Clean
			foreach (string file in FilesInTar)
			{
				try 
				{
					FileInfo fi = new FileInfo(file);
					fi.Delete();
				} 
				catch (Exception) 
				{};
			}			
			Thread.EndCriticalRegion();
		}

		/// <summary>
		/// Appending a separator stops a sibling such as C:\data2 from passing as inside C:\data.
		/// With base C:\work\, "sub\y" resolves to C:\work\sub\y and passes, while "..\x" resolves
		/// to C:\x and fails. The comparison ignores case.
		/// </summary>
		private static bool IsInsideCurrentDirectory(string name)
		{
			string baseDir = Path.GetFullPath(Environment.CurrentDirectory);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(baseDir, name));
			return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Instance wrapper around the static Read, for callers that need an object, such as
		/// clients using the class's COM interface.
		/// </summary>
		public RaltalinData ReadADF(string path)
		{
			return RaltalinDataFile.Read(path);
		}
		/// <summary>
		/// Throws before unpacking if the file is missing; the initial RaltalinData is replaced by
		/// the unpacked one.
		/// </summary>
		public static RaltalinData Read(string path)
		{
			RaltalinData amesdata = new RaltalinData();

			FileInfo sourceFile = new FileInfo(path);
			if (!sourceFile.Exists)
				throw new Exception(path + " dose not exist.");

			// Open ADF File
			amesdata = Package.UnPack(path);			
			amesdata.FilePath = path;

			// Check Filter
			amesdata.ApplyReverseFilter();
			return amesdata;
		}

		/// <summary>
		/// Appends to the RaltalinData passed in rather than building a new one. Speeds are keyed
		/// to amesdata.Distance as it stands when each velocity sample arrives. Any exception ends
		/// parsing quietly, keeping whatever was added before it.
		/// </summary>
		internal static void ParseData(ref RaltalinData amesdata, string path)
		{
			byte[] psuedopacket = new byte[5];
			GPS gpspacket = new GPS();
			// Every ODS sample before a StartRun marker counts as pre-run, and every one after an
			// EndOfRun marker counts as post-run.
			State state = State.PRE_RUN;

			StreamReader sr = new StreamReader(path);
			BinaryReader br = new BinaryReader(sr.BaseStream);			
			try
			{
				while (br.BaseStream.Position < br.BaseStream.Length)
				{
					// A trailing chunk shorter than 5 bytes is dropped, e.g. a 12-byte file yields
					// two samples.
					if (br.Read(psuedopacket, 0, 5) < 5)
						break;
					Sample sample = new Sample(psuedopacket);

					switch (sample.Identifier)
					{
						case DefaultSamples.Velocity:
							amesdata.Speeds.AddSpeed(amesdata.Distance, sample.Value);
							break;
						// The system identifiers are cast to byte so they can be compared with the
						// sample's identifier in this switch.
						case (byte)DefaultSamples.System.Identifiers.StartRun:
							state = State.COLLECTION;
							break;
						case (byte)DefaultSamples.System.Identifiers.EndOfRun:
							state = State.POST_RUN;
							break;
						case DefaultSamples.ODS1:
							switch (state) 
							{
								case State.PRE_RUN:
									amesdata.Profile_1.AddPreRun(sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_1.AddCollection(sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_1.AddPostRun(sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS2:
							switch (state) 
							{
								case State.PRE_RUN:
									amesdata.Profile_2.AddPreRun(sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_2.AddCollection(sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_2.AddPostRun(sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS3:
							switch (state) 
							{
								case State.PRE_RUN:
									amesdata.Profile_3.AddPreRun(sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_3.AddCollection(sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_3.AddPostRun(sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS4:
							switch (state) 
							{
								case State.PRE_RUN:
									amesdata.Profile_4.AddPreRun(sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_4.AddCollection(sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_4.AddPostRun(sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS5:
							switch (state) 
							{
								case State.PRE_RUN:
									amesdata.Profile_5.AddPreRun(sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_5.AddCollection(sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_5.AddPostRun(sample.Value);
									break;
							}
							break;
						// Each GPS part overwrites the same slot of gpspacket, so only the latest
						// of each part is held.
						case DefaultSamples.Gps1:
							gpspacket.GPS1 = sample.Data;
							break;
						case DefaultSamples.Gps2:
							gpspacket.GPS2 = sample.Data;
							break;
						case DefaultSamples.Gps3:
							gpspacket.GPS3 = sample.Data;
							break;
						case DefaultSamples.Gps4:
							gpspacket.GPS4 = sample.Data;
							break;
						default:
							break;
					}
				}
			}
			catch (Exception)
			{
				
			}
			// Closing the BinaryReader also closes the underlying stream opened by the
			// StreamReader.
			br.Close();
		}							
	}
}
