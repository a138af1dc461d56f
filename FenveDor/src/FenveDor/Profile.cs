using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Analysis;
using FenveDor.Analysis;
using SpectralFilters;

namespace FenveDor
{
	/// <summary>
	/// One sensor's profile: its settings, kept in the run header, and its
	/// pre-run, collection and post-run elevations (inches), kept in the run's data.
	/// </summary>
	public class Profile
	{
		#region Golden Car (ASTM E1926)
		/// <summary>
		/// Quarter-car reference parameters: spring rates, damping and unsprung mass ratio, each
		/// per unit sprung mass.
		/// </summary>
		private const double K1 = 653.0;
		private const double K2 = 63.3;
		private const double MU = 0.15;
		private const double C = 6.0;
		/// <summary>
		/// 80 km/h = 22.22 m/s.
		/// </summary>
		private const double IRI_SPEED = 80.0 / 3.6;		// m/s
		private const double IRI_BASE = 0.25;				// m, moving average base
		private const double IRI_START = 11.0;				// m, initial slope length
		private const double INCHES_PER_MILE = 63360.0;
		#endregion

		private SampleDescript _identifier = new SampleDescript();
		private string _label = "";
		private double _sampleRate = FenveDor.SampleRate.Standard;
		private double _analogFilter;
		private int _antiAliasing;
		private double _prePostRun;
		private double _horizontalCalibrationFactor;
		private AnalysisDirection _analysisDir;

		private List<double> _preRun = new List<double>();
		private List<double> _collection = new List<double>();
		private List<double> _postRun = new List<double>();

		[XmlElement("Identifier")]
		public SampleDescript Identifier
		{
			get { return _identifier; }
			set { _identifier = value; }
		}

		[XmlElement("Label")]
		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		/// <summary>
		/// Feet between samples.
		/// </summary>
		[XmlElement("SampleRate")]
		public double SampleRate
		{
			get { return _sampleRate; }
			set { _sampleRate = value; }
		}

		/// <summary>
		/// Cutoff of the analog high-pass filter in Hz.
		/// </summary>
		[XmlElement("AnalogFilter")]
		public double AnalogFilter
		{
			get { return _analogFilter; }
			set { _analogFilter = value; }
		}

		[XmlElement("AntiAliasing")]
		public int AntiAliasing
		{
			get { return _antiAliasing; }
			set { _antiAliasing = value; }
		}

		[XmlElement("PrePostRun")]
		public double PrePostRun
		{
			get { return _prePostRun; }
			set { _prePostRun = value; }
		}

		[XmlElement("HorizontalCalibrationFactor")]
		public double HorizontalCalibrationFactor
		{
			get { return _horizontalCalibrationFactor; }
			set { _horizontalCalibrationFactor = value; }
		}

		[XmlElement("AnalysisDirection")]
		public AnalysisDirection AnalysisDir
		{
			get { return _analysisDir; }
			set { _analysisDir = value; }
		}

		[XmlIgnore]
		public double[] PreRunData
		{
			// Getters return copies, so edits to the array reach the profile only through the
			// setter.
			get { return _preRun.ToArray(); }
			set { _preRun = new List<double>(value); }
		}

		[XmlIgnore]
		public double[] CollectionData
		{
			get { return _collection.ToArray(); }
			set { _collection = new List<double>(value); }
		}

		[XmlIgnore]
		public double[] PostRunData
		{
			get { return _postRun.ToArray(); }
			set { _postRun = new List<double>(value); }
		}

		public void AddPreRun(double value)
		{ _preRun.Add(value); }

		public void AddCollection(double value)
		{ _collection.Add(value); }

		public void AddPostRun(double value)
		{ _postRun.Add(value); }

		[XmlIgnore]
		public double[] CollectionLocations
		{
			get { return Locations(_collection.Count); }
		}

		/// <summary>
		/// Location of the last collection sample.
		/// </summary>
		[XmlIgnore]
		public double CollectionFeet
		{
			// With no samples this gives -SampleRate.
			get { return (_collection.Count - 1) * _sampleRate; }
		}

		/// <summary>
		/// Feet between samples.
		/// </summary>
		[XmlIgnore]
		public double SampleSpacing
		{
			get { return _sampleRate; }
		}

		public double[] InterpolatePreRun(double step)
		{ return Interpolate(_preRun, step); }

		public double[] InterpolateCollection(double step)
		{ return Interpolate(_collection, step); }

		public double[] InterpolatePostRun(double step)
		{ return Interpolate(_postRun, step); }

		private double[] Locations(int count)
		{
			double[] locations = new double[count];
			for (int i = 0; i < count; i++)
				locations[i] = i * _sampleRate;
			return locations;
		}

		/// <summary>
		/// Values at 0, step, 2 step ... up to the last sample; a step of 0 or less is the native spacing.
		/// </summary>
		private double[] Interpolate(List<double> data, double step)
		{
			if (data.Count == 0)
				return new double[0];
			if (step <= 0)
				step = _sampleRate;

			// The spline is clamped, so a step past the last sample repeats its value.
			CubicSpline spline = new CubicSpline(Locations(data.Count), data.ToArray(), false);
			// Example: 101 samples 0.25 ft apart at a 1 ft step give 25 / 1 + 1 = 26 values. A
			// partial last step is dropped.
			double[] result = new double[(int)((data.Count - 1) * _sampleRate / step) + 1];
			for (int i = 0; i < result.Length; i++)
				result[i] = spline.interpolate(i * step);
			return result;
		}

		/// <summary>
		/// International Roughness Index of the collection data in in/mi, by the
		/// quarter-car (Golden Car) at 80 km/h over 250 mm averaged slopes.
		/// </summary>
		[XmlIgnore]
		public double IRI
		{
			get
			{
				int n = _collection.Count;
				// Sample spacing in metres, because the quarter-car constants are metric.
				double dx = _sampleRate * Conversions.FEET_TO_METERS;
				if (n < 2 || dx <= 0)
					return 0;

				// Samples per 250 mm base, at least 1. For example, 0.25 ft = 0.0762 m gives
				// round(3.28) = 3.
				int ibase = Math.Max(1, (int)Math.Round(IRI_BASE / dx));
				if (n <= ibase)
					return 0;
				// Base length in inches, so the elevation change over it, also in inches, gives a
				// unitless slope.
				double baseInches = ibase * _sampleRate * 12.0;

				double[,] st;
				double[] pr;
				// dt is the time to travel one sample at 80 km/h: 0.0762 / 22.22 = 0.00343 s.
				TransitionMatrices(dx / IRI_SPEED, out st, out pr);

				// Start from the slope over the first 11 m
				int k = Math.Min((int)Math.Round(IRI_START / dx), n - 1);
				double start = (_collection[k] - _collection[0]) / (k * _sampleRate * 12.0);
				// State is sprung and unsprung displacement and velocity, with both masses at the
				// start slope and at rest.
				double[] z = { start, 0, start, 0 };
				double[] next = new double[4];

				double sum = 0;
				// One step per base-length slope, n - ibase steps in all, which matches the
				// divisor below.
				for (int i = 0; i + ibase < n; i++)
				{
					double slope = (_collection[i + ibase] - _collection[i]) / baseInches;
					for (int r = 0; r < 4; r++)
						next[r] = st[r, 0] * z[0] + st[r, 1] * z[1] + st[r, 2] * z[2] + st[r, 3] * z[3] + pr[r] * slope;
					Array.Copy(next, z, 4);
					// Rectified relative motion of the two masses.
					sum += Math.Abs(z[0] - z[2]);
				}
				// Mean slope in in/in times 63360 in/mi. A mean of 0.001 gives 63.36 in/mi.
				return sum / (n - ibase) * INCHES_PER_MILE;
			}
		}

		/// <summary>
		/// Discrete quarter-car: z(i+1) = st z(i) + pr slope, from exp of the
		/// augmented matrix [A B; 0 0] dt by scaling and squaring.
		/// </summary>
		private static void TransitionMatrices(double dt, out double[,] st, out double[] pr)
		{
			// Rows 0 to 3 hold A, and column 4 holds B, the input on the unsprung mass. Row 4
			// stays 0 so that the exponential also yields the input response.
			double[,] m = new double[5, 5];
			m[0, 1] = 1;
			m[1, 0] = -K2; m[1, 1] = -C; m[1, 2] = K2; m[1, 3] = C;
			m[2, 3] = 1;
			m[3, 0] = K2 / MU; m[3, 1] = C / MU; m[3, 2] = -(K1 + K2) / MU; m[3, 3] = -C / MU;
			m[3, 4] = K1 / MU;

			int squarings = 0;
			double scale = dt;
			// Halve the step until scale times this bound on m is at most 0.5, so that 20 Taylor
			// terms converge. At dt = 0.00343 s the product is 16.65, which needs 6 halvings; each
			// is undone by one squaring below.
			while (scale * (K1 + K2 + 2 * C) / MU > 0.5)
			{
				scale /= 2;
				squarings++;
			}

			double[,] e = Identity(5);
			double[,] term = Identity(5);
			for (int k = 1; k <= 20; k++)
			{
				term = Multiply(term, m);
				for (int i = 0; i < 5; i++)
					for (int j = 0; j < 5; j++)
					{
						// term becomes (m * scale)^k / k!.
						term[i, j] *= scale / k;
						e[i, j] += term[i, j];
					}
			}
			for (int s = 0; s < squarings; s++)
				e = Multiply(e, e);

			// The top-left 4x4 block is the state transition, and rows 0 to 3 of column 4 are the
			// input response.
			st = new double[4, 4];
			pr = new double[4];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
					st[i, j] = e[i, j];
				pr[i] = e[i, 4];
			}
		}

		private static double[,] Identity(int n)
		{
			double[,] result = new double[n, n];
			for (int i = 0; i < n; i++)
				result[i, i] = 1;
			return result;
		}

		private static double[,] Multiply(double[,] a, double[,] b)
		{
			int n = a.GetLength(0);
			double[,] result = new double[n, n];
			for (int i = 0; i < n; i++)
				for (int j = 0; j < n; j++)
					for (int k = 0; k < n; k++)
						result[i, j] += a[i, k] * b[k, j];
			return result;
		}

		/// <summary>
		/// Cancels the phase lag of the analog high-pass filter; speed in mph.
		/// </summary>
		public void ReverseFilterData(double speed)
		{
			// A zero speed or cutoff would divide by zero in the filter, so the data is left
			// unchanged.
			if (speed <= 0 || _analogFilter <= 0)
				return;
			// mph to ft/s: 30 mph * 5280 / 3600 = 44 ft/s.
			CollectionData = HighPassFilter.Reverse(CollectionData, _analogFilter, speed * Conversions.MILES_TO_FEET / 3600.0, _sampleRate);
		}
	}
}
