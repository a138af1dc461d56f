/*
 * Enumerations for profiler kinds, collection and analysis direction, event codes and length
 * units.
 */
using FenveDor;

namespace FenveDor
{
	public enum ProfilerType
	{
		Manual,
		Lightweight,
		Hybrid,
		HighSpeed,
		RealTime,
	}

	public enum CollectionDirection
	{
		Positive,
		Negative,
	}
	public enum AnalysisDirection
	{
		Forward,
		Reverse
	}

	public enum EventDefinition
	{
		NoEvent,
		Arrow,
		IgnoredData,
		SegmentKey,
		GPSMarker,
		TextureStart,
		/// <summary>
		/// These aliases reuse earlier values, so DeckEdge and MARKER both equal Arrow.
		/// </summary>
		NONE = NoEvent,
		MARKER = Arrow,
		SPEED = IgnoredData,
		DeckEdge = Arrow,
		JointValid1 = IgnoredData,
		JointNot1 = NoEvent,
	}

	public enum LinearUnits
	{
		Feet,
		Miles,
		Meters,
		Kilometers,
	}
}
