namespace FenveDor.Analysis
{
	/// <summary>
	/// Unit conversion factors used by the run header and the LDF header.
	/// </summary>
	public static class Conversions
	{
		public const double FEET_TO_METERS = 0.3048;
		/// <summary>
		/// Each inverse is derived from its forward factor, so changing a forward factor keeps the
		/// pair consistent.
		/// </summary>
		public const double METERS_TO_FEET = 1.0 / FEET_TO_METERS;
		public const double FEET_TO_KILOMETERS = FEET_TO_METERS / 1000.0;
		public const double KILOMETERS_TO_FEET = 1.0 / FEET_TO_KILOMETERS;
		public const double MILES_TO_FEET = 5280.0;
		public const double FEET_TO_MILES = 1.0 / MILES_TO_FEET;
		/// <summary>
		/// Equals MILES_TO_FEET * FEET_TO_KILOMETERS: 5280 * 0.0003048 = 1.609344.
		/// </summary>
		public const double MPH_TO_KPH = 1.609344;
		public const double KPH_TO_MPH = 1.0 / MPH_TO_KPH;
	}
}
