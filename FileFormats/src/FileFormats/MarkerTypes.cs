/*
 * Holds marker type descriptions, where a description's list index is its numeric key. The list is
 * stored as XML in the common application data folder. Deserialize falls back to a built-in list
 * of eleven descriptions whenever reading fails. Serialize logs and rethrows errors.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace FileFormats
{
    public class MarkerTypes
    {
        private List<string> _descriptions = new List<string>();

        public string[] Descriptions
        {
            get
            {
                // Returns a copy, so changing the array does not change the stored list; the
                // setter also copies its input. XmlSerializer uses this property for both reading
                // and writing.
                return _descriptions.ToArray();
            }
            set
            {
                _descriptions = new List<string>(value);
            }
        }

        /// <summary>
        /// Linear search on exact, case-sensitive text. An unknown description returns 0, the same
        /// key as the first entry ("None" in the default list).
        /// </summary>
        public ushort GetKey(string description)
        {
            for (ushort i = 0; i < _descriptions.Count; i++)
                if (_descriptions[i] == description)
                    return i;
            return 0;
        }

        public void Serialize()
        {
            Serialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinMarkerTypes.xml");
        }

        public void Serialize(string aPath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MarkerTypes));
                // Overwrites any existing file and writes ASCII, so characters outside ASCII in
                // descriptions are not kept.
                TextWriter filestream = new StreamWriter(aPath, false, System.Text.Encoding.ASCII);
                serializer.Serialize(filestream, this);
                filestream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                throw;
            }
        }

        public static MarkerTypes Deserialize()
        {
            return Deserialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RaltalinMarkerTypes.xml");
        }

        public static MarkerTypes Deserialize(string aPath)
        {
            MarkerTypes markerlist = new MarkerTypes();
            try
            {
                // Any failure, such as a missing file or malformed XML, lands in the catch below.
                XmlSerializer deserializer = new XmlSerializer(typeof(MarkerTypes));
                using (TextReader filestream = new StreamReader(aPath))
                    markerlist = (MarkerTypes)deserializer.Deserialize(filestream);
            }
            catch
            {
                // The defaults are added to a new instance, so their order fixes the keys: "None"
                // is 0 and "Roller Marks" is 10.
                markerlist._descriptions.Add("None");
                markerlist._descriptions.Add("Intersection");
                markerlist._descriptions.Add("Culvert");
                markerlist._descriptions.Add("Access Hole");
                markerlist._descriptions.Add("Mile Marker");
                markerlist._descriptions.Add("Ref Marker");
                markerlist._descriptions.Add("Header");
                markerlist._descriptions.Add("End of Day");
                markerlist._descriptions.Add("Bridge ends");
                markerlist._descriptions.Add("RR Tracks");
                markerlist._descriptions.Add("Roller Marks");
            }

            return markerlist;
        }

        /// <summary>
        /// Writes the MarkerTypes to a comma-separated file.
        /// </summary>
        public void WriteCSV(string path)
        {
            // Each description is written followed by a comma, including the last, with no line
            // break. For example, ["None", "Culvert"] gives "None,Culvert,".
            StreamWriter sw = new StreamWriter(path);

            foreach (string description in this.Descriptions)
                sw.Write(description + ",");

            sw.Close();
        }
    }
}
