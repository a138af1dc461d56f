/*
 * Holds the default sample rate, returned when no profile supplies one.
 */
using System.Xml.Serialization;
using FenveDor;

namespace FenveDor
{
	public static class SampleRate
	{
		public static double Standard = 0.25;
	}
}
