using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Reactive;
using DominationLicenseUpdater.ViewModels;
using ReactiveUI;
using DominationLicenseUpdater.Views;

[assembly: AvaloniaTestApplication(typeof(DominationLicenseUpdater.Tests.Ui))]

namespace DominationLicenseUpdater.Tests;

/// <summary>
/// The program's App on Avalonia's headless platform, and helpers to run its UI thread.
/// </summary>
public static class Ui
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure(() => new App { ApplicationLifetime = Lifetime })
            .UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();

    private static readonly ClassicDesktopStyleApplicationLifetime Lifetime = new();

    /// <summary>
    /// Runs the UI thread's pending work, then more until the condition holds; fails after ten seconds.
    /// </summary>
    public static void WaitUntil(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        Dispatcher.UIThread.RunJobs();
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// A shown main window with the given content, as the desktop lifetime holds it (the stages take
    /// the clipboard from there).
    /// </summary>
    public static Window Show(object dataContext, Control? content = null)
    {
        var window = content == null ? new MainWindow { DataContext = dataContext } : new Window { DataContext = dataContext, Content = content };
        Lifetime.MainWindow = window;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>
    /// The main window on the start screen, with one of its wizards opened by the button bound to the
    /// given command.
    /// </summary>
    public static (Window Window, T Wizard) OpenWizard<T>(Func<MainViewModel, ReactiveCommand<Unit, Unit>> command)
    {
        var main = new MainViewModel();
        var window = Show(main);
        window.GetVisualDescendantsOf<Button>().Single(b => b.Command == command(main)).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        return (window, (T)(object)main.CurrentViewModel);
    }

    /// <summary>
    /// Every text the window shows.
    /// </summary>
    public static List<string> Texts(Visual root)
    {
        Dispatcher.UIThread.RunJobs();
        (root as Layoutable)?.UpdateLayout();
        return root.GetVisualDescendants().Select(v => v switch
        {
            TextBlock block => block.Text,
            TextBox box => box.Text,
            _ => null
        }).OfType<string>().ToList();
    }

    public static T Find<T>(Visual root) where T : Visual
    {
        (root as Layoutable)?.UpdateLayout();
        return root.GetVisualDescendants().OfType<T>().First(v => v.IsEffectivelyVisible);
    }

    public static List<T> GetVisualDescendantsOf<T>(this Visual root) => root.GetVisualDescendants().OfType<T>().ToList();

    /// <summary>
    /// Runs a command that must be able to run, as its button would.
    /// </summary>
    public static void Run(ReactiveCommand<Unit, Unit> command)
    {
        Assert.True(CanRun(command));
        command.Execute().Subscribe();
        WaitUntil(() => true);
    }

    public static bool CanRun(System.Windows.Input.ICommand command) => command.CanExecute(null);

    public static string Servers()
    {
        var path = Path.Combine(Path.GetTempPath(), $"servers-{Guid.NewGuid():N}.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-servers.json"), path);
        Environment.SetEnvironmentVariable("NETVIDEO_SERVERS", path);
        return path;
    }
}
