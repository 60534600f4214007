using CyreTo.Pinchot;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace SensorTester.Models.AutoAlignment
{
    /// <summary>
    /// A feature that can be fit to a line.
    /// </summary>
    public class LineFeature : IAlignmentFeature
    {
        /// <summary>
        /// X coordinate of one end.
        /// </summary>
        private readonly double x1;

        /// <summary>
        /// Y coordinate of one end.
        /// </summary>
        private readonly double y1;

        /// <summary>
        /// X coordinate of the other end.
        /// </summary>
        private readonly double x2;

        /// <summary>
        /// Y coordinate of the other end.
        /// </summary>
        private readonly double y2;

        /// <summary>
        /// The length of the segment squared.
        /// </summary>
        private readonly double lengthSquared;

        /// <summary>
        /// Constructs a line feature using the constructor values.
        /// </summary>
        /// <param name="x1"> The x coordinate of one end.</param>
        /// <param name="y1"> The y coordinate of one end.</param>
        /// <param name="x2"> The x coordinate of the other end.</param>
        /// <param name="y2"> The y coordinate of the other end.</param>
        public LineFeature(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            // This is cached for the distance tests. A zero-length segment gives 0, and
            // AlignmentError then always returns double.MaxValue.
            this.lengthSquared = (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
        }

        /// <summary>
        /// Constructs a line feature using a line containing values seperated by spaces.
        /// </summary>
        /// <param name="line"> A leading token followed by the coordinates x1, y1, x2 and y2, seperated by spaces.</param>
        public LineFeature(string line)
        {
            string[] tokens = Regex.Split(line, @"\s+").Where(x => !string.IsNullOrEmpty(x)).ToArray();

            // The first token is a label, and exactly five tokens are required.
            if (tokens.Length != 5)
            {
                throw new ArgumentException("failed to parse line \"" + line + "\". Not enough arguments.");
            }
            if (!double.TryParse(tokens[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x1))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[1] + "\".");
            }
            if (!double.TryParse(tokens[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y1))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[2] + "\".");
            }
            if (!double.TryParse(tokens[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x2))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[3] + "\".");
            }
            if (!double.TryParse(tokens[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y2))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[4] + "\".");
            }

            // Same cached value as in the other constructor; a zero-length segment makes every
            // point return double.MaxValue.
            this.lengthSquared = (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
        }

        /// <summary>
        /// The distance of the point to the line. If the point lies near the segment, it returns the distance to the line, otherwise it returns <see cref="double.MaxValue"/>.
        /// </summary>
        /// <param name="pt"> The point to check.</param>
        /// <returns> The distance to the line</returns>
        public double AlignmentError(Point2D pt)
        {
            // A point counts only if it is closer than one segment length to both ends. The
            // comparison is done on squares to avoid square roots, and the boundary itself is
            // excluded. Example for (0,0)-(10,0): (5,3) is accepted, (12,0) is not, and neither is
            // (5,9), since 25+81 exceeds 100.
            if ((x1 - pt.X) * (x1 - pt.X) + (y1 - pt.Y) * (y1 - pt.Y) < lengthSquared && (x2 - pt.X) * (x2 - pt.X) + (y2 - pt.Y) * (y2 - pt.Y) < lengthSquared)
            {
                // Inside that region the foot of the perpendicular lies on the segment, so the
                // line distance equals the segment distance.
                return PointLineDistance(x1, y1, x2, y2, pt.X, pt.Y);
            }

            // double.MaxValue marks a point outside the accepted region around this segment.
            return double.MaxValue;
        }

        /// <summary>
        /// A helper function that computes the distance from a point to a line.
        /// </summary>
        /// <param name="x1"> X coordinate of one end.</param>
        /// <param name="y1"> Y coordinate of one end.</param>
        /// <param name="x2"> X coordinate of the other end.</param>
        /// <param name="y2"> Y coordinate of the other end.</param>
        /// <param name="px"> X coordinate of the point</param>
        /// <param name="py"> Y coordinate of the point</param>
        /// <returns> The distance from the point to the line segment.</returns>
        private static double PointLineDistance(double x1, double y1, double x2, double y2, double px, double py)
        {
            // This moves the first end to the origin. The rest is Pythagoras: the squared distance
            // from the end minus the squared projection length. Example: ends (0,0),(10,0), point
            // (5,3) give dot 50, projection squared 25, 34-25=9, so distance 3. A zero-length
            // segment would divide by zero, but AlignmentError never calls this then.
            x2 -= x1; y2 -= y1;
            px -= x1; py -= y1;
            double dotprod = px * x2 + py * y2;
            double projlenSq = dotprod * dotprod / (x2 * x2 + y2 * y2);
            double distSq = px * px + py * py - projlenSq;
            // Rounding can make the difference slightly negative for points on the line. It is
            // clamped so Math.Sqrt does not return NaN.
            if (distSq < 0)
            {
                distSq = 0;
            }

            return Math.Sqrt(distSq);
        }

        /// <summary>
        /// Get the box that encloses this feature.
        /// </summary>
        /// <returns> Returns a <see cref="Rect"/> object that represents the extremes of this feature.</returns>
        public Rect GetBounds()
        {
            return new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        }

        /// <summary>
        /// Get an annotation that can be displayed on a plot.
        /// </summary>
        /// <returns> An <see cref="Annotation"/> that represents this feature.</returns>
        public Annotation ToAnnotation()
        {
            // Zero head length and width draw a plain segment with no arrowhead.
            return new ArrowAnnotation() { StartPoint = new DataPoint(x1, y1), EndPoint = new DataPoint(x2, y2), HeadLength = 0, HeadWidth = 0, StrokeThickness = 1, Color = OxyColors.Black };
        }
    }
}
