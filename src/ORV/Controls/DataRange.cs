/*
 * Tracks axis-aligned minimum and maximum values for x, y and z. resetMinMax sets every minimum to
 * double.MaxValue and every maximum to double.MinValue, so the first value given replaces both.
 * IsValid stays false until each axis has been updated.
 */
using System.Windows.Media.Media3D;

namespace ORV.Controls
{
    public class DataRange
    {
        protected double m_xMin;
        protected double m_xMax;
        protected double m_yMin;
        protected double m_yMax;
        protected double m_zMin;
        protected double m_zMax;

        public double xMin { get { return m_xMin; } }
        public double xMax { get { return m_xMax; } }
        public double yMin { get { return m_yMin; } }
        public double yMax { get { return m_yMax; } }
        public double zMin { get { return m_zMin; } }
        public double zMax { get { return m_zMax; } }
        public Point3D Center { get { return new Point3D((m_xMin+m_xMax)/2.0, (m_yMin+m_yMax)/2.0, (m_zMin+m_zMax)/2.0); } }

        /// <summary>
        /// Any axis still holding its reset value makes the range invalid. z changes only through
        /// update, so updateXYMinMax alone never makes a reset range valid.
        /// </summary>
        public bool IsValid {
            get {
                if(m_zMin == double.MaxValue) return false;
                if(m_zMax == double.MinValue) return false;
                if (m_xMin == double.MaxValue) return false;
                if(m_xMax == double.MinValue) return false;
                if(m_yMin == double.MaxValue) return false;
                if(m_yMax == double.MinValue) return false;
                return true;
            }
        }

        /// <summary>
        /// Never returns zero: a flat axis, such as xMin = xMax = 3, reports 1.
        /// </summary>
        public double XRange {
            get {
                double d = m_xMax-m_xMin;
                if(d == 0) return 1;
                return d;
            }
        }

        public double YRange {
            get {
                double d = m_yMax-m_yMin;
                if(d == 0) return 1;
                return d;
            }
        }

        public double ZRange {
            get {
                double d = m_zMax-m_zMin;
                // A flat z axis reports 2 rather than 1.
                if(d == 0) return 2;
                return d;
            }
        }

        protected void updateMinMax(double dval, ref double _min, ref double _max)
        {
            if (dval < _min)
                _min = dval;
            if (dval > _max)
                _max = dval;
        }

        public void updateXYMinMax(double x, double y)
        {
            updateMinMax(x, ref m_xMin, ref m_xMax);
            updateMinMax(y, ref m_yMin, ref m_yMax);
        }

         protected void resetMinMaxZ() {
            m_zMin = double.MaxValue;
            m_zMax = double.MinValue;
        }

        public void resetMinMax() {
            m_xMin = double.MaxValue;
            m_xMax = double.MinValue;
            m_yMin = double.MaxValue;
            m_yMax = double.MinValue;

            resetMinMaxZ();
        }

        /// <summary>
        /// Widens this range to include another one. Merging a freshly reset range changes nothing,
        /// because its minimums are MaxValue and its maximums MinValue.
        /// </summary>
        public void update(DataRange range) {
            if(m_xMin > range.xMin) m_xMin = range.xMin;
            if(m_yMin > range.yMin) m_yMin = range.yMin;
            if(m_zMin > range.zMin) m_zMin = range.zMin;
            if(m_xMax < range.xMax) m_xMax = range.xMax;
            if(m_yMax < range.yMax) m_yMax = range.yMax;
            if(m_zMax < range.zMax) m_zMax = range.zMax;
        }
    }
}
