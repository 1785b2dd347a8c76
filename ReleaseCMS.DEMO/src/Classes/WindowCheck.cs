/*
 * Finds application windows by exact title, reading the window list and each title through the
 * application dispatcher so the methods can be called from threads other than the UI thread. One
 * method brings the first match forward; the other closes every match.
 */
using System.Windows;
using static System.Windows.Application;

namespace ReleaseCMS.DEMO.Classes;

public static class WindowCheck
{
    public static bool ExistWindowInAppByTitle(string Title, bool SetTopmost = true)
    {
        var windows = Current.Dispatcher.Invoke(() => Current.Windows);
        foreach (Window wnd in windows)
        {
            if (Current.Dispatcher.Invoke(() => wnd.Title) != Title) continue;
            if (!SetTopmost) return true;
            Current.Dispatcher.Invoke(() =>
            {
                // Setting Topmost to true and then back to false raises the window above the
                // others without leaving it pinned on top.
                wnd.Topmost = true;
                wnd.Topmost = false;
            });
            return true;
        }
        return false;
    }

    public static void CloseIfOpen(string Title)
    {
        var windows = Current.Dispatcher.Invoke(() => Current.Windows);
        foreach (Window wnd in windows)
        {
            if (Current.Dispatcher.Invoke(() => wnd.Title) != Title) continue;
            Current.Dispatcher.Invoke(() => wnd.Close());
        }
    }
}
