/*
 * The first wizard stage; it starts with both navigation directions enabled and carries the dongle
 * forward. Next reads IsNewUpdate and builds either a new-update stage or a continue-updating
 * stage, passing itself as the previous stage.
 */
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant;

class FirstStageViewModel : StageViewModel
{
    public override bool CanNext { get; set; } = true;
    public override bool CanPrev { get; set; } = true;
    public DongleInfo DongleInfo { get; }

    private bool _isNewUpdate = true;

    public bool IsNewUpdate
    {
        get => _isNewUpdate;
        set => this.RaiseAndSetIfChanged(ref _isNewUpdate, value);
    }

    public FirstStageViewModel(IStage prevStage, DongleInfo dongleInfo) : base(prevStage)
    {
        DongleInfo = dongleInfo;
    }

    public override IStage? Next()
    {
        // A new next-stage object is built on every call, using whatever value IsNewUpdate holds
        // at that moment.
        IStage nextStage = IsNewUpdate ? new NewUpdateStageViewModel(this, DongleInfo)
                                       : new ContinueUpdatingStageViewModel(this, DongleInfo);

        return nextStage;
    }
}
