namespace DominationLicenseUpdater.Infrastructure;

/// <summary>
/// A wizard's page. Prev returns the page it was made from; a page with none ends the wizard.
/// </summary>
public abstract class StageViewModel : ViewModelBase, IStage
{
    private readonly IStage _prevStage;

    protected StageViewModel(IStage prevStage)
    {
        _prevStage = prevStage;
    }

    public virtual IStage Next() => null;

    public IStage Prev() => _prevStage;

    public virtual bool CanNext { get; set; }

    public virtual bool CanPrev { get; set; }

    public bool NextIsCloseApp { get; set; }
}
