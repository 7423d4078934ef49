using System;
using System.Reactive;
using DominationLicenseUpdater.ViewModels.Guardant;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels;

/// <summary>
/// The start screen. Each button opens its wizard over it; a wizard that closes brings it back.
/// </summary>
public class MainViewModel : ViewModelBase
{
    private ViewModelBase _currentViewModel;

    public ViewModelBase CurrentViewModel
    {
        get => _currentViewModel;
        private set => this.RaiseAndSetIfChanged(ref _currentViewModel, value);
    }

    public ReactiveCommand<Unit, Unit> UpdateGuardantCommand { get; }

    public ReactiveCommand<Unit, Unit> UpdateVideoServerCommand { get; }

    public MainViewModel()
    {
        UpdateGuardantCommand = ReactiveCommand.Create(() =>
        {
            var wizard = new MainGuardantUpdateViewModel();
            wizard.CloseUpdateGuardant += (_, _) => Close(wizard);
            CurrentViewModel = wizard;
        });
        UpdateVideoServerCommand = ReactiveCommand.Create(() =>
        {
            var wizard = new MainVideoServerUpdateViewModel();
            wizard.CloseUpdateVideoServer += (_, _) => Close(wizard);
            CurrentViewModel = wizard;
        });
    }

    /// <summary>
    /// Brings the start screen back and disposes the wizard that closed.
    /// </summary>
    private void Close(IDisposable wizard)
    {
        CurrentViewModel = null;
        wizard.Dispose();
    }
}
