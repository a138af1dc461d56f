using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace FileFormats
{
    #region Standard Enums
    /// <summary>
    /// Possible choices for the FileView class when loading profiles.
    /// </summary>
    public enum FILE_VIEW_SETTINGS
    {
        /// <summary>
        /// If a profile is already loaded, it will get all profile 
        /// graphs that are loaded in the existing FileView.
        /// </summary>
        OneWindowForAllPlots,
        /// <summary>
        /// If a profile is already, it will work like normal and 
        /// load in a new FileView window for the plots.
        /// </summary>
        OneWindowPerPlot
    }

    /// <summary>
    /// Printer types available in the engine.
    /// </summary>
    public enum PrinterTypes
    {
        /// <summary>
        /// The default type of printer when testing the Beta
        /// evaluation of the software.
        /// </summary>
        BG_416,
        /// <summary>
        /// These members take implicit values counting up from BG_416 at zero. Inserting or
        /// reordering one shifts the number of every later member.
        /// </summary>
        Printex_420,
        Printex_422,
        IBM_ProPrinter_8Pin,
        IBM_ProPrinter_24Pin,
        Epson_LQ570_8Pin,
        Epson_LQ570_24Pin
    }

    /// <summary>
    /// Printer communication ports available on the 5500 and 6500
    /// </summary>
    public enum PrinterPorts
    {
        /// <summary>
        /// Serial is zero, so an unset PrinterPorts field reads as Serial.
        /// </summary>
        Serial,
        LPT1,
        LPT2,
        Wireless_To_Case,
        Wireless_To_Print_Server
    }

    /// <summary>
    /// Where to Communicate with the Profiler.
    /// Primary Usage inside of SerialPort and Initialize for Profilers
    /// </summary>
    public enum CommunicationsPort
    {
        /// <summary>
        /// Serial_Standard is zero and is what an unassigned field of this type holds.
        /// </summary>
        Serial_Standard,
        Ethernet_Standard
    }

    /// <summary>
    /// State of the Profiler as far as getting data goes.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// START is zero and the members count up in run order. Any comparison by value relies on
        /// this sequence.
        /// </summary>
        START,
        PRE_RUN,
        COLLECTION,
        POST_RUN,
        STOP
    }

    /// <summary>
    /// Is the profiler set to metric or English?
    /// </summary>
    public enum SetupUnits
    {
        /// <summary>
        /// English is zero, so default(SetupUnits) is English.
        /// </summary>
        English,
        Metric
    }

    /// <summary>
    /// Structure that is used to export files in general.
    /// </summary>
    /// <remarks>
    /// Please remember that we are working with an Equal space system.  If you are using a BMI and 
    /// exporting the data as a text file, it will not be Equal space!
    /// </remarks>
    public struct FILE_EXPORT_SETTINGS
    {
        /// <summary>
        /// Use Native files to export.
        /// </summary>
        public bool UseNative;
        /// <summary>
        /// At any given path, how often do we want to go? (In [1/ft])
        /// </summary>
        public double SamplesPerFoot;
    }
    #endregion
}
