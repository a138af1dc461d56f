using System;

namespace SpectralFilters
{
	/// <summary>
	/// First-order high-pass filter, the digital form of the profiler's analog filter.
	/// </summary>
	public static class HighPassFilter
	{
		/// <summary>
		/// Runs the filter over the data from the last sample to the first, which
		/// cancels the phase lag the analog filter gave the data going forward.
		/// </summary>
		/// <param name="data">Samples, one every <paramref name="spacing"/> feet.</param>
		/// <param name="cutoff">Cutoff of the analog filter in Hz.</param>
		/// <param name="speed">Speed the data was collected at in ft/s.</param>
		/// <param name="spacing">Feet between samples.</param>
		public static double[] Reverse(double[] data, double cutoff, double speed, double spacing)
		{
			double[] result = new double[data.Length];
			if (data.Length == 0)
				return result;

			// The temporal cutoff at this speed is a spatial one: a sample is spacing / speed seconds
			double rc = 1.0 / (2.0 * Math.PI * cutoff);
			// Example: a 0.1 Hz cutoff gives rc = 1.5915 s. At 44 ft/s with 1 ft spacing a sample
			// lasts 0.0227 s, so alpha = 0.986. Cutoff and speed must be non-zero.
			double alpha = rc / (rc + spacing / speed);

			int last = data.Length - 1;
			// The last sample seeds the backward pass.
			result[last] = data[last];
			for (int i = last - 1; i >= 0; i--)
				result[i] = alpha * (result[i + 1] + data[i] - data[i + 1]);
			return result;
		}
	}
}
