/*
 * Manages the Excel report templates kept in TaskReport._StandardTemlatePath. Templates lists the
 * .xlsx files found there, and commands create, copy, rename, delete and open them, and record
 * which file is the current report template and current empty template in application settings.
 * Creating and renaming share one modal dialog: IsModalVisible shows it, NewTemplateName holds the
 * proposed name, and IsNameEdit decides whether CreateNewTemplateCommand makes a new workbook or
 * moves the held file. Deleting or renaming a file that settings mark as current calls TaskReport
 * so the setting follows, and the converters turn a path into a display name or a current-template
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

using ClosedXML.Excel;

using MathCore.ViewModels;

using ReleaseCMS.DEMO.Report;

using FendeVel.Utilities.Commands;

using FendeVel.Utilities.Converters;

using FendeVel.Utilities.WPF.Notifications;


namespace ReleaseCMS.DEMO.ViewModels.Reports;

public class ReportTemplateViewModel : ViewModel
{
    /// <summary>
    /// Rebuilt from disk at construction and by UpdateKnownTemplateCommand; the other commands add
    /// or remove single entries so the list follows the files they touch.
    /// </summary>
    private ObservableCollection<FileInfo> _Templates;
    public ObservableCollection<FileInfo> Templates { get => _Templates; set => Set(ref _Templates, value); }


    /// <summary>
    /// Also the lookup key in OnOpenTemplatesWindowExecuted, so the templates window is opened only
    /// when no window with this title is already present.
    /// </summary>
    private string _Title = "Tepmlates window";
    public string Title { get => _Title; set => Set(ref _Title, value); }


    private string _NewTemplateName;

    public string NewTemplateName { get => _NewTemplateName; set => Set(ref _NewTemplateName, value); }


    private bool _IsModalVisible;

    public bool IsModalVisible { get => _IsModalVisible; set => Set(ref _IsModalVisible, value); }

    /// <summary>
    /// Rename state for the shared dialog: when set to (true, file), the next
    /// CreateNewTemplateCommand moves that file instead of creating one; null means create mode. It
    /// is reset to null when the dialog closes either way.
    /// </summary>
    private (bool, FileInfo)? _IsNameEdit;

    public (bool, FileInfo)? IsNameEdit { get => _IsNameEdit; set => Set(ref _IsNameEdit, value); }


    /// <summary>
    /// Loads the template list first, then builds the commands; Remove and Rename are guarded by
    /// CanChangeTemplateCommandExecuted, Create by CanCreateNewTemplateCommandExecuted, and the
    /// others have no guard.
    /// </summary>
    public ReportTemplateViewModel() : base(true)
    {
        Templates = new ObservableCollection<FileInfo>(GetKnownTemplates());

        UpdateKnownTemplateCommand = new LambdaCommand(OnUpdateKnownTemplateCommandExecuted);

        CopyTemplateCommand = new LambdaCommand<FileInfo>(OnCopyTemplateCommandExecuted);

        RemoveTemplateCommand = new LambdaCommand<FileInfo>(OnRemoveTemplateCommandExecuted, CanChangeTemplateCommandExecuted);

        OpenTemplatesWindowCommand = new LambdaCommand(OnOpenTemplatesWindowExecuted);

        OpenTemplateCommand = new LambdaCommand<FileInfo>(OnOpenTemplateCommandExecuted);

        CreateNewTemplateCommand = new LambdaCommand<string>(OnCreateNewTemplateCommandExecuted, CanCreateNewTemplateCommandExecuted);
        CloseModalCommand = new LambdaCommand(OnCloseModalExecuted);
        OpenModalCommand = new LambdaCommand(OnOpenModalCommandExecuted);

        RenameTemplateCommand = new LambdaCommand<FileInfo>(OnRenameTemplateCommandExecuted, CanChangeTemplateCommandExecuted);
        SetStandardEmptyTemplateCommand = new LambdaCommand<FileInfo>(OnSetStandardEmptyTemplateCommandExecuted);
        SetStandardTemplateCommand = new LambdaCommand<FileInfo>(OnSetStandardTemplateCommandExecuted);

        OpenTemplateFolderCommand = new LambdaCommand(OnOpenTemplateFolderCommandExecuted);
    }

    /// <summary>Проверка возможности удаления шаблона</summary>
    /// <param name="file">Шаблон</param>
    /// <returns>Возможность удаления</returns>
    private bool CanChangeTemplateCommandExecuted(FileInfo file)
    {
        // False for null and for the three standard template files in the template folder, so
        // these can be neither deleted nor renamed. The test is an exact string compare of full
        // paths, so a path differing only in letter case does not count as standard.
        var result = file != null
            && file.FullName != Path.Combine(TaskReport._StandardTemlatePath, Properties.Settings.Default.StandardTemlateName + ".xlsx")
            && file.FullName != Path.Combine(TaskReport._StandardTemlatePath, Properties.Settings.Default.StandardEmptyTemlateName + ".xlsx")
            && file.FullName != Path.Combine(TaskReport._StandardTemlatePath, Properties.Settings.Default.StandardTemlateWithTaskDataName + ".xlsx");

        return result;
    }

    public ICommand OpenTemplateCommand { get; }
    private void OnOpenTemplateCommandExecuted(FileInfo file)
    {
        try
        {
            // UseShellExecute hands the path to the shell, which opens the workbook in the program
            // associated with .xlsx; a failure to start is shown as a warning instead of being
            // thrown.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file.FullName) { UseShellExecute = true });
        }
        catch (Exception)
        {
            Notifier.Show("Ошибка запуска шаблона",
                NotifyType.Warning,
                string.Empty,
                TimeSpan.FromSeconds(10));
        }
    }

    public ICommand RemoveTemplateCommand { get; }

    private void OnRemoveTemplateCommandExecuted(FileInfo file)
    {
        try
        {
            // The file is deleted before the list changes, so if Delete throws the entry stays in
            // Templates and only the error notification appears.
            file.Delete();
            // FileInfo does not override Equals, so this removes only the very instance passed in,
            // which has to be the one held in the list.
            Templates.Remove(file);

            // If the deleted file was the saved current template (or, below, the current empty
            // template), TaskReport drops that selection so settings no longer name the deleted
            // path.
            if (Properties.Settings.Default.CurrentTaskReportTemplate == file.FullName)
                TaskReport.DropCurrentTemplate();

            if (Properties.Settings.Default.CurrentTaskEmptyReportTemplate == file.FullName)
                TaskReport.DropCurrentEmptyTemplate();

            OnPropertyChanged(nameof(Templates));
        }
        catch (Exception)
        {
            Notifier.Show("Can`t delete file",
                NotifyType.Error,
                "ERROR",
                TimeSpan.FromSeconds(10));
        }
    }

    public ICommand CopyTemplateCommand { get; }
    private void OnCopyTemplateCommandExecuted(FileInfo file)
    {
        if (file is null)
            return;

        if (!file.Exists)
        {
            Notifier.Show("File not found", NotifyType.Error);
            return;
        }

        try
        {
            // The copy gets the next generated name and lands beside the source file; CopyTo does
            // not overwrite, so an existing file with that name ends in the error branch.
            var tplt_name = GetNewTeplateName();
            var new_path = Path.Combine(file.DirectoryName, tplt_name + ".xlsx");
            file.CopyTo(new_path);

            Templates.Add(new FileInfo(new_path));
        }
        catch (Exception)
        {
            Notifier.Show("Can`t create file", NotifyType.Error);
        }
    }

    public ICommand OpenTemplatesWindowCommand { get; }
    private void OnOpenTemplatesWindowExecuted()
    {
        if (!Classes.WindowCheck.ExistWindowInAppByTitle(Title))
        {
            // The window gets this same instance as DataContext, so it shares Templates and the
            // dialog state with the caller.
            var window = new Views.Reports.TemplatesManager
            {
                DataContext = this
            };
            window.Show();
        }
    }

    public ICommand OpenModalCommand { get; }
    //NOTE: Метод открытия модального окна cоздания шаблона 
    private void OnOpenModalCommandExecuted()
    {
        IsModalVisible = true;

        // Pre-fills the dialog with a generated name such as "New Template_2"; see
        // GetNewTeplateName.
        NewTemplateName = GetNewTeplateName();
    }

    public ICommand CloseModalCommand { get; }
    //NOTE: Метод закрытия модального окна cоздания шаблона 
    private void OnCloseModalExecuted()
    {
        IsModalVisible = false;
        NewTemplateName = string.Empty;
        // Clearing IsNameEdit makes a later Create run in create mode even after a cancelled
        // rename.
        IsNameEdit = null;
    }

    public ICommand CreateNewTemplateCommand { get; }
    private void OnCreateNewTemplateCommandExecuted(string name)
    {
        // Rename mode: old is bound to the FileInfo stored in IsNameEdit.
        if (IsNameEdit is { Item1: true, Item2: var old })
        {
            try
            {
                // The target is always in the template folder, whatever folder the file was in
                // before.
                var path = Path.Combine(TaskReport._StandardTemlatePath, name + ".xlsx");
                // Taken before MoveTo, because MoveTo changes FullName and Name on this same
                // FileInfo to the new location; the old path is needed below to match the saved
                // settings.
                var old_path = IsNameEdit.Value.Item2.FullName;
                IsNameEdit.Value.Item2.MoveTo(path);


                // old and Item2 are one object, now carrying the new name, so this finds the list
                // entry; removing and re-adding it puts the renamed file at the end and makes
                // bound views show the new name.
                if(Templates.Contains(f => f.Name == old.Name))
                {
                    Templates.Remove(old);
                    Templates.Add(IsNameEdit.Value.Item2);
                }


                // Settings that named the old path are pointed at the new one through TaskReport.
                if (Properties.Settings.Default.CurrentTaskReportTemplate == old_path)
                    TaskReport.SetCurrentTemplate(path);

                if (Properties.Settings.Default.CurrentTaskEmptyReportTemplate == old_path)
                    TaskReport.SetCurrentEmptyTemplate(path);
            }
            catch (Exception ex)
            {
                Notifier.Show(ex.Message ?? "", NotifyType.Error);
            }

            // The dialog closes and rename state resets whether or not the move succeeded; errors
            // only show their message.
            IsNameEdit = null;
            NewTemplateName = string.Empty;
            IsModalVisible = false;

            return;
        }


        // Create mode: name came in as the command parameter, so clearing NewTemplateName
        // afterwards does not change it.
        IsModalVisible = false;
        NewTemplateName = string.Empty;

        CreateNewTemplate(name);
    }

    /// <summary>Создание нового шаблона</summary>
    /// <param name="name">Имя файла шаблона</param>
    private void CreateNewTemplate(string name)
    {
        // The folder may not exist yet (GetKnownTemplates then yields nothing), so it is created
        // before saving.
        if (!Directory.Exists(TaskReport._StandardTemlatePath))
            Directory.CreateDirectory(TaskReport._StandardTemlatePath);

        try
        {
            var path = Path.Combine(TaskReport._StandardTemlatePath, name + ".xlsx");

            using (var workbook = new XLWorkbook())
            {
                // The new workbook gets one sheet named "Template" before SaveAs writes it; the
                // using block disposes the ClosedXML workbook afterwards.
                var worksheet = workbook.Worksheets.Add("Template");
                workbook.SaveAs(path);
            }
            
            var file = new FileInfo(path);
            Templates.Add(file);

            // The new file is opened at once for editing; if opening fails, only a warning shows
            // and the file stays in the list.
            OnOpenTemplateCommandExecuted(file);
        }
        catch (Exception)
        {
            Notifier.Show("Can`t create file", NotifyType.Error);
        }
    }
    /// <summary>Проверка возможности создания шаблона</summary>
    /// <param name="name">Имя файла шаблона</param>
    /// <returns>Возможность создания</returns>
    private bool CanCreateNewTemplateCommandExecuted(string name)
    {
        // Disables Create for a blank name or one equal (case-sensitive) to an existing template
        // name without extension. In rename mode the unchanged pre-filled name matches the file
        // itself, so the button stays disabled until the name is changed.
        return !(name.IsNullOrWhiteSpace() || Templates.Contains(m => m.GetFileNameWithoutExtension() == name));
    }



    public ICommand RenameTemplateCommand { get; }
    //NOTE: Метод переименования шаблона
    private void OnRenameTemplateCommandExecuted(FileInfo file)
    {
        // Switches the shared dialog into rename mode and pre-fills the current name, e.g.
        // "Report" for Report.xlsx.
        IsNameEdit = (true, file);

        NewTemplateName = file.GetFileNameWithoutExtension();

        IsModalVisible = true;
    }

    public ICommand SetStandardTemplateCommand { get; }
    /// <summary>Устанавливает текущий шаблон по умолчанию</summary>
    private void OnSetStandardTemplateCommandExecuted(FileInfo file)
    {
        if (file is null)
            return;

        if (!file.Exists)
        {
            Notifier.Show("File not found", NotifyType.Error);
            return;
        }

        // The full path is stored and saved at once; TemplatePath compares bound paths against
        // this value.
        Properties.Settings.Default.CurrentTaskReportTemplate = file.FullName;
        Properties.Settings.Default.Save();
    }

    public ICommand SetStandardEmptyTemplateCommand { get; }
    /// <summary>Устанавливает текущий пустой шаблон по умолчанию</summary>
    private void OnSetStandardEmptyTemplateCommandExecuted(FileInfo file)
    {
        if (file is null)
            return;

        if (!file.Exists)
        {
            Notifier.Show("File not found", NotifyType.Error);
            return;
        }

        // EmptyTemplatePath compares bound paths against this value.
        Properties.Settings.Default.CurrentTaskEmptyReportTemplate = file.FullName;
        Properties.Settings.Default.Save();
    }

    public ICommand UpdateKnownTemplateCommand { get; }

    private void OnUpdateKnownTemplateCommandExecuted()
    {
        // Clear notifies views bound to the old collection; assigning the new instance then raises
        // a property change for Templates.
        Templates.Clear();
        Templates = new ObservableCollection<FileInfo>(GetKnownTemplates());
    }


    public ICommand OpenTemplateFolderCommand { get; }

    private void OnOpenTemplateFolderCommandExecuted()
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(TaskReport._StandardTemlatePath) { UseShellExecute = true });
        }
        catch (Exception)
        {
            Notifier.Show("Can`t open folder", NotifyType.Error);
        }
    }

    /// <summary>Получение списка всех шаблонов</summary>
    /// <returns>Список шаблонов</returns>
    private static IEnumerable<FileInfo> GetKnownTemplates()
    {
        // Looks only at the top level of the folder and keeps files whose extension is exactly
        // ".xlsx", so ".XLSX" or ".xls" are left out. The query is deferred and runs when the
        // ObservableCollection constructor enumerates it.
        if (Directory.Exists(TaskReport._StandardTemlatePath))
        {
            return Directory.EnumerateFiles(TaskReport._StandardTemlatePath)
                .Select(f =>
                {
                    var file = new FileInfo(f);

                    if (file.Extension == ".xlsx")
                        return file;

                    return null;
                })
                .Where(f => f != null);
        }

        return Array.Empty<FileInfo>();
    }
    /// <summary>Создание имени шаблона</summary>
    /// <returns>Имя шаблона</returns>
    private string GetNewTeplateName()
    {
        var new_file_name = "New Template";

        // Takes every template whose name contains "New Template" anywhere, not only as a prefix.
        var p = Templates.Where(f => f.GetFileNameWithoutExtension().Contains(new_file_name)).ToArray();

        if (p.Length == 0)
        {
            return $"{new_file_name}";
        }

        //NOTE: Максимальный номер шаблона
        int maxNum = 1;

        // Reads the part after the first underscore as a number and returns one past the largest
        // found, never below 1. Example: "New Template" and "New Template_3" exist; the first
        // splits into one part and is skipped, the second gives 3, maxNum becomes 4 and "New
        // Template_4" is returned. With only "New Template", the result is "New Template_1".
        foreach (var name in p)
        {
            try
            {
                var splited_name = name.GetFileNameWithoutExtension().Split('_');

                //INFO: Если короткое название, то пропускаем
                if (splited_name.Length < 2)
                    continue;

                //INFO: Если номер не является числом, то пропускаем
                if (!int.TryParse(splited_name[1], out var current_num))
                    continue;

                if (maxNum <= current_num)
                {
                    maxNum = current_num + 1;
                }
            }
            catch (Exception)
            {
                continue;
            }
        }


        return $"{new_file_name}_{maxNum}";
    }
}

/// <summary>
/// Shows a path as its file name without folder and extension, e.g. a path ending in Report.xlsx
/// becomes "Report"; null gives an empty string.
/// </summary>
[ValueConversion(typeof(string), typeof(String))]
[MarkupExtensionReturnType(typeof(FileNameConverter))]
public class FileNameConverter : ValueConverter
{

    public override object Convert(object v, Type t, object p, System.Globalization.CultureInfo c)
    {
        if (v is null)
            return string.Empty;

        return Path.GetFileNameWithoutExtension((string)v);
    }

}

/// <summary>
/// True when the bound path equals, by exact string compare, the current report template saved in
/// settings; null gives false. The setting is read at each conversion, so the result changes only
/// when the binding is evaluated again.
/// </summary>
[ValueConversion(typeof(String), typeof(Boolean))]
[MarkupExtensionReturnType(typeof(TemplatePath))]
public class TemplatePath : ValueConverter
{

    public override object Convert(object v, Type t, object p, System.Globalization.CultureInfo c)
    {
        if (v is null)
            return false;

        if ((string)v == Properties.Settings.Default.CurrentTaskReportTemplate)
            return true;

        return false;
    }

}

/// <summary>
/// Same test as TemplatePath, against the saved current empty template instead.
/// </summary>
[ValueConversion(typeof(String), typeof(Boolean))]
[MarkupExtensionReturnType(typeof(EmptyTemplatePath))]
public class EmptyTemplatePath : ValueConverter
{

    public override object Convert(object v, Type t, object p, System.Globalization.CultureInfo c)
    {
        if (v is null)
            return false;

        if ((string)v == Properties.Settings.Default.CurrentTaskEmptyReportTemplate)
            return true;

        return false;
    }

}
