using CyreTo.Pinchot;
using OxyPlot.Annotations;
using System.Windows;

namespace SensorTester.Models.AutoAlignment
{
    /// <summary>
    /// A profile alignment target that scores points and draws itself on the plot.
    /// </summary>
    public interface IAlignmentFeature
    {
        double AlignmentError(Point2D pt);
        Rect GetBounds();
        Annotation ToAnnotation();
    }
}
