/*
 * Lists the two sensor engine kinds, analog and digital.
 */
using FenveDor;

namespace FenveDor
{
	public enum SensorEngine
	{
		Analog,
		Digital,
	}
}
