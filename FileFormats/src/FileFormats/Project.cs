/*
 * Saves an array of runs as one UTF-8 XML file and loads it back, then refills each run's Profiles
 * by reading the file at its FilePath with RaltalinDataFile.Read.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using FenveDor;

namespace FileFormats
{
    public class Project
    {
        public static void Serialize(String path, RaltalinData[] amesdata)
        {
    		System.Xml.Serialization.XmlSerializer xmlSer = new
				System.Xml.Serialization.XmlSerializer(typeof(RaltalinData[]));

        	using (System.IO.TextWriter tw = new System.IO.StreamWriter(path, false, Encoding.UTF8))
        		xmlSer.Serialize(tw, amesdata);
        }
        public static RaltalinData[] Deserialize(string path)
		{
			RaltalinData[] dataArray = new RaltalinData[0];


			try
			{
				System.Xml.Serialization.XmlSerializer xmlSer = new
					System.Xml.Serialization.XmlSerializer(typeof(RaltalinData[]));

				using (System.IO.TextReader tr = new System.IO.StreamReader(path))
					dataArray = (RaltalinData[])xmlSer.Deserialize(tr);
			}
			catch (Exception) { }
			
			try
			{
				// Unreadable XML leaves an empty array; a failing reload stops refilling that run
				// and every later one, but the array is still returned.
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i].Profiles = RaltalinDataFile.Read(dataArray[i].FilePath).Profiles;
				}
			}
			catch (Exception) { }

			return dataArray;
		}
    }
}
