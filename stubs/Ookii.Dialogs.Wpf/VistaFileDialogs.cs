// Stand-in for Ookii.Dialogs.Wpf (package not served here): the file dialogs, written from their callers
// in ReleaseCMS.DEMO; WPF's Microsoft.Win32 dialogs do the work.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf;

public class VistaSaveFileDialog
{
    public string Title { get; set; }
    public string Filter { get; set; }
    public string FileName { get; set; }
    public string InitialDirectory { get; set; }
    public bool RestoreDirectory { get; set; }
    public string DefaultExt { get; set; }
    public bool AddExtension { get; set; }

    /// <summary>Shows the dialog; on true FileName holds the chosen path</summary>
    public bool? ShowDialog()
    {
        var dialog = new SaveFileDialog
        {
            Title = Title,
            Filter = Filter,
            FileName = FileName,
            InitialDirectory = InitialDirectory,
            RestoreDirectory = RestoreDirectory,
            DefaultExt = DefaultExt,
            AddExtension = AddExtension,
        };
        var result = dialog.ShowDialog();
        if (result == true) FileName = dialog.FileName;
        return result;
    }
}

public class VistaOpenFileDialog
{
    public string Filter { get; set; }
    public string FileName { get; set; }
    public string InitialDirectory { get; set; }

    /// <summary>Shows the dialog; on true FileName holds the chosen path</summary>
    public bool? ShowDialog()
    {
        var dialog = new OpenFileDialog { Filter = Filter, FileName = FileName, InitialDirectory = InitialDirectory };
        var result = dialog.ShowDialog();
        if (result == true) FileName = dialog.FileName;
        return result;
    }
}
