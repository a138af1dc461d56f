/*
 * Reads a data file with RaltalinDataFile.Read and passes the result straight back to
 * RaltalinDataFile.Update for the same path.
 */
namespace FileFormats.ADF
{
    public class Repair
    {
        public static void Repackage(string path)
        {
            RaltalinDataFile.Update(path, RaltalinDataFile.Read(path));
        }
    }
}
