using CyreTo.Pinchot;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Globalization;
using System.Windows;
using System.Linq;
using System.Text.RegularExpressions;

namespace SensorTester.Models.AutoAlignment
{
    /// <summary>
    /// A feature that can be fit to a circle. 
    /// </summary>
    public class CircleFeature : IAlignmentFeature
    {
        /// <summary>
        /// The x coordinate of the center of the circle.
        /// </summary>
        private readonly double centerX;

        /// <summary>
        /// The Y coordinate of the center of the circle.
        /// </summary>
        private readonly double centerY;

        /// <summary>
        /// The radius of the feature.
        /// </summary>
        private readonly double radius;

        /// <summary>
        /// Constructs a circular feature using the constructor values.
        /// </summary>
        /// <param name="centerX"> The x coordinate of the center of the circle.</param>
        /// <param name="centerY"> The y coordinate of the center of the circle.</param>
        /// <param name="radius"> The radius of the circle.</param>
        public CircleFeature(double centerX, double centerY, double radius)
        {
            this.centerX = centerX;
            this.centerY = centerY;
            this.radius = radius;
        }

        /// <summary>
        /// Constructs a circular feature using a line containing values seperated by spaces.
        /// </summary>
        /// <param name="line"> A leading token followed by the center x, center y and radius, seperated by spaces.</param>
        public CircleFeature(string line)
        {
            // Splitting on runs of whitespace leaves empty tokens at the ends, and these are
            // dropped. The first token is a label and is not read. Exactly four tokens are
            // required, so extra values are rejected too.
            string[] tokens = Regex.Split(line, @"\s+").Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (tokens.Length != 4)
            {
                throw new ArgumentException("failed to parse line \"" + line + "\". Not enough arguments.");
            }

            // Numbers are read with the invariant culture, so a dot is the decimal separator on
            // every machine.
            if (!double.TryParse(tokens[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out centerX))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[1] + "\".");
            }
            if (!double.TryParse(tokens[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out centerY))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[2] + "\".");
            }
            if (!double.TryParse(tokens[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out radius))
            {
                throw new ArgumentException("failed to parse token \"" + tokens[3] + "\".");
            }
        }

        /// <summary>
        /// The signed distance of the point to the circle. It is positive outside of the circle and negative inside of it.
        /// </summary>
        /// <param name="pt"> The point to check.</param>
        /// <returns> The distance to the circle</returns>
        public double AlignmentError(Point2D pt)
        {
            // Example: center (0,0), radius 5 gives 0 for (3,4), 5 for (6,8) and -5 for (0,0).
            return Math.Sqrt((pt.X - centerX) * (pt.X - centerX) + (pt.Y - centerY) * (pt.Y - centerY)) - radius;
        }

        /// <summary>
        /// Get the box that encloses this feature.
        /// </summary>
        /// <returns> Returns a <see cref="Rect"/> object that represents the extremes of this feature.</returns>
        public Rect GetBounds()
        {
            // Left and top are floored and right and bottom rounded up to whole numbers, so the
            // box holds the whole circle. Example: center (10.5, 4), radius 2.3 gives
            // Rect(8, 1, 5, 6). Rect throws for a negative size, so a negative radius fails here.
            return new Rect((int)Math.Floor(centerX - radius), (int)Math.Floor(centerY - radius), (int)Math.Ceiling(centerX + radius) - (int)Math.Floor(centerX - radius), (int)Math.Ceiling(centerY + radius) - (int)Math.Floor(centerY - radius));
        }

        /// <summary>
        /// Get an <see cref="Annotation"/> that can be displayed on a plot.
        /// </summary>
        /// <returns> An <see cref="Annotation"/> object that represents this feature.</returns>
        public Annotation ToAnnotation()
        {
            // Width and Height are diameters, and an undefined fill draws only the outline.
            return new EllipseAnnotation() { X = centerX, Y = centerY, Width = 2.0 * radius, Height = 2.0 * radius, StrokeThickness = 1, Stroke = OxyColors.Black, Fill = OxyColors.Undefined };
        }
    }
}
