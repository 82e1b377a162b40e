using System;

namespace CyvaRex.Data.Sensors
{
    /// <summary>
    /// A straight piece of a Scale: X is the value, Y the normalized voltage.
    /// </summary>
    [Serializable]
    public class LineSegment
    {
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;

        public LineSegment(double X1, double Y1, double X2, double Y2)
        {
            this.X1 = X1;
            this.Y1 = Y1;
            this.X2 = X2;
            this.Y2 = Y2;
        }

        /// <summary>
        /// The slope, normalized voltage per value.
        /// </summary>
        public double m
        {
            get { return (Y2 - Y1) / (X2 - X1); }
        }

        /// <summary>
        /// The value of the line at normalized voltage y, extrapolated past the ends.
        /// </summary>
        public double FindX(double y)
        {
            return X1 + (y - Y1) / m;
        }

        /// <summary>
        /// True when y lies between Y1 and Y2, ends included.
        /// </summary>
        public bool Bounds(double y)
        {
            return y >= Math.Min(Y1, Y2) && y <= Math.Max(Y1, Y2);
        }

        /// <summary>
        /// A new segment continuing the line from its end nearer to y as far as y, its points in
        /// the same order as this segment's.
        /// </summary>
        public LineSegment Extend(double y)
        {
            if (Math.Abs(y - Y1) <= Math.Abs(y - Y2)) return new LineSegment(FindX(y), y, X1, Y1);
            return new LineSegment(X2, Y2, FindX(y), y);
        }
    }
}
