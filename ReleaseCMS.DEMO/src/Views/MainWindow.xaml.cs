/*
 * Hosts the demo's main window: a countdown clock, command handlers that load and run a demo
 * script against the shared BSTO.Model, recent-file and report shortcuts, tray-icon handling and
 * opening failure pages in a PDF viewer. Loading runs through Execute, which first resets the
 * model with ClearModel, then moves BSTO.Model.State to Reading and hands the script to the model
 * together with a throttled progress reporter. BSTO.Model.State is the shared switch: commands can
 * run only while it is IDE, and the same value drives the taskbar progress style.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;

using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Entities.Enums;


using FendeVel.Utilities;
using FendeVel.Utilities.Logging;
using FendeVel.Utilities.Styles;
using FendeVel.Utilities.WPF.Notifications;
using FendeVel.Utilities.Converters;

using static System.IO.Path;

namespace ReleaseCMS.DEMO.Views;

public partial class MainWindow
{
	private DispatcherTimer _timer;
	private TimeSpan _time;
	private FileInfo _ScriptFile;

	private readonly Log _Log;

	/// <summary>
	/// Each read builds a new reporter with its own throttle state, so callers should fetch it once
	/// per run. Progress&lt;double&gt; posts updates to the context it was created on, here the UI
	/// thread.
	/// </summary>
	public IProgress<double> ProgressInvocator
	{
		get
		{
			var last_p = 0.0;
			var last_t = DateTime.MinValue;
			return new Progress<double>(p =>
			{
				var percent = 100.0 * p;
				// An update is dropped if it moves less than 0.1 percentage points or comes within
				// 0.2 s of the last one shown: after 50.0 shown, 0.5005 becomes 50.05 and is
				// skipped.
				if (Math.Abs(percent - last_p) < 0.1) return;

				var now = DateTime.Now;
				if ((now - last_t).TotalSeconds < 0.2) return;

				last_t = now;
				last_p = percent;
				BSTO.Model.Progress = percent;
			});
		}
	}

	public MainWindow()
	{
			
		InitializeComponent();

		// The countdown starts from the configured total minus the time already elapsed: 5000 ms
		// minus 2000 ms gives 3 s, shown as 00:00:03, 00:00:02, 00:00:01, 00:00:00.
		_time = TimeSpan.FromMilliseconds(ModernWindow.TimerMiliseconds - ModernWindow.Watch.Elapsed.TotalMilliseconds);
		_timer = new DispatcherTimer(new(0, 0, 1), DispatcherPriority.Normal, (_, _) =>
		{
			tbTime.Text = $"{_time:hh\\:mm\\:ss}";

			// The timer stops on the tick that shows zero.
			if (_time == TimeSpan.Zero) _timer.Stop();
			_time = _time.Add(TimeSpan.FromSeconds(-1));
		}, Application.Current.Dispatcher);
		_timer.Start();

		Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

		if (App.IsInDesignMode)
			return;

		this.Title = "Release CMS";

		// Reads the model once so its getter runs during construction, before the log and the
		// loading below use it.
		_ = BSTO.Model;

		_Log = Log.Pool["Main"];

		// Not awaited; the constructor returns while the failure list and the CAS-to-ATA database
		// load.
		InitializeAsync();
	}

	private async Task InitializeAsync()
	{
		await BSTO.Model.Async(bsto =>
		{
			bsto.SetFIMs(Properties.Settings.Default.ListOfFailuresFilePath);
		}).ConfigureAwait(true);
		await BSTO.Model.LoadCAS2ATAAsync(Properties.Settings.Default.CasAtaDatabaseFilePath).ConfigureAwait(true);

		// Makes WPF ask every command's CanExecute again, so buttons reflect the state after
		// loading.
		CommandManager.InvalidateRequerySuggested();
	}

	#region Command Handlers

	#region private void Command_Close_OnExecuted(object Sender, ExecutedRoutedEventArgs E)

	private void Command_Close_OnExecuted(object Sender, ExecutedRoutedEventArgs E) => Close();

	#endregion

	#region CommandBinding_OnCanExecute(object Sender, CanExecuteRoutedEventArgs E)

	/// <summary>
	/// Every command bound to this handler is enabled only while the program is idle in the IDE
	/// state.
	/// </summary>
	private void CommandBinding_OnCanExecute(object Sender, CanExecuteRoutedEventArgs E) => E.CanExecute = BSTO.Model.State == ProgramState.IDE;

	#endregion

	#region private void Command_Open_OnExecuted(object Sender, ExecutedRoutedEventArgs E)

	private async void Command_Open_OnExecuted(object Sender, ExecutedRoutedEventArgs E)
	{
		// Paths are relative to the working directory; the archive is preferred and the plain
		// script is the fallback.
		var demo_file = new FileInfo(@"Demo\Demo.tgz");
		if (!demo_file.Exists)
		{
			demo_file = new FileInfo(@"Demo\Demo.script");

			if (!demo_file.Exists)
			{
				Notifier.Show("Demo file not found", NotifyType.Warning);
				return;
			}
		}

		await Execute(demo_file);
	}

	#endregion

	#endregion

	#region IO Method

	private async Task Execute(FileInfo file)
	{
		_Log.Add(Properties.Resources.User_open_script_file, LogType.Information);

		// Resetting first leaves the model in IDE state with cleared data before the state
		// switches to Reading.
		ClearModel();

		_ScriptFile = file;

		// The same log entry is reused, its value overwritten at each step so it shows the latest
		// stage.
		var log_item = _Log.Add($"{Properties.Resources.Processing_script_file}:{_ScriptFile.FullName}", LogType.Information);

		if (!_ScriptFile.Exists)
		{
			log_item.Value = Properties.Resources.File_not_found;
			return;
		}

		var bsto = BSTO.Model;

		log_item.Value = bsto.Status = string.Format(Properties.Resources.str_ReadingOfDataFile__, GetFileNameWithoutExtension(_ScriptFile.FullName));
		bsto.State = ProgramState.Reading;

		log_item.Value = "Добавляю к списку последних использовавшихся файлов";
		Properties.Settings.AddRecentFile(_ScriptFile.FullName);

		log_item.Value = bsto.Status = string.Format(Properties.Resources.str_CreatingOfDataBase, GetFileName(_ScriptFile.FullName));

		this.Title = string.Format(Properties.Resources.str_MainWindowTextWithFile__, _ScriptFile.Name);

		// The using declaration closes the progress bar when the method ends, whether the run
		// finishes or throws.
		using var progress_bar = Notifier.ShowProgressBar("Read Script");
		// Yields so the window can draw the progress bar before the long script run starts.
		await TaskEx.YieldAsync();
		await bsto.ExecuteAsync(new Commands.Scripts.BSTO_Script(file), log_item, progress_bar, ProgressInvocator).ConfigureAwait(false);
		
		log_item.Value = Properties.Resources.Finished_reading_file;
	}

	#endregion

	#region private void ClearModel()

	private void ClearModel()
	{
		var log_item = _Log.Add("Clearing model state", LogType.Information);
		var bsto = BSTO.Model;
		bsto.Clear();
		Title = Properties.Resources.str_BSTO;

		log_item.Value = bsto.Status = Properties.Resources.str_BSTODataCleaningComplite;
		bsto.State = ProgramState.IDE;
	}

	#endregion

	#region private void Command_Configuration_OnExecuted(object Sender, ExecutedRoutedEventArgs E)

	private void Command_Configuration_OnExecuted(object Sender, ExecutedRoutedEventArgs E)
	{
		var bsto = BSTO.Model;
		// The state stays Configuring for the whole ShowWindow call, which the converter maps to
		// an indeterminate taskbar bar.
		bsto.State = ProgramState.Configuring;
		Views.Configuration.ConfigurationWindow.ShowWindow(this);
		bsto.State = ProgramState.IDE;
	}

	#endregion

	#region private void Popup_OnRecentFileSelected(object Sender, RoutedEventArgs E) => ((Popup)Sender).IsOpen = false;

	private void Popup_OnRecentFileSelected(object Sender, RoutedEventArgs E) => ((Popup)Sender).IsOpen = false;

	#endregion

	private void OnRecentFileContextMenuItem_Click(object Sender, RoutedEventArgs E)
	{
		if (Sender is not ContextMenu context_menu) return;
		// The context menu carries the recent file's path as its DataContext; blank paths are
		// ignored.
		if (context_menu.DataContext is not string command_file || string.IsNullOrWhiteSpace(command_file)) return;
		if (E.Source is not MenuItem item) return;

		var menu_item_name = item.Name;
		var file           = new FileInfo(command_file);
		switch (menu_item_name)
		{
			case "OpenDirectory_RecentFileMenu":
				new System.Diagnostics.Process
				{
					StartInfo = new(file.DirectoryName) { UseShellExecute = true }
				}.Start();
				break;
			case "CopyFilePath_RecentFileMenu": Clipboard.SetText(file.FullName); break;
			case "CopyDirectoryPath_RecentFileMenu": Clipboard.SetText(file.DirectoryName); break;
			// A clicked item with an empty name removes the path from the recent-file list and
			// saves the settings at once.
			case "": 
				var settings = Properties.Settings.Default;
				settings.RecentFiles.Remove(command_file);
				settings.Save();
				break;
		}
	}

	#region private void ProgressStateConverter(object Sender, ConverterEventArgs E)

	private void ProgressStateConverter(object Sender, ConverterEventArgs E)
	{
		// States not listed leave ConvertedValue as it was.
		switch (E.Value)
		{
			case ProgramState.IDE: E.ConvertedValue = TaskbarItemProgressState.None; break;
			case ProgramState.Reading:
			case ProgramState.Exporting: E.ConvertedValue = TaskbarItemProgressState.Normal; break;
			case ProgramState.Configuring: E.ConvertedValue = TaskbarItemProgressState.Indeterminate; break;
		}
	}

	#endregion

	private void OpenReportButton_OnClick(object Sender, RoutedEventArgs E)
	{
		var button      = (Button)E.Source;
		var report_file = new FileInfo(BSTO.Model.ReportFileName);
		// Neither button does anything if the report file does not exist yet.
		if (!report_file.Exists) return;

		switch (button.Name)
		{
			case "_OpenReportFileButton":
				new System.Diagnostics.Process
				{
					StartInfo = new(report_file.FullName) { UseShellExecute = true }
				}.Start();
				break;
			case "_OpenReportFolgerButton":
				new System.Diagnostics.Process
				{
					StartInfo = new(GetDirectoryName(report_file.FullName)!) { UseShellExecute = true }
				}.Start();
				break;
		}
	}

	#region TrayIcon events

	private void TrayIconMenuItem_OnClick(object Sender, RoutedEventArgs E)
	{
		switch (((MenuItem)E.Source).Name)
		{
			// Hide leaves the window minimized and out of the taskbar, until the tray icon brings it
			// back; Close closes it, and with OnMainWindowClose this ends the application.
			case "TrayIcon_MenuItem_Hide": WindowState = WindowState.Minimized; ShowInTaskbar = false; break;
			case "TrayIcon_MenuItem_Close": Close(); break;
			// Passes null arguments, which the configuration handler does not read.
			case "TrayIcon_MenuItem_Properties": Command_Configuration_OnExecuted(this, null); break;
		}
	}

	protected override void OnStateChanged(EventArgs e)
	{
		if (WindowState == WindowState.Minimized)
		{
			// Minimizing hides the taskbar button only when the setting asks for it; any other
			// state always shows it again.
			if (Properties.Settings.Default.HideWhenMinimizing)
				ShowInTaskbar = false;
		}
		else
		{
			ShowInTaskbar = true;
		}

		base.OnStateChanged(e);
	}

	/// <summary>
	/// The state the tray icon restores to; it starts as Maximized and nothing here changes it.
	/// </summary>
	private WindowState _PreviosWindowsState = WindowState.Maximized;

	private void TrayIcon_OnMouseClick(object Sender, RoutedEventArgs E)
	{
		// Acts only on a window that is both minimized and hidden from the taskbar, the state the
		// Hide menu item leaves.
		if (WindowState != WindowState.Minimized || ShowInTaskbar) return;

		WindowState    = _PreviosWindowsState;
		ShowInTaskbar = true;
	}

	#endregion

	#region On link to FIM clicked

	private void OnFIM_Selected(object Sender, MouseButtonEventArgs E)
	{
		var fims_file_path = Properties.Settings.Default.FIMsBasePath;
		if (System.StringExtensions.IsNullOrWhiteSpace(fims_file_path)) return;

		var fims_file = new FileInfo(fims_file_path);
		if (!fims_file.Exists) return;

		// The clicked element's DataContext must be a FIM_Info, whose string form is used as the
		// named destination.
		if (Sender is not FrameworkElement { DataContext: FIM_Info fim }) return;

		// Starts the reader in a new instance with the bookmarks pane open, jumping to the named
		// destination inside the configured FIMs PDF.
		ExternalPrograms.AcrobatReaderInfo.GetExecFile().Execute($"/n /A \"pagemode=bookmarks&nameddest={fim}\" \"{fims_file.FullName}\"");
	}

	#endregion
}
