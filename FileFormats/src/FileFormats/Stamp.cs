using System;

namespace FileFormats
{
	/// <summary>
	/// A single calibration record: when it happened and a note about it
	/// </summary>
	public class Stamp
	{
		public DateTime Update = DateTime.MinValue;
		/// <summary>
		/// Starts empty rather than null, so it can be read before being assigned.
		/// </summary>
		public string Message = "";

		public Stamp()
		{
		}
	}
}
