using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Notification.Wpf;
using Notification.Wpf.Classes;

namespace FendeVel.Utilities.WPF.Notifications;

public enum NotifyType
{
    Information,
    Success,
    Warning,
    Error,
}

/// <summary>
/// The product's messages to the user: toasts at the bottom right of the screen, a progress notice
/// with a cancel button, and a window for long texts. Callable from any thread; without a running
/// WPF application nothing is shown.
/// </summary>
public static class Notifier
{
    private static readonly INotificationManager __Manager = new NotificationManager();

    /// <summary>
    /// Shows a toast (the common call, of one to four arguments; it names no WPF type, so its callers
    /// load without WPF, and in a process without WPF, as the tests', it shows nothing).
    /// </summary>
    public static void Show(string message, NotifyType type = NotifyType.Information, string title = null, TimeSpan? expirationTime = null)
    {
        if (WpfLoaded) ShowToast(message, type, title, expirationTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowToast(string message, NotifyType type, string title, TimeSpan? expirationTime) =>
        Show(message, type, title, expirationTime, areaName: "");

    /// <summary>Whether WPF runs in this process (a WPF application loads it before anything calls here)</summary>
    private static bool WpfLoaded => AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");

    /// <summary>
    /// Shows a toast. A null <paramref name="expirationTime"/> closes it after a few seconds. The
    /// toast goes to the screen, whatever <paramref name="areaName"/> is given.
    /// </summary>
    public static void Show(
        string message,
        NotifyType type,
        string title,
        TimeSpan? expirationTime,
        string areaName = "",
        NotificationTextTrimType trimType = NotificationTextTrimType.NoTrim,
        uint rowsCount = 2,
        Action onClick = null,
        Action onClose = null,
        RoutedEventHandler leftButtonAction = null,
        object leftButtonContent = null,
        RoutedEventHandler rightButtonAction = null,
        object rightButtonContent = null,
        bool closeOnClick = true,
        Brush background = null) =>
        __Manager.Show(title ?? string.Empty, message, ToNotificationType(type), expirationTime, trimType, rowsCount,
            onClick, onClose, leftButtonAction, leftButtonContent, rightButtonAction, rightButtonContent, closeOnClick, background);

    /// <summary>Shows the error's message, titled with the error's type.</summary>
    public static void Show(Exception error) =>
        Show(error.Message, NotifyType.Error, error.GetType().Name, TimeSpan.FromSeconds(10), trimType: NotificationTextTrimType.AttachIfMoreRows, rowsCount: 5);

    public static void ShowCancellation() =>
        Show("Operation was cancelled", NotifyType.Warning, "Cancellation", TimeSpan.FromSeconds(5));

    /// <summary>
    /// A toast asking the user: the ok or cancel action runs when its button is pressed. A toast
    /// that expires runs neither; without <paramref name="expirationTime"/> it waits for an answer.
    /// </summary>
    public static void ShowButtonWindow(
        string message,
        string title,
        RoutedEventHandler okAction,
        string okText,
        RoutedEventHandler cancelAction,
        string cancelText,
        TimeSpan? expirationTime = null) =>
        Show(message, NotifyType.Information, title, expirationTime ?? TimeSpan.MaxValue,
            leftButtonAction: okAction, leftButtonContent: okText ?? "Ok",
            rightButtonAction: cancelAction, rightButtonContent: cancelText ?? "Cancel",
            closeOnClick: false);

    /// <summary>
    /// Tells that a file was written, with buttons that open it and its folder. Clicking the toast
    /// opens the file, or the folder when <paramref name="openFolderOnClick"/> is set.
    /// </summary>
    public static void ShowFilePopUpMessage(string filePath, bool openFolderOnClick = false) =>
        Show(filePath, NotifyType.Success, Path.GetFileName(filePath), TimeSpan.FromSeconds(10),
            onClick: () => { if (openFolderOnClick) OpenFolder(filePath); else OpenFile(filePath); },
            leftButtonAction: (_, _) => OpenFile(filePath), leftButtonContent: "Open",
            rightButtonAction: (_, _) => OpenFolder(filePath), rightButtonContent: "Folder");

    /// <summary>A window showing a long text (an error's details) that the user can read and copy.</summary>
    public static void ShowDataWindow(string title, string text) =>
        Application.Current?.Dispatcher.BeginInvoke(() => new Window
        {
            Title = title,
            Width = 700,
            Height = 450,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new TextBox
            {
                Text = text,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                FontFamily = new FontFamily("Consolas"),
            },
        }.Show());

    /// <summary>
    /// Shows a progress notice until disposed. It takes reports of (percent, text, title, show the
    /// bar): a null part keeps what is shown, a null percent runs the bar without a value. Its
    /// <c>Cancel</c> token is cancelled by the cancel button. Without WPF in the process the notice
    /// shows nothing.
    /// </summary>
    public static NotifierProgress<(double? Value, string Message, string Title, bool? ShowProgress)> ShowProgressBar(
        string title,
        bool showCancelButton = true,
        bool showProgress = true,
        string areaName = "",
        bool trimText = false,
        uint defaultRowsCount = 1,
        string baseWaitingMessage = "Elapsed time") =>
        WpfLoaded
            ? __Manager.ShowProgressBar(title, showCancelButton, showProgress, trimText, defaultRowsCount, baseWaitingMessage)
            : new(_ => { }, () => { });

    private static NotificationType ToNotificationType(NotifyType Type) => Type switch
    {
        NotifyType.Success => NotificationType.Success,
        NotifyType.Warning => NotificationType.Warning,
        NotifyType.Error => NotificationType.Error,
        _ => NotificationType.Information,
    };

    private static void OpenFile(string FilePath) => Start(new ProcessStartInfo(FilePath) { UseShellExecute = true });

    private static void OpenFolder(string FilePath) => Start(new ProcessStartInfo("explorer.exe", $"/select,\"{FilePath}\""));

    private static void Start(ProcessStartInfo Info)
    {
        try
        {
            Process.Start(Info);
        }
        catch (Exception e)
        {
            Show(e);
        }
    }
}
