/*
 * Sets up the WPF application: localization, handlers for unhandled exceptions, and a lazily built
 * generic host that holds the services. The constructor hooks the exception handlers and picks the
 * startup culture from saved settings and command-line flags. The static __Hosting field is built
 * on first access and shared by Services, OnStartup and OnExit. Startup loads the theme, starts
 * the host and then fills the task service; exit saves the theme, then stops and disposes the
 * host.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using MathCore.Annotations;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using ReleaseCMS.DEMO.Service.Interfaces.Range;
using ReleaseCMS.DEMO.Service.Interfaces.Task;
using ReleaseCMS.DEMO.Service.Implementations.Range;
using ReleaseCMS.DEMO.Service.Implementations.Task;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Service;
using ReleaseCMS.DEMO.Entities;

using StyledWindow.WPF.Commands;

using Culture = FendeVel.Localization.LocalizationManager;

namespace ReleaseCMS.DEMO;

public sealed partial class App
{
    private static IHost? __Hosting;

    private static void SetCulture()
    {
        // Culture names coming from ThemeEx go through the same localization manager, so the
        // handlers below see those changes too.
        ThemeEx.ChangeCulture += cn => Culture.ChangeCulture(new CultureInfo(cn));
        Culture.CultureChanging += OnCultureChanging;
        Culture.CultureChanged += (_, e) =>
        {
            DEMO.Properties.Settings.Default.Culture = e.NewCulture.Name;
            DEMO.Properties.Settings.Default.Save();
        };
        var culture = DEMO.Properties.Settings.Default.Culture;
        // An empty saved value falls back to "ru-RU". The flags then override the saved value:
        // saved "en-US" with "-rus" gives "ru-RU". When both flags are given, "-en" wins because
        // it is checked first.
        var def_culture = culture == string.Empty ? "ru-RU" : culture;
        var args = Environment.GetCommandLineArgs();
        if (args.Contains("-en"))
            def_culture = "en-US";
        else if (args.Contains("-rus"))
            def_culture = "ru-RU";
        // The handlers are subscribed before this call so that the first culture change can reach
        // them.
        SetCulture(def_culture);
    }

    private static void OnCultureChanging([CanBeNull] object Sender, [NotNull] Culture.CultureChangedEventArgs E)
    {
        DEMO.Properties.Resources.Culture = E.NewCulture;
    }

    /// <summary>
    /// CultureInfo.GetCultureInfo throws CultureNotFoundException for an unknown name.
    /// </summary>
    public static void SetCulture([NotNull] string CultureName) => Culture.ChangeCulture(CultureInfo.GetCultureInfo(CultureName));

    public App()
    {
        // Both handlers are attached before any startup work, so failures while the culture is set
        // are covered too.
        AppDomain.CurrentDomain.UnhandledException += OnExceptionUnhandled;
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        SetCulture();
    }

    private static void OnDispatcherUnhandledException([CanBeNull] object Sender, [NotNull] DispatcherUnhandledExceptionEventArgs E) { }

    private static void OnExceptionUnhandled([CanBeNull] object Sender, [NotNull] System.UnhandledExceptionEventArgs E)
    {
        // Services goes through Hosting, so if the host does not exist yet it is built here.
        var logger = Services.GetRequiredService<ILogger<App>>();
        logger?.LogError("Exception:\r\n{0}", E.ExceptionObject);
        var msg = E.ExceptionObject.ToString();
        Trace.Fail("Необработанное исключение", msg);
    }

    public static bool IsInDesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

    [NotNull]
    internal static DEMO.Properties.Settings Settings => DEMO.Properties.Settings.Default;

    [CanBeNull]
    public static Window? ActiveWindow => Current.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive);

    [CanBeNull]
    public static Window? FocusedWindow => Current.Windows.Cast<Window>().FirstOrDefault(w => w.IsFocused);

    /// <summary>
    /// A focused window takes priority, with the active window as the fallback.
    /// </summary>
    [CanBeNull]
    public static Window? CurrentWindow => (FocusedWindow ?? ActiveWindow);

    public static IServiceProvider Services => Hosting.Services;

    /// <summary>
    /// The host is built once from the process arguments and then reused.
    /// </summary>
    public static IHost Hosting => __Hosting ??= CreateHostBuilder(Environment.GetCommandLineArgs()).Build();

    public static IHostBuilder CreateHostBuilder(string[] args) => Host.CreateDefaultBuilder(args)
       .ConfigureServices(ConfigureServices);

    private static void ConfigureServices(HostBuilderContext host, IServiceCollection services)
    {
        var db_connection = host.Configuration["Database"];

        // This is an open generic registration: any IPage<T> resolves to a new PageItems<T> in
        // each scope.
        services.AddScoped(typeof(MathCore.EF7.Interfaces.Repositories.IPage<>), typeof(PageItems<>));

        services.AddLogging(sp => sp.SetMinimumLevel(LogLevel.Information));

        services.AddSingleton<Notification.Wpf.INotificationManager, Notification.Wpf.NotificationManager>();

        services.AddSingleton<ACARS.Service.IAcarsReaderService, ACARS.Service.AcarsReaderService>();

        services.AddSingleton<ITaskService, TaskService>();
        services.AddSingleton<ITaskFiltersService, TaskFiltersService>();

        services.AddSingleton<IRangePracticsService, RangePracticsService>();

        services.RegisterViewModels();

        services.AddSingleton(DEMO.Properties.Settings.Default);
    }

    private static void RegisterBstoRepositories(IServiceCollection services) { }

    protected override async void OnStartup(StartupEventArgs e)
    {
        // The host is built before the working directory changes. CreateDefaultBuilder takes its
        // content root from the current directory, so configuration is found relative to the
        // launch directory.
        var host = Hosting;

        // Relative paths used from here on resolve against the executable's folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

        // ConfigureAwait(true) resumes on the UI thread, which base.OnStartup needs.
        await ThemeEx.LoadThemeAsync().ConfigureAwait(true);

        base.OnStartup(e);

        await host.StartAsync();

        // The task database (its cache, else the Excel database) that faults take their tasks from.
        Services.GetRequiredService<ITaskService>().InitServiceData();
    }

    protected override async void OnExit(ExitEventArgs e)
    {
        // The theme is saved while the host is still running.
        await ThemeEx.SaveThemeAsync().ConfigureAwait(true);
        base.OnExit(e);
        var host = Hosting;
        // The host is disposed even when StopAsync throws.
        try { await host.StopAsync(); }
        finally { host.Dispose(); }
    }
}
