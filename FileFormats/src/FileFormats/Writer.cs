/*
 * Records one run as it is collected: samples go straight to a .dat file and textures to a .txr
 * file beside FilePath. Profiles, speeds and events build up in the RaltalinData. Setting State to
 * COLLECTION or POST_RUN writes StartRun or EndOfRun markers. STOP closes the files, writes
 * header, events and checksum files, and packs all five into a tar at FilePath itself.
 */
using System;
using System.IO;

using FenveDor;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;

namespace FileFormats
{
	/// <summary>
	/// This object is responsible for writing an raltalin data file.
	/// </summary>
	public class Writer
	{
		#region Properties
		private RaltalinData _raltalinData;
		/// <summary>
		/// Starts at START; samples arriving in START or STOP are written to the data file but not
		/// added to any profile.
		/// </summary>
		private State _state;

		private String _headerPath;
		private String _dataPath;
		private String _texturePath;
		private String _eventsPath;
		private String _keyPath;

		private FileStream _dataStream;
		private BinaryWriter _dataWriter;

		private FileStream _textureStream;
		private BinaryWriter _textureWriter;

        public Writer(RaltalinData amesdata)
		{
			_raltalinData = amesdata;
			
			_headerPath = _raltalinData.FilePath + ".hdr";
			_dataPath = _raltalinData.FilePath + ".dat";
			_texturePath = _raltalinData.FilePath + ".txr";
            _eventsPath = _raltalinData.FilePath + ".evt";
            _keyPath = _raltalinData.FilePath + ".chk";

			// FileMode.Create truncates any .dat or .txr already at these paths.
			_dataStream = new FileStream(_dataPath, FileMode.Create);
			_dataWriter = new BinaryWriter(_dataStream);

			_textureStream = new FileStream(_texturePath, FileMode.Create);
			_textureWriter = new BinaryWriter(_textureStream);

			_state = State.START;
		}

		/// <summary>
		/// Closing each BinaryWriter also closes its file; the header, events and archive come only
		/// from setting State to STOP.
		/// </summary>
		public void Dispose()
		{
			try
			{
				_dataWriter.Close();
				_textureWriter.Close();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				
			}
		}

		public RaltalinData Data
		{
			get { return _raltalinData; }
		}

		public State State
		{
			get { return _state; }
			set
			{
				// Setting the current state again does nothing, so each marker is written once per
				// change.
				if (_state != value)
				switch (value)
				{
					case State.START:
						break;
					case State.PRE_RUN:
						break;
					case State.COLLECTION:
						// ParseData switches its routing on these marker identifiers when the file
						// is read back.
						WriteSample(new Sample(DefaultSamples.System.StartRun, BitConverter.GetBytes(Int32.MaxValue)));
						break;
					case State.POST_RUN:
						WriteSample(new Sample(DefaultSamples.System.EndOfRun, BitConverter.GetBytes(Int32.MaxValue)));
						break;
					case State.STOP:
						try
						{
							// Closed first so the data and texture files are complete before they
							// are checksummed and archived.
							_dataWriter.Close();
							_textureWriter.Close();
							
							if (_raltalinData.AnalysisDir == AnalysisDirection.Forward)
							{
		                        // Bounds are truncated to whole units: BeginningReference 100 and
		                        // Distance 250.7 give a forward run start 100 and end 350, and a
		                        // reverse run start 350 and end 100.
		                        _raltalinData.AnalysisStart = (int)_raltalinData.BeginningReference;
		                        _raltalinData.AnalysisEnd = (int)(_raltalinData.BeginningReference + _raltalinData.Distance);
                            }
                            else
                            {
                            	_raltalinData.AnalysisEnd = (int) _raltalinData.BeginningReference;
		                        _raltalinData.AnalysisStart = (int)(_raltalinData.BeginningReference + _raltalinData.Distance);
                            }

							// serialize our goods
							try 
							{
            					_raltalinData.Serialize(_headerPath);
	    						_raltalinData.Events.Serialize(_eventsPath);
							}
							catch (Exception) { throw; }


							// compress files
                            String[] sFiles = { _headerPath, _dataPath, _texturePath, _eventsPath, _keyPath };

	                        // A CRC that can't be computed is stored as 0, so the key file is
	                        // still written; the texture file is not checksummed.
	                        FenveDor.IntegrityCheck ic = new IntegrityCheck();
                            try
                            {
                                ic.Header = Crc32.GetChecksum(_headerPath);
                            }
                            catch
                            {
                                ic.Header = 0;
                            }

                            try
                            {
                                ic.Data = Crc32.GetChecksum(_dataPath);
                            }
                            catch
                            {
                                ic.Data = 0;
                            }

                            try
                            {
                                ic.Events = Crc32.GetChecksum(_eventsPath);
                            }
                            catch
                            {
                                ic.Events = 0;
                            }

                            try
                            {
                                ic.Serialize(_keyPath);
                            }
                            catch (Exception) { }
	                                                            
							// The header stays first in sFiles because UnPack replaces its data
							// object on reading the .hdr entry; the loop below also removes files
							// Archive failed to store.
							Package.Archive(_raltalinData.FilePath, sFiles);
                            
							// delete media
							foreach (String sFile in sFiles)
							{
		                    	try{ new FileInfo(sFile).Delete(); }
								catch(Exception) { }
		                    }
	                    }
						catch (Exception ex02) 
						{
							// A failure in any STOP step is only logged, and _state still becomes
							// STOP.
							Console.Error.WriteLine(ex02);
						}
						break;
				}

				_state = value;
			}
		}
		#endregion

		public void AddSamples(Sample[] aSamples)
		{
			foreach (Sample s in aSamples)
				AddSample(s);
		}
		
		/// <summary>
		/// Each listed identifier is written to the data file first, then added to the in-memory
		/// data; any other identifier is dropped unwritten.
		/// </summary>
		public void AddSample(Sample aSample)
		{
			switch (aSample.Identifier)
			{
				case DefaultSamples.Velocity:
					WriteSample(aSample);
					_raltalinData.Speeds.AddSpeed(_raltalinData.Distance, aSample.Value);
					break;
				case DefaultSamples.ODS1:
					WriteSample(aSample);
					// A null slot still gets the sample in the file, just not in memory.
					if (Data.Profiles[0] != null)
						switch (_state)
						{
							case State.PRE_RUN:
								Data.Profiles[0].AddPreRun(aSample.Value);
								break;
							case State.COLLECTION:
								Data.Profiles[0].AddCollection(aSample.Value);
								break;
							case State.POST_RUN:
								Data.Profiles[0].AddPostRun(aSample.Value);
								break;
						}
					break;
				case DefaultSamples.ODS2:
					WriteSample(aSample);
					if (Data.Profiles[1] != null)
						switch (_state)
						{
							case State.PRE_RUN:
								Data.Profiles[1].AddPreRun(aSample.Value);
								break;
							case State.COLLECTION:
								Data.Profiles[1].AddCollection(aSample.Value);
								break;
							case State.POST_RUN:
								Data.Profiles[1].AddPostRun(aSample.Value);
								break;
						}
					break;
				case DefaultSamples.ODS3:
					WriteSample(aSample);
					if (Data.Profiles[2] != null)
						switch (_state)
						{
							case State.PRE_RUN:
								Data.Profiles[2].AddPreRun(aSample.Value);
								break;
							case State.COLLECTION:
								Data.Profiles[2].AddCollection(aSample.Value);
								break;
							case State.POST_RUN:
								Data.Profiles[2].AddPostRun(aSample.Value);
								break;
						}
					break;
				case DefaultSamples.ODS4:
					WriteSample(aSample);
					if (Data.Profiles[3] != null)
						switch (_state)
						{
							case State.PRE_RUN:
								Data.Profiles[3].AddPreRun(aSample.Value);
								break;
							case State.COLLECTION:
								Data.Profiles[3].AddCollection(aSample.Value);
								break;
							case State.POST_RUN:
								Data.Profiles[3].AddPostRun(aSample.Value);
								break;
						}
					break;
				case DefaultSamples.ODS5:
					WriteSample(aSample);
					if (Data.Profiles[4] != null)
						switch (_state)
						{
							case State.PRE_RUN:
								Data.Profiles[4].AddPreRun(aSample.Value);
								break;
							case State.COLLECTION:
								Data.Profiles[4].AddCollection(aSample.Value);
								break;
							case State.POST_RUN:
								Data.Profiles[4].AddPostRun(aSample.Value);
								break;
						}
					break;
                case DefaultSamples.Events.DeckEdge:
                case DefaultSamples.Events.JointNot1:
                case DefaultSamples.Events.JointValid1:
                    WriteSample(aSample);
                    // All three event kinds are stored with their identifier at the current
                    // Distance.
                    _raltalinData.Events.AddEvent(_raltalinData.Distance, aSample.Identifier);
                    break;
			}
		}

		public void AddTexture(ushort texture) 
		{
			// BinaryWriter writes the ushort as 2 bytes, low byte first.
			_textureWriter.Write(texture);
		}
		
		public void AddTexture(byte[] texture) 
		{
			try
			{
				System.Threading.Thread.BeginCriticalRegion();
				// A 4098-byte buffer is cut to its first 4096 bytes; any other length is written
				// whole, and write errors are swallowed.
				_textureWriter.Write(texture, 0, texture.Length == 4098 ? 4096 : texture.Length);
				System.Threading.Thread.EndCriticalRegion();
			}
			catch (Exception) 
			{
			}
		}
		
		private void WriteSample(Sample sample)
		{
			// Errors are ignored, including writes after STOP has closed the writer, so a lost
			// sample raises nothing.
			try { _dataWriter.Write(sample.FiveByteFormat); }
			catch (Exception) { }
		}

		/// <summary>
		/// Closes both writers so their files are flushed, then stores each given file in a tar at
		/// FilePath. Unlike Package.Archive it keeps the names CreateEntryFromFile derives, leaves
		/// the sources in place and skips files that fail.
		/// </summary>
		public void Create(string[] files)
		{
			FileStream fs = new FileStream(_raltalinData.FilePath, FileMode.Create);

            TarArchive tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(fs);

            System.Threading.Thread.BeginCriticalRegion();
            System.GC.Collect();
            
            try { _dataWriter.Close(); }
            catch { }
            try { _textureWriter.Close(); }
            catch { }

            foreach (String f in files)
            {
                try
                {
                    TarEntry tarEntry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateEntryFromFile(f);
                    tarArchive.WriteEntry(tarEntry, false);
                }
                catch (Exception) { }
            }
            
            //If we don't close the output stream then a 512 block gets lost
            //during the write to disk phase.
            tarArchive.Close();

            System.Threading.Thread.EndCriticalRegion();
		}
	}
}
