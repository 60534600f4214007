using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyreTo.Pinchot;

namespace SensorTester.Models.AutoAlignment
{
    /// <summary>
    /// The features of an alignment target that profile points are fitted to.
    /// </summary>
    public class AlignmentFixture
    {
        public AlignmentFixture(IEnumerable<IAlignmentFeature> features)
        {
            Features = features.ToList();
        }

        /// <summary>The fixture's features.</summary>
        public IReadOnlyList<IAlignmentFeature> Features { get; }

        /// <summary>
        /// Scores points against their nearest feature: the root mean square of the distances of
        /// the points that lie near some feature, or double.MaxValue when none does.
        /// </summary>
        public double GetError(Point2D[] points)
        {
            var errors = points
                .Select(p => Features.Select(f => Math.Abs(f.AlignmentError(p))).DefaultIfEmpty(double.MaxValue).Min())
                .Where(e => e < double.MaxValue)
                .ToList();
            return errors.Count == 0 ? double.MaxValue : Math.Sqrt(errors.Average(e => e * e));
        }

        /// <summary>The middle of the bounds of all features.</summary>
        public Point2D Center()
        {
            Rect bounds = Features.Select(f => f.GetBounds()).Aggregate(Rect.Union);
            return new Point2D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
        }
    }
}
