/*
 * Collects doubles and caches their minimum and maximum lazily: Add and clear mark the cache
 * dirty, and the Min, Max and Interval getters recompute it only when needed. Normalize rescales
 * the values against another series.
 */
using System.Collections.Generic;
using System.Linq;

namespace ORV.OResultData
{
	public class ValueSeria
	{
		private List<double> _original_values = new List<double>();
		private double _min = double.NaN;
		private double _max = double.NaN;

		private bool _dirty = true;

		public double[] Values { get { return _original_values.ToArray(); } }

		public void clear()
		{
			_original_values.Clear();
			_dirty = true;
			
			_min = double.NaN;
			_max = double.NaN;
		}

		public void Add(double val)
		{
			_original_values.Add(val);
			_dirty = true;
		}

		public double Min { get { update(); return _min; } }
		public double Max {get { update(); return _max;}}
		/// <summary>
		/// A flat series, or an empty one (NaN compares false), reports 100.0, so Interval is never
		/// zero.
		/// </summary>
		public double Interval { get{ update(); return (_max > _min) ? _max-_min : 100.0; } }
		public int Length { get { return _original_values.Count; } }

		/// <summary>
		/// An empty series skips the scan and keeps NaN from construction or clear.
		/// </summary>
		private void update()
		{
			if (_original_values.Count > 0 && _dirty)
			{
				_min = _original_values.Min();
				_max = _original_values.Max();
				_dirty = false;
			}
		}

		/// <summary>
		/// Takes off this series' minimum, scales by the ratio of intervals, then adds the active
		/// series' minimum. For example, with this series 0..10 and the active series 5..25, sub is 0
		/// and multi is 20/10 = 2, so 0 becomes 5 and 10 becomes 25.
		/// </summary>
		public double[] Normalize(ValueSeria activeSeria)
		{
			var sub = Min;
			var multi = activeSeria.Interval / Interval;

			var res = new double[_original_values.Count];
			for (int i = 0; i < res.Length; i++)
			{
				res[i] = (_original_values[i] - sub) * multi + activeSeria.Min;
			}

			return res;
		}
	}
}
