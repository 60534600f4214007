using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SensorTester.Models.AutoAlignment
{
    /// <summary>
    /// Reads an alignment fixture file: one feature a line, its first token naming the kind
    /// ("line x1 y1 x2 y2" or "circle x y radius"). Blank lines and lines starting with # are skipped.
    /// </summary>
    public static class AlignmentFixtureReader
    {
        /// <summary>
        /// Reads the fixture in <paramref name="path"/>; null when the file is missing, holds no
        /// feature, or has a line of an unknown kind or a malformed one.
        /// </summary>
        public static AlignmentFixture ReadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            List<IAlignmentFeature> features;
            try
            {
                features = File.ReadLines(path)
                    .Select(line => line.Trim())
                    .Where(line => line.Length > 0 && !line.StartsWith('#'))
                    .Select(line => line.Split(' ', '\t')[0].ToLowerInvariant() switch
                    {
                        "line" => (IAlignmentFeature)new LineFeature(line),
                        "circle" => new CircleFeature(line),
                        _ => throw new ArgumentException($"Unknown feature kind in line \"{line}\".")
                    })
                    .ToList();
            }
            catch (ArgumentException)
            {
                return null;
            }
            return features.Count == 0 ? null : new AlignmentFixture(features);
        }
    }
}
