/*
 * Builds Excel reports by filling a ClosedXML.Report template with an object and saving the
 * result. GetReport asks for a target path through a save dialog, then SaveWithNotifi runs Save
 * under a progress notification, and on success a pop-up shows the new file. Save sends enumerable
 * objects through GetEnumerableTemplate, which copies the items into a ReportBaseContainer so the
 * template sees them as a Values list. Other objects are bound directly in GetTemplate. Template
 * errors are reported to the user and turned into a null template, so Save returns false instead
 * of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ClosedXML.Report;

using Ookii.Dialogs.Wpf;
using ReleaseCMS.DEMO.Properties;
using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Report.Base;

public abstract class ReportBase : IReportBase
{
    public class ReportBaseContainer<T>
    {
        public ReportBaseContainer(List<T> values) => Values = values;

        public ReportBaseContainer()
        {
        }

        public List<T> Values { get; set; }
    }

    /// <summary>
    /// Because this is async void, callers cannot await it or catch its exceptions. A null arg
    /// returns silently, while an empty template path throws before any dialog opens.
    /// </summary>
    public async void GetReport<T>(T arg, string BaseName, string TemplatePath)
    {
        if (arg is null) return;
        if (TemplatePath.IsNullOrWhiteSpace()) throw new ArgumentNullException(nameof(TemplatePath), @"Путь к шаблону не может быть пустым");

        // False means the user closed the save dialog without choosing a file, so nothing is
        // generated.
        if (!CreateFileName(BaseName, out var f)) return;
        if (!await SaveWithNotifi(arg, f, TemplatePath)) return;

        ShowReportPopUpMessage(f);
    }

    /// <summary>
    /// Both progress reports send a null value and no description. Cancellation is checked only
    /// once, after the template is generated and just before the file is written.
    /// </summary>
    public bool Save<T>(T obj, string FilePath, string TemplateFilePath, IProgress<(double? Value, string Category, string? OperationDescription, bool? IsTerminated)>? progress = default, CancellationToken Cancel = default)
    {
        progress?.Report((null, "Generate report", null, true));

        var Template = obj is IEnumerable ? GetEnumerableTemplate(TemplateFilePath, obj) : GetTemplate(TemplateFilePath, obj);
        if (Template is null) return false;

        progress?.Report((null, "Save file", null, true));

        Cancel.ThrowIfCancellationRequested();
        Template.SaveAs(FilePath);

        return true;
    }

    public async Task<bool> SaveWithNotifi<T>(T obj, string FilePath, string TemplateFilePath)
    {
        await TaskEx.YieldAsync();
        using var progress = Notifier.ShowProgressBar("Save");
        try
        {
            // Passing the progress bar's own token lets cancelling from the notification stop the
            // save, which surfaces as OperationCanceledException below.
            if (Save(obj, FilePath, TemplateFilePath, progress, progress.Cancel)) return true;
            Notifier.Show(Resources.FailedToGenerateReport);
        }
        catch (OperationCanceledException) { Notifier.ShowCancellation(); }
        catch (Exception e)
        {
            Notifier.ShowDataWindow(NotifyType.Error.ToString(), $"Error to export {e.Message} - {e}");
            Trace.TraceError($"Ошибка при экспорте параметров {e.Message} - {e}");
        }
        return false;
    }

    /// <summary>
    /// Runs Save on a thread-pool thread with no progress reporting, so no notifications come from
    /// this path except those raised inside GetTemplate.
    /// </summary>
    public async Task<bool> SaveAsync<T>(T obj, string FilePath, string TemplateFilePath, CancellationToken Cancel = default) => await Task.Run(() => Save(obj, FilePath, TemplateFilePath, null, Cancel), Cancel);

    bool IReportBase.CreateFileName(string BaseName, out string FilePath, bool ShowDialog) => CreateFileName(BaseName, out FilePath, ShowDialog);

    public static bool CreateFileName(string BaseName, out string FilePath, bool ShowDialog = true)
    {
        // The timestamp makes the default name unique per minute. For example, 14:05 becomes
        // 14_05, because ':' is not allowed in Windows file names.
        var now = DateTime.Now;
        FilePath = $"{now.ToShortDateString()} {now.ToShortTimeString().Replace(':', '_')}";

        if (ShowDialog)
        {
            var dialog = new VistaSaveFileDialog
            {
                Title = $"Save {BaseName}",
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"{BaseName} {FilePath}".GetValidFileName(),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                RestoreDirectory = true,
                DefaultExt = ".xlsx",
                AddExtension = true
            };

            // A null dialog result is treated the same as Cancel.
            if (!dialog.ShowDialog().GetValueOrDefault(false)) return false;
            FilePath = dialog.FileName;
        }
        else FilePath = $"{BaseName} {FilePath}";
        return true;
    }

    /// <summary>
    /// The path is stored in BSTO.Model.ReportFileName, and the same value is then passed to the
    /// pop-up.
    /// </summary>
    public void ShowReportPopUpMessage(string FilePath) => Notifier.ShowFilePopUpMessage(BSTO.Model.ReportFileName = FilePath);

    public void OpenReportFile(string FilePath)
    {
        try
        {
            Process.Start(new ProcessStartInfo(FilePath) { UseShellExecute = true });

        }
        catch (Exception e)
        {
            Notifier.Show(e);
        }
    }

    public void OpenReportDirectory(string FilePath)
    {
        try
        {
            // GetDirectoryName returns null for a root path. The resulting exception is caught
            // below and shown like any other failure.
            Process.Start(new ProcessStartInfo(Path.GetDirectoryName(FilePath) ?? throw new ArgumentNullException(nameof(FilePath), "Имя файла не может быть null")) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            Notifier.Show(e);
        }
    }

    private static XLTemplate? GetEnumerableTemplate(string TemplateFilePath, object obj)
    {
        // Takes the element type from the first generic argument of the runtime type. For example,
        // List<CASFaultViewModel> gives CASFaultViewModel.
        var t = obj.GetType().GetGenericArguments()[0];
        var LT = typeof(List<>).MakeGenericType(t);
        var CastMethod = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast))!.MakeGenericMethod(t);

        // Cast<t> yields the items typed as t, and the List<t> constructor copies them into a new
        // list.
        var list = Activator.CreateInstance(LT, CastMethod.Invoke(null, new[] { obj }))!;
        var new_base = Activator.CreateInstance(typeof(ReportBaseContainer<>).MakeGenericType(t))!;
        // Sets Values on the new container, so the template reads the items through that property
        // name.
        new_base.GetType().GetProperty(nameof(ReportBaseContainer<object>.Values))!.SetValue(new_base, list);

        return GetTemplate(TemplateFilePath, new_base);
    }

    /// <summary>
    /// Every exception is turned into a notification plus a null return, so callers only see
    /// failure as null.
    /// </summary>
    private static XLTemplate? GetTemplate<T>(string TemplateFilePath, T obj)
    {
        try
        {
            var template = new XLTemplate(TemplateFilePath);
            template.AddVariable(obj);
            template.Generate();
            return template;
        }
        catch (OperationCanceledException) { Notifier.ShowCancellation(); }
        catch (FileNotFoundException)
        {
            Notifier.Show(Resources.TemplateNotFound, NotifyType.Error);
        }
        catch (IOException e) { Notifier.Show(e); }
        catch (Exception e)
        {
            Notifier.ShowDataWindow(NotifyType.Error.ToString(), $"Error to export {e.Message} - {e}");
        }
        return default;
    }
}
