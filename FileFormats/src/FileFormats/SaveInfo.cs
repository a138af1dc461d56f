/*
 * Plain settings holder with public defaults: a name prefix, a suffix kind, an increment, a
 * counter and the last path.
 */
using System;
using System.Xml.Serialization;
using FenveDor;

namespace FileFormats
{
	public class SaveInfo
	{
		public string Prefix = "filename";
		public SuffixType Suffix = SuffixType.Number;
		public int Incr = 1;
		public int Count;
		public string LastPath = "C:\\";

		public SaveInfo()
		{
		}
	}
}
