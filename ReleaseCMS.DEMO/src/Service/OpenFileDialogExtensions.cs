/*
 * Shows an open-file dialog and turns the user's choice into a path or a FileInfo, giving null
 * when the dialog is cancelled or closed.
 */
using System.IO;
using Microsoft.Win32;

namespace ReleaseCMS.DEMO.Service;

internal static class OpenFileDialogExtensions
{
    public static string GetFileName(this OpenFileDialog d) => d.ShowDialog() == true ? d.FileName : null;

    public static FileInfo GetFileInfo(this OpenFileDialog dialog)
    {
        var file_name = dialog.GetFileName();
        return file_name.IsNullOrWhiteSpace() ? null : new FileInfo(file_name);
    }
}
