using System;
using Avalonia;
using Avalonia.ReactiveUI;
using DominationLicenseUpdater.Cli;
using GuardantShared;

namespace DominationLicenseUpdater;

internal static class Program
{
    /// <summary>
    /// The Guardant API is started first and cleaned up on exit. Where it refuses to start (an Arm
    /// machine), the window still opens and each key call reports the refusal. With arguments the
    /// headless CLI runs instead of the window.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        GuardantUpdateLifetime guardant = null;
        try
        {
            GuardantUpdate.Instance.EnsureInit();
            guardant = new GuardantUpdateLifetime();
        }
        catch (Exception)
        {
        }

        using (guardant)
        {
            if (args.Length > 0)
                return CommandLine.Run(args, new GuardantDongleApi(), Console.Out, Console.Error);

            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            return 0;
        }
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace().UseReactiveUI();
}
