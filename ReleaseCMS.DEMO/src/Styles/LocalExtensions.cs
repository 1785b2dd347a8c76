/*
 * Helpers for reaching the window that hosts a visual element: one walks up the visual tree, one
 * checks a template's parent, and one reads the native window handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace ReleaseCMS.DEMO.Styles;

static class LocalExtensions
{
    public static void ForWindowFromChild(this object childDependencyObject, Action<Window> action)
    {
        // Anything that is not a DependencyObject is ignored. The walk starts at the parent, so
        // the object itself is never passed to the action, and it stops at the first window or at
        // the tree root.
        if (childDependencyObject is not DependencyObject ParentDependencyObject) return;
        while (ParentDependencyObject != null)
        {
            ParentDependencyObject = VisualTreeHelper.GetParent(ParentDependencyObject);
            if (ParentDependencyObject is not Window window) continue;
            action(window);
            break;
        }
    }

    public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
    {
        // The argument must be a FrameworkElement, and the action runs only when its templated
        // parent is itself a window.
        if (((FrameworkElement)templateFrameworkElement).TemplatedParent is Window window) action(window);
    }

    public static nint GetWindowHandle(this Window window)
    {
        // The handle is zero until the window's native window has been created.
        var window_interop_helper = new WindowInteropHelper(window);
        return window_interop_helper.Handle;
    }
}
