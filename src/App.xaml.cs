/*
 * Sets up logging and crash reporting in the constructor, before any window exists, then builds
 * the service provider and loads the XAML. The crash reporter calls back into CrashDialog.Show to
 * ask the player and into CloseAfterCrash to silence and hide the game first. Once the first
 * window is open and the dispatcher is idle, reports saved by earlier runs are offered or sent.
 */
using System.Windows;
using System.Windows.Threading;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using BravoTra.Diagnostics;

using Microsoft.Extensions.DependencyInjection;

namespace IslandGolf;

public partial class App : System.Windows.Application
{
    private const string Build = "Website build";

    public App()
    {
        AppLog.Init("IslandGolf");
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
        AppLog.Info(StoreLicense.IsPackaged ? "Store build" : Build);

        CrashReporter.Ask = CrashDialog.Show;
        CrashReporter.BeforeClose = CloseAfterCrash;
        if (!System.Diagnostics.Debugger.IsAttached)
        {
            // Hooked only without a debugger, so developers still break on the exception. Marking
            // it handled stops WPF from ending the process before Fatal has saved the report and
            // asked; Shutdown(1) then exits with a failure code.
            DispatcherUnhandledException += (_, e) =>
            {
                e.Handled = true;
                CrashReporter.Fatal(e.Exception, "UI", canAsk: true);
                Shutdown(1);
            };
        }

        // Services is assigned before InitializeComponent, so it is already available while the
        // XAML loads.
        Services = ConfigureServices();
        InitializeComponent();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Send old unsent reports once the game has opened and is idle.
        Dispatcher.InvokeAsync(async () =>
        {
            await CrashReporter.SendPendingAsync();
            // The test crash is queued as its own dispatcher call, because an exception thrown
            // inside this async lambda would only fault the returned task and would never reach
            // DispatcherUnhandledException.
            if (CrashReporter.TestCrashRequested)
                Dispatcher.BeginInvoke(CrashReporter.ThrowTestCrash);
        }, DispatcherPriority.ApplicationIdle);
    }

    /// <summary>Quiet everything and hide the crashed program, so the dialog asks on a clean screen.</summary>
    private void CloseAfterCrash()
    {
        // Each step is wrapped separately, so a failure is logged and the remaining steps still
        // run.
        void Quiet(Action step) { try { step(); } catch (Exception e) { AppLog.Warn("Closing after the crash", e); } }
        Quiet(SoundEffects.StopAll);
        Quiet(() => { foreach (var w in Windows.OfType<GameWindow>()) w.StopMusic(); });
        Quiet(() => { foreach (System.Windows.Window w in Windows) w.Hide(); });
    }

    public static new App Current => (App)System.Windows.Application.Current;

    public IServiceProvider Services { get; }

    private static IServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();

        services.AddSingleton<DirectLicence>();
        services.AddSingleton<StoreLicense>();
        services.AddSingleton<UserSettings>();
        services.AddSingleton<UpdateCheck>();
        services.AddSingleton<ClubhouseViewModel>();
        services.AddSingleton<GameViewModel>();

        return services.BuildServiceProvider();
    }

}
