/*
 * Keeps one laser's point count and on-time for display in a tree view. Either setter rebuilds the
 * text held in the Info dependency property, so bound views update from Info alone.
 */
using System.Windows;
using CyreTo.Pinchot;

namespace SensorTester.ViewModels
{
    public class LaserTreeViewItem : DependencyObject
    {
        public Laser Id { get; set; }
        public int NumPoints
        {
            get => numPoints;
            set { numPoints = value; FormatInfo(); }
        }
        public ushort LaserOnTime
        {
            get => laserOnTime;
            set { laserOnTime = value; FormatInfo(); }
        }
        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(string),
            typeof(LaserTreeViewItem), new FrameworkPropertyMetadata("n/a"));

        private ushort laserOnTime;
        private int numPoints;

        private void FormatInfo()
        {
            // Each number is right-aligned in four characters, so 12 points and 500 μs read "  12
            // pts,  500 μs". Info shows its "n/a" default until one of the setters runs.
            Info = $"{NumPoints,4} pts, {LaserOnTime,4} μs";
        }
    }
}
