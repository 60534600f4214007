using System.Collections.Generic;

namespace FennoRo
{
    using OxyPlot;

    /// <summary>
    /// Provides a simple palette of OxyColors to use as default colors in plots
    /// </summary>
    public static class OxyColorGenerator
    {
        /// <summary>
        /// Get the default (first) shade of a color from the defined color list
        /// </summary>
        /// <param name="colorOffset">Color offset.</param>
        /// <returns>Color at index (colorOffset mod list length), shade 0</returns>
        public static OxyColor GetColor(int colorOffset) => GetColor(colorOffset, 0);

        /// <summary>
        /// Return a color from the defined list by index, with the shade list offset by shadeOffset
        /// </summary>
        /// <example>Red is Color 0, Shade 0. Dark red is Color 0, Shade 1. Blue is Color 1, Shade 0.</example>
        /// <param name="colorOffset">Base color index</param>
        /// <param name="shadeOffset">Offset index in shade list</param>
        /// <returns>OxyColor from list.</returns>
        public static OxyColor GetColor(int colorOffset, int shadeOffset)
        {
            // colorOffset must be non-negative. C# % keeps the sign of the dividend, so a negative
            // offset gives a negative index and the list indexer throws. Offsets wrap, so 9 with 8
            // groups gives group 1 (Blue).
            List<OxyColor> color = colorList[colorOffset % colorList.Count];
            // Shades wrap the same way. Every group has two entries, so shade 2 is shade 0 again.
            return color[shadeOffset % color.Count];
        }

        /// <summary>
        /// Returns the whole group, default shade first, under the same wrapping rule.
        /// </summary>
        public static IEnumerable<OxyColor> GetColors(int colorOffset) => colorList[colorOffset % colorList.Count];

        /// <summary>
        /// The list of base colors in this color list. Each group has a default color and a shade.
        /// </summary>
        private static readonly List<List<OxyColor>> colorList = new()
        {
            new List<OxyColor>(){OxyColors.Red,OxyColors.DarkRed},
            new List<OxyColor>(){OxyColors.Blue,OxyColors.LightBlue},
            new List<OxyColor>(){OxyColors.Green,OxyColors.DarkGreen},
            new List<OxyColor>(){OxyColors.Yellow,OxyColors.LightYellow},
            new List<OxyColor>(){OxyColors.Orange,OxyColors.DarkOrange},
            new List<OxyColor>(){OxyColors.Purple,OxyColors.MediumPurple},
            new List<OxyColor>(){OxyColors.Pink,OxyColors.DeepPink},
            new List<OxyColor>(){OxyColors.Gray,OxyColors.DarkGray}
        };
    }
}
