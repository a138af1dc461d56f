/*
 * Packs a run's files into a tar archive and reads such an archive back into a RaltalinData.
 * Archive stores each file under its bare name and deletes the source once stored. UnPack reads
 * each entry into memory and dispatches it by extension to the header, sample, texture and events
 * readers; other extensions such as .chk are read and ignored. ParseData walks 5-byte sample
 * records, using StartRun and EndOfRun markers to route each sensor reading to the pre-run,
 * collection or post-run part of its profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using FenveDor;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Tar;
using Packets.SevenByte;

namespace FileFormats
{
    class Package
    {
		public static void Archive(String path, String[] files)
		{
            FileStream fs = new FileStream(path, FileMode.Create);

            TarArchive tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(fs);
            
            foreach (String f in files)
            {
                try
                {
					TarEntry tarEntry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateEntryFromFile(f);
                    // Only the file name is kept, so the entry unpacks without its source
                    // directory.
                    tarEntry.Name = new FileInfo(f).Name;
                    tarArchive.WriteEntry(tarEntry, true);
                    
                    // The source is deleted only after WriteEntry succeeds; a failure shows a
                    // message box, leaves that file in place and goes on to the next one.
                    new FileInfo(f).Delete();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            //If we don't close the output stream then a 512 block gets lost
            //during the write to disk phase.
            tarArchive.Close();
		}

        public static RaltalinData UnPack(String path)
        {
            List<String> files = new List<String>();
        
            RaltalinData raltalinData = new RaltalinData();

            try
            {
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

                TarInputStream tarIn = new TarInputStream(fs);
                TarEntry tarEntry = new TarEntry(new TarHeader());
                do
                {
                    try
                    {
                        // Gets the next entry on the tar file
                        tarEntry = tarIn.GetNextEntry();
                        // Creates a Stream to hold the data for the entry
                        MemoryStream aStream = new MemoryStream();
                        // Writes the data to the Stream
                        tarIn.CopyEntryContents(aStream);
                        // Rewound so each reader sees the entry from its first byte.
                        aStream.Seek(0, SeekOrigin.Begin);

                        // A .hdr entry replaces raltalinData with a new object, dropping anything
                        // parsed from earlier entries, so the header must come first in the
                        // archive, as Writer lists it.
                        if (tarEntry.Name.EndsWith(".hdr"))
                            raltalinData = RaltalinData.Deserialize(aStream);

                        if (tarEntry.Name.EndsWith(".dat"))
                            ParseData(ref raltalinData, aStream);
                        
                        if (tarEntry.Name.EndsWith(".txr"))
                            raltalinData.Texture = new TextureData(ref raltalinData, aStream);

                        if (tarEntry.Name.EndsWith(".evt"))
                			raltalinData.Events = Events.Deserialize(aStream);

                        aStream.Close();
                    }
                    catch (Exception ex)
                    {
                    	// At the end of the archive GetNextEntry returns null and reading its Name
                    	// throws, which lands here and ends the loop. Any other failing entry
                    	// likewise stops reading, keeping what was already parsed.
                    	Console.WriteLine(ex);
                        break;
                    }
                }
                while (tarEntry != null);

                // Close failures are ignored so the parsed data is still returned.
                try { tarIn.Close(); }
                catch (Exception) { }

                try { fs.Close(); }
                catch (Exception) { }
            }
            catch (Exception)
            {
				throw;
            }

        	return raltalinData;
        }

    	
		/// <summary>
		/// The stream is read as back-to-back 5-byte records and a short final read stops parsing.
		/// Parsing starts in PRE_RUN, so readings before any StartRun marker count as pre-run.
		/// </summary>
		internal static void ParseData(ref RaltalinData amesdata, MemoryStream ms)
		{
			byte[] bytes = new byte[5];
			
			GPS Gps = new GPS();

			State dataState = State.PRE_RUN;

			// Any exception ends parsing silently, leaving the readings added so far.
			try
			{
				while (ms.Position < ms.Length)
				{
					if (ms.Read(bytes, 0, 5) < 5)
						break;
					
					Sample Sample = new Sample(bytes);
					
					// StartRun sets COLLECTION and EndOfRun sets POST_RUN; a later StartRun
					// switches routing back to COLLECTION.
					switch (Sample.Identifier)
					{
						case (byte)DefaultSamples.System.Identifiers.StartRun:
							dataState = State.COLLECTION;
							break;
						case (byte)DefaultSamples.System.Identifiers.EndOfRun:
							dataState = State.POST_RUN;
							break;
						case DefaultSamples.Velocity:
							// Speed is keyed by whatever Distance holds at this point.
							amesdata.Speeds.AddSpeed(amesdata.Distance, Sample.Value);
							break;
						case DefaultSamples.ODS1:
							switch (dataState)
							{
								case State.PRE_RUN:
									amesdata.Profile_1.AddPreRun(Sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_1.AddCollection(Sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_1.AddPostRun(Sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS2:
							switch (dataState)
							{
								case State.PRE_RUN:
									amesdata.Profile_2.AddPreRun(Sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_2.AddCollection(Sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_2.AddPostRun(Sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS3:
							switch (dataState)
							{
								case State.PRE_RUN:
									amesdata.Profile_3.AddPreRun(Sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_3.AddCollection(Sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_3.AddPostRun(Sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS4:
							switch (dataState)
							{
								case State.PRE_RUN:
									amesdata.Profile_4.AddPreRun(Sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_4.AddCollection(Sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_4.AddPostRun(Sample.Value);
									break;
							}
							break;
						case DefaultSamples.ODS5:
							switch (dataState)
							{
								case State.PRE_RUN:
									amesdata.Profile_5.AddPreRun(Sample.Value);
									break;
								case State.COLLECTION:
									amesdata.Profile_5.AddCollection(Sample.Value);
									break;
								case State.POST_RUN:
									amesdata.Profile_5.AddPostRun(Sample.Value);
									break;
							}
							break;
						case DefaultSamples.Gps1:
							Gps.GPS1 = Sample.Data;
							break;
						case DefaultSamples.Gps2:
							Gps.GPS2 = Sample.Data;
							break;
						case DefaultSamples.Gps3:
							Gps.GPS3 = Sample.Data;
							break;
						case DefaultSamples.Gps4:
							Gps.GPS4 = Sample.Data;
							break;
					}
				}
			}
			catch (Exception)
			{
				
			}
		}
    }
}
