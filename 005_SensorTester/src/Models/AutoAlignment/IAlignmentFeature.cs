using CyreTo.Pinchot;
using OxyPlot;
using OxyPlot.Series;

namespace SensorTester.Models.AutoAlignment
{
    using System.Windows;
    using OxyPlot.Annotations;
    /// <summary>
    /// A feature that profile points can be fit to. 
    /// </summary>
    public interface IAlignmentFeature
    {
        /// <summary>
        /// Checks the location of the point to see haow well it fits the feature.
        /// </summary>
        /// <param name="pt"> The point to test.</param>
        /// <returns> The amount the point is off in mm.</returns>
        double AlignmentError(Point2D pt);

        /// <summary>
        /// Change this feature into an annotation so that it can be graphicaly display on a plot.
        /// </summary>
        /// <returns> A <see cref="Annotation"/> tha represents this feature.</returns>
        Annotation ToAnnotation();

        /// <summary>
        /// Get the bounding box of this feature.
        /// </summary>
        /// <returns> A <see cref="Rect"/> object that represents the extremes of this feature.</returns>
        Rect GetBounds();
    }
}
