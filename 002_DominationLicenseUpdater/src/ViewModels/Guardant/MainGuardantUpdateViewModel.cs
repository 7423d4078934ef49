/*
 * Drives the Guardant update wizard as a chain of IStage objects. It starts at
 * GuardantListViewModel, whose dongle search runs on a thread-pool task, and moves with the next
 * and previous commands. Each command is enabled from the current stage's CanNext or CanPrev,
 * observed through WhenAnyValue so that replacing the stage re-evaluates it. When a stage step
 * yields null, CloseUpdateGuardant is raised so the host can close the wizard.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;
using GuardantShared;
using NetVideo.Guardant.Domain;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant;

internal class MainGuardantUpdateViewModel : ViewModelBase, IDisposable
{
    private IStage _currentStage;

    public event EventHandler? CloseUpdateGuardant;

    public IStage CurrentStage
    {
        get => _currentStage;
        private set => this.RaiseAndSetIfChanged(ref _currentStage, value);
    }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NextStageCommand { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PrevStageCommand { get; }

    /// <summary>
    /// The property chain is re-subscribed whenever CurrentStage changes, so the flag of the new
    /// stage is the one observed.
    /// </summary>
    private IObservable<bool> canNextStageCommandExecute => this.WhenAnyValue(vm => vm.CurrentStage.CanNext);

    private IObservable<bool> canPrevStageCommandExecute => this.WhenAnyValue(vm => vm.CurrentStage.CanPrev);

    private void OnNextStageCommandExecuted()
    {
        // A null next stage, as GuardantListViewModel returns with no selection, ends the wizard.
        CurrentStage = CurrentStage?.Next();
        if (CurrentStage == null)
            CloseUpdateGuardant?.Invoke(this, EventArgs.Empty);
    }

    private void OnPrevStageCommandExecuted()
    {
        CurrentStage = CurrentStage?.Prev();
        if (CurrentStage == null)
            CloseUpdateGuardant?.Invoke(this, EventArgs.Empty);
    }

    public MainGuardantUpdateViewModel()
    {
        GuardantListViewModel stage = new GuardantListViewModel(null);
        // The search is started without awaiting, so the stage is shown at once with Searching
        // true.
        Task.Run(stage.InitializeAsync);
        CurrentStage = stage;
        
        NextStageCommand = ReactiveCommand.Create(OnNextStageCommandExecuted, canNextStageCommandExecute);
        PrevStageCommand = ReactiveCommand.Create(OnPrevStageCommandExecuted, canPrevStageCommandExecute);
    }
    
    public void Dispose()
    {
        
    }
}
