using System;

namespace Analysis
{
	/// <summary>
	/// Natural cubic spline through a set of points whose x values ascend.
	/// </summary>
	public class CubicSpline
	{
		private double[] _x;
		private double[] _y;
		private double[] _m;	// second derivatives at the points
		private bool _extrapolate;

		/// <param name="x">Ascending locations.</param>
		/// <param name="y">Values at those locations.</param>
		/// <param name="extrapolate">When false, a location outside the points is taken at the nearest end.</param>
		public CubicSpline(double[] x, double[] y, bool extrapolate)
		{
			// Extra entries in the longer array are ignored. x must strictly ascend, because equal
			// neighbours give an interval width of 0.
			int n = Math.Min(x.Length, y.Length);
			_x = new double[n];
			_y = new double[n];
			Array.Copy(x, _x, n);
			Array.Copy(y, _y, n);
			_m = new double[n];
			_extrapolate = extrapolate;

			// With 1 or 2 points every second derivative stays 0, so two points give a straight
			// line.
			if (n < 3)
				return;

			// Tridiagonal system for the inner second derivatives (natural ends: m = 0)
			double[] c = new double[n];
			double[] d = new double[n];
			// Forward sweep of the tridiagonal solve. c[0] and d[0] stay 0, which is the natural
			// end condition.
			for (int i = 1; i < n - 1; i++)
			{
				double h0 = _x[i] - _x[i - 1];
				double h1 = _x[i + 1] - _x[i];
				double b = 2.0 * (h0 + h1);
				double r = 6.0 * ((_y[i + 1] - _y[i]) / h1 - (_y[i] - _y[i - 1]) / h0);
				double w = b - h0 * c[i - 1];
				c[i] = h1 / w;
				d[i] = (r - h0 * d[i - 1]) / w;
			}
			// Back substitution. _m[n - 1] stays 0 as the other natural end.
			for (int i = n - 2; i > 0; i--)
				_m[i] = d[i] - c[i] * _m[i + 1];
		}

		public double interpolate(double x)
		{
			int n = _x.Length;
			if (n == 0)
				return 0;
			if (n == 1)
				return _y[0];
			if (!_extrapolate)
				x = Math.Max(_x[0], Math.Min(_x[n - 1], x));

			// Find the interval [lo, lo + 1] holding x
			int lo = 0;
			int hi = n - 1;
			// The binary search needs ascending x. When extrapolating, an x beyond an end uses
			// that end interval's cubic.
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (_x[mid] > x)
					hi = mid;
				else
					lo = mid;
			}

			double h = _x[hi] - _x[lo];
			// a and t weight the left and right points and sum to 1.
			double a = (_x[hi] - x) / h;
			double t = (x - _x[lo]) / h;
			return a * _y[lo] + t * _y[hi] + ((a * a * a - a) * _m[lo] + (t * t * t - t) * _m[hi]) * h * h / 6.0;
		}
	}
}
