/*
 * Declares report operations: building a report from an argument and a template, saving an object
 * to a file through a template, picking a target file name, and then showing, opening or locating
 * the saved report.
 */
using System.Threading;
using System.Threading.Tasks;

using MathCore.Annotations;

using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace ReleaseCMS.DEMO.Report.Base
{
    public interface IReportBase
    {
        void GetReport<T>(T arg, string BaseName, [NotNull] string TemplatePath);

        bool Save<T>(T obj, string FilePath, string TemplateFilePath, System.IProgress<(double? Value, string Category, string OperationDescription, bool? IsTerminated)> progress = null, CancellationToken Cancel = default);

        Task<bool> SaveWithNotifi<T>(T obj, string FilePath, string TemplateFilePath);

        Task<bool> SaveAsync<T>(T obj, string FilePath, string TemplateFilePath, CancellationToken Cancel = default);

        /// <summary>
        /// Returns whether a path was produced and passes the chosen path out; a dialog is
        /// requested by default.
        /// </summary>
        bool CreateFileName(string BaseName, out string FilePath, bool ShowDialog = true);

        void ShowReportPopUpMessage(string FilePath);

        void OpenReportDirectory(string FilePath);

        void OpenReportFile(string FilePath);
    }
}
