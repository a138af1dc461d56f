namespace FileFormats.ADF
{
    public class Repair
    {
        public static void Repackage(string path)
        {
        }
    }
}
