/*
 * Base for license panels that can be dismissed; Close and CloseCommand both raise Closed and
 * leave removing the panel to subscribers.
 */
using System;
using System.Windows.Input;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal abstract class ClosableViewModel : ViewModelBase
{
    public ICommand CloseCommand { get; }
    
    public event EventHandler Closed;
    
    public void Close()
    {
        Closed?.Invoke(this, EventArgs.Empty);
    }

    protected ClosableViewModel()
    {
        CloseCommand = ReactiveCommand.Create(Close);
    }
}
