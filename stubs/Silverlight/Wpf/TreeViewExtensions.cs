// Stand-in for TreeViewExtensions of the Silverlight Toolkit (not served here): expanding a path of items and
// finding an item's container.
using System.Linq;

namespace System.Windows.Controls
{
    public static class TreeViewExtensions
    {
        /// <summary>Expands, level by level, the item of each level that the selector matches with the path's item.</summary>
        public static void ExpandPath<T>(this TreeView view, Func<object, T> comparisonSelector, params T[] items)
        {
            ItemsControl parent = view;
            foreach (var item in items)
            {
                parent.UpdateLayout();
                var match = parent.Items.Cast<object>().FirstOrDefault(o => Equals(comparisonSelector(o), item));
                var container = match == null ? null : parent.ItemContainerGenerator.ContainerFromItem(match) as TreeViewItem;
                if (container == null) return;
                container.IsExpanded = true;
                parent = container;
            }
        }

        /// <summary>The container of the item at any depth of the tree, or null.</summary>
        public static TreeViewItem GetContainerFromItem(this TreeView view, object item)
        {
            return Find(view, item);
        }

        private static TreeViewItem Find(ItemsControl parent, object item)
        {
            foreach (var child in parent.Items)
            {
                var container = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (container == null) continue;
                if (Equals(child, item)) return container;
                var found = Find(container, item);
                if (found != null) return found;
            }
            return null;
        }
    }
}
