/*
 * Drives a step-by-step update wizard over IStage objects, starting at a FirstStageViewModel with
 * no previous stage. The Next and Prev commands replace CurrentStage with what the current stage
 * returns from Next() or Prev(). When that result is null the wizard is over and
 * CloseUpdateVideoServer is raised. Each command is enabled only while the current stage reports
 * CanNext or CanPrev as true.
 */
using System;
using System.Reactive;
using DominationLicenseUpdater.Infrastructure;
using DominationLicenseUpdater.ViewModels.VideoServer;
using ReactiveUI;

namespace DominationLicenseUpdater;

public class MainVideoServerUpdateViewModel : ViewModelBase, IDisposable
{
    public event EventHandler CloseUpdateVideoServer;
    
    private IStage _currentStage;
    
    public IStage CurrentStage
    {
        get => _currentStage;
        private set
        {
            this.RaiseAndSetIfChanged(ref _currentStage, value);
        }
    }

    private void OnNextStageCommandExecuted()
    {
        // A null result from the stage ends the wizard instead of leaving an empty view.
        CurrentStage = CurrentStage?.Next();
        if (CurrentStage == null)
            CloseUpdateVideoServer?.Invoke(this, EventArgs.Empty);
    }

    private void OnPrevStageCommandExecuted()
    {
        CurrentStage = CurrentStage?.Prev();
        if (CurrentStage == null)
            CloseUpdateVideoServer?.Invoke(this, EventArgs.Empty);
    }

    public ReactiveCommand<Unit, Unit> NextStageCommand { get; }

    /// <summary>
    /// WhenAnyValue follows the property chain, so both a new CurrentStage and a CanNext change
    /// notification from the stage re-evaluate whether Next is allowed.
    /// </summary>
    private IObservable<bool> canNextStageCommandExecute =>
        this.WhenAnyValue(vm => vm.CurrentStage.CanNext);

    public ReactiveCommand<Unit, Unit> PrevStageCommand { get; }

    private IObservable<bool> canPrevStageCommandExecute =>
        this.WhenAnyValue(vm => vm.CurrentStage.CanPrev);

    public MainVideoServerUpdateViewModel()
    {
        CurrentStage = new FirstStageViewModel(null);
        NextStageCommand = ReactiveCommand.Create(OnNextStageCommandExecuted, canNextStageCommandExecute);
        PrevStageCommand = ReactiveCommand.Create(OnPrevStageCommandExecuted, canPrevStageCommandExecute);
    }

    public void Dispose()
    {
        NextStageCommand.Dispose();
        PrevStageCommand.Dispose();
    }
}
