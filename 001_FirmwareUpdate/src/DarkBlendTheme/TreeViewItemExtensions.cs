/*
 * Computes how deeply a TreeViewItem is nested: GetParent climbs the visual tree past non-item
 * visuals, and GetDepth recurses once per enclosing item, so a top-level item gives 0 and its
 * child 1.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace DarkBlendTheme
{
    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
            {
                return GetDepth(parent) + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            while (!(parent is TreeViewItem || parent is TreeView))
            {
                if (parent == null) return null;

                parent = VisualTreeHelper.GetParent(parent);
            }

            // Reaching the TreeView yields null, which ends the recursion.
            return parent as TreeViewItem;
        }
    }
}
