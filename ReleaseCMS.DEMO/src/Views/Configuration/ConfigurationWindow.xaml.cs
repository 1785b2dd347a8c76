/*
 * A settings dialog that edits the shared application settings in place: the systems configuration
 * file, the watch directory, the FIM file path and the recent-files list. Each handler writes
 * straight into Settings.Default, and Window_OnClosed saves them. ShowWindow opens the window
 * modally, with an optional owner and an optional callback that runs after the window closes.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Configuration
{
    using System;
    using System.IO;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using Notification.Wpf;

    using ReleaseCMS.DEMO.Properties;

    using static ReleaseCMS.DEMO.Properties.Settings;

    /// <summary>
    /// Логика взаимодействия для ConfigurationWindow.xaml
    /// </summary>
    public partial class ConfigurationWindow
    {
        /// <summary>
        /// This instance property hides the statically imported Default, so every handler in this
        /// class works on the one shared settings object.
        /// </summary>
        private ReleaseCMS.DEMO.Properties.Settings Default => ReleaseCMS.DEMO.Properties.Settings.Default;

        /// <summary>Chooses the systems configuration file (.xml or gzip .xmlz); read at the next start.</summary>
        public static readonly System.Windows.Input.RoutedUICommand SelectMSConfigFile = new("Select", nameof(SelectMSConfigFile), typeof(ConfigurationWindow));

        /// <summary>
        /// A new binding is built each time this property is read. The constructor reads it once.
        /// </summary>
        private System.Windows.Input.CommandBinding SelectMSConfigFile_Bind => new(SelectMSConfigFile, (_, _) =>
        {
            var dialog = new OpenFileDialog { Filter = "MS configuration (*.xmlz;*.xml)|*.xmlz;*.xml", CheckFileExists = true };
            if (dialog.ShowDialog() == true) Default.MSConfigFilePath = dialog.FileName;
        });


        /// <summary>
        /// The Closed handler is attached before ShowDialog because ShowDialog blocks until the
        /// window closes.
        /// </summary>
        public static void ShowWindow(System.Windows.Window? Owner = null, Action? OnClosed = null)
        {
            var window = new ReleaseCMS.DEMO.Views.Configuration.ConfigurationWindow { Owner = Owner };
            if (OnClosed != null)
                window.Closed += (s, e) => OnClosed();
            window.ShowDialog();
        }

        public ConfigurationWindow()
        {
            InitializeComponent();

            CommandBindings.Add(SelectMSConfigFile_Bind);
        }

        private void RemoveRecentFileButton_OnClick(object Sender, RoutedEventArgs E)
        {
            // Walks up from the clicked button to its list item. That item's DataContext is the
            // path string, so a click outside an item, or a non-string context, does nothing.
            var control = (Sender as DependencyObject)?.FindVisualParent<ListViewItem>();
            if (control?.DataContext is not string path) return;
            Default.RecentFiles.Remove(path);
            // Refresh re-reads the items so the list shows the changed collection.
            RecentFilesListView.Items.Refresh();
        }

        private void ClearRecentFilesList_OnClick(object Sender, RoutedEventArgs E)
        {
            Default.RecentFiles.Clear();
            RecentFilesListView.Items.Refresh();
        }

        /// <summary>
        /// Save is started through Async and is not awaited, so closing does not wait for it.
        /// Exceptions go to TraceExceptions.
        /// </summary>
        private void Window_OnClosed(object? Sender, EventArgs E) => Default.Async(settings => settings.Save()).TraceExceptions();

        private void Button_SelectWatchDir_OnClick(object? Sender, RoutedEventArgs E)
        {
            // The dialog starts in the current watch directory. If the user cancels, the setting
            // keeps its old value.
            var dialog = new OpenFolderDialog { InitialDirectory = Default.WatchDirectoryPath };
            if (dialog.ShowDialog() == true) Default.WatchDirectoryPath = dialog.FolderName;
        }

        private void Button_SelectFIM_OnClick(object? Sender, RoutedEventArgs E)
        {
            var open_file_dialog = new OpenFileDialog
            {
                Title = ReleaseCMS.DEMO.Properties.Resources.str_SelectionOfFIMFile,
                Filter = $"{ReleaseCMS.DEMO.Properties.Resources.str_PDFFiles} (*.pdf)|*.pdf|{ReleaseCMS.DEMO.Properties.Resources.str_AllFiles} (*.*)|*.*",
                CheckFileExists = true
            };
            if(open_file_dialog.ShowDialog() != true)return;
            if(!File.Exists(open_file_dialog.FileName))return;
            ReleaseCMS.DEMO.Properties.Settings.Default.FIMsBasePath = open_file_dialog.FileName;
        }

        private void Button_OpenWatchDir_OnClick(object? Sender, RoutedEventArgs E)
        {
            // UseShellExecute lets the shell open the folder path. A missing folder is ignored.
            if (Directory.Exists(Default.WatchDirectoryPath))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Default.WatchDirectoryPath) { UseShellExecute = true });
        }

        /// <summary>
        /// Clearing stores an empty string rather than null.
        /// </summary>
        private void Button_ClearWatchDir_OnClick(object Sender, RoutedEventArgs E) => Default.WatchDirectoryPath = string.Empty;

        private void CloseButton_OnClick(object Sender, RoutedEventArgs E)
        {
            Close();
        }
    }
}
