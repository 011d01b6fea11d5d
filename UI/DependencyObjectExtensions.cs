using System.Windows;
using System.Windows.Media;

namespace UI;

public static class DependencyObjectExtensions {
    /// <summary>
    /// The nearest visual ancestor of type T, the element itself included, or null. A content
    /// element, such as a Run, goes up through its logical parent.
    /// </summary>
    public static T? FindVisualAncestor<T>(this DependencyObject element) where T : DependencyObject {
        for (var current = element; current is not null;
             current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current)) {
            if (current is T ancestor) {
                return ancestor;
            }
        }

        return null;
    }
}
