// Stand-in for MathCore.WPF (package not served here): FindVisualParent, written from its callers in
// ReleaseCMS.DEMO; WPF's VisualTreeHelper does the work.
using System.Windows.Media;

namespace System.Windows;

public static class VisualTreeExtensions
{
    /// <summary>The nearest element of type T up the visual tree from the object (not the object itself); null when none</summary>
    public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
    {
        for (var parent = VisualTreeHelper.GetParent(obj); parent != null; parent = VisualTreeHelper.GetParent(parent))
            if (parent is T result) return result;
        return null;
    }
}
