/*
 * Holds a job's header settings and saves them as XML with root element Header, by default Job.xml
 * in the current directory. XmlSerializer writes every public field, so each is part of the file
 * format. The initializers give the values of a fresh Job or of a file lacking that element.
 */
using System;
using System.Xml.Serialization;

namespace FileFormats
{   
    [XmlRoot("Header")]
    public class Job
    {
        public DateTime LastUpdate;
        public double BeginninReference;
        public FenveDor.LinearUnits Units;
        public FenveDor.CollectionDirection Direction;
        public double StopDistance;
        public bool StopDistanceEnable;
        public bool ODS1Bridge;
        public bool ODS2;
        public bool ODS2Bridge; 
        public bool GPS;
        public bool TextureOSD1;
        public bool TextureOSD2;
        public SaveInfo FileSettings = new SaveInfo();
        public string JobNumber = "0";
        public string Project = "";
        public string District = "";
        public string CountyNumber = "";
        public string DivisionNumber = "";
        public string ResidenceNumber = "";
        public string Lane = "";
        public double Speed = 45;
        public string Highway = "";
        public string Pavement = "";
        public string Route = "";
        public string LaneLocation = "";
        public string Pass = "0";
        public string Comments = "";
        public FenveDor.HeaderForm Form = FenveDor.HeaderForm.Northeast;
		public bool ODS1 = true;
        public bool SwitchPod = true;
        public bool AutoStart = true;

        public Job() { }

        public void Serialize()
        {
            Serialize(System.Environment.CurrentDirectory + "\\Job.xml");
        }

        public void Serialize(string aPath)
        {
            // Stamped on every save, so it records when the file was written.
            LastUpdate = DateTime.Now;

            System.Xml.Serialization.XmlSerializer xmlSer = new
                System.Xml.Serialization.XmlSerializer(typeof(Job));

            // Overwrites the file (append false) and writes ASCII, so non-ASCII characters in the
            // string fields are saved as '?'.
            System.IO.TextWriter tw = new System.IO.StreamWriter(aPath, false, System.Text.Encoding.ASCII);

            xmlSer.Serialize(tw, this);
            tw.Close();
        }

        public Job Deserialize()
        {
            return Deserialize(System.Environment.CurrentDirectory + "\\Job.xml");
        }

        /// <summary>
        /// Returns a new Job instead of filling this one; any failure, such as a missing file or
        /// bad XML, yields a Job with default values and no error.
        /// </summary>
        public Job Deserialize(string aPath)
        {
            Job job = new Job();

            try
            {
                System.Xml.Serialization.XmlSerializer xmlSer = new
                    System.Xml.Serialization.XmlSerializer(typeof(Job));

                using (System.IO.TextReader tr = new System.IO.StreamReader(aPath))
                    job = (Job)xmlSer.Deserialize(tr);
            }
            catch (System.Exception)
            {
            }

            return job;
        }
    }
}
