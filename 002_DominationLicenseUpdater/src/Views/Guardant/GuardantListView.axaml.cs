/*
 * Loads the view's markup and, when a button is tapped, runs the license-info command of the item
 * view model bound to that button.
 */
using Avalonia.Controls;
using Avalonia.Input;
using DominationLicenseUpdater.ViewModels.Guardant;

namespace DominationLicenseUpdater.Views.Guardant;

public partial class GuardantListView : UserControl
{
    public GuardantListView()
    {
        InitializeComponent();
    }

    private void InputElement_OnTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Button button)
        {
            if (button.DataContext is GuardantInfoViewModel vm)
            {
                // Taps from anything but a button bound to that view model are ignored, and the
                // command runs only when it reports it can execute.
                if (vm.ShowLicenseInfoCommand.CanExecute(null))
                    vm.ShowLicenseInfoCommand.Execute(null);
            }
        }
    }
}
