using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using DominationLicenseUpdater.ViewModels;
using DominationLicenseUpdater.ViewModels.Guardant;
using DominationLicenseUpdater.Views;

namespace DominationLicenseUpdater;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // The feature icons are made from this application's resources, on the UI thread.
        _ = ImagesResources.InitializeAsync();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel() };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
