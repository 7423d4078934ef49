using DominationLicenseUpdater.Infrastructure;

namespace DominationLicenseUpdater.ViewModels.VideoServer;

/// <summary>
/// The vendor's licence typed, pasted or loaded from a file, checked as the Guardant stage of the
/// same name checks an answer. Next installs it on the server of the connection.
/// </summary>
class ContinueUpdatingStageViewModel : Guardant.ContinueUpdatingStageViewModel
{
    private readonly ConnectionInfo _connectionInfo;

    public ContinueUpdatingStageViewModel(IStage prevStage, ConnectionInfo connectionInfo) : base(prevStage, null)
    {
        _connectionInfo = connectionInfo;
    }

    protected override string FileExtension => "txt";

    public override IStage Next()
    {
        return new FinishUpdatingStageViewModel(this, ResultText, _connectionInfo);
    }
}
