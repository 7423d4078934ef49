using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using ReactiveUI;

namespace DominationLicenseUpdater;

public class ViewModelBase : ReactiveObject
{
    /// <summary>
    /// The main window's clipboard; null without a desktop window.
    /// </summary>
    protected static IClipboard Clipboard =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Clipboard;
}
