using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DominationLicenseUpdater.Infrastructure;
using NetVideo;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer;

/// <summary>
/// The last stage: installs the vendor's licence on the server as soon as it is created, and says
/// so or shows the error.
/// </summary>
class FinishUpdatingStageViewModel : StageViewModel
{
    private static readonly TimeSpan InstallTimeout = TimeSpan.FromSeconds(8);

    private string _resultText = "";
    private string _errorText = "";
    private bool _isUpdating;

    public string ResultText
    {
        get => _resultText;
        private set => this.RaiseAndSetIfChanged(ref _resultText, value);
    }

    public string ErrorText
    {
        get => _errorText;
        private set => this.RaiseAndSetIfChanged(ref _errorText, value);
    }

    public bool IsUpdating
    {
        get => _isUpdating;
        private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
    }

    public override bool CanNext { get; set; } = true;

    public override bool CanPrev { get; set; } = true;

    public FinishUpdatingStageViewModel(IStage prevStage, string licenseText, ConnectionInfo connectionInfo) : base(prevStage)
    {
        NextIsCloseApp = true;
        InstallAsync(licenseText, connectionInfo);
    }

    /// <summary>
    /// The licence is installed only on the server it was made for: the one whose description
    /// (INN and key) matches the one in the licence.
    /// </summary>
    private async void InstallAsync(string licenseText, ConnectionInfo connectionInfo)
    {
        IsUpdating = true;
        try
        {
            LicenseContainer container;
            try
            {
                container = LicenseContainer.Decode(licenseText);
            }
            catch (Exception)
            {
                throw new InvalidHashException();
            }

            using var cancellation = new CancellationTokenSource(InstallTimeout);
            var connection = new UpdateConnection(connectionInfo.Host, connectionInfo.Port,
                new NetworkCredential("root", connectionInfo.Password));
            await connection.ConnectAsync(cancellation.Token);
            try
            {
                if (!container.ServerDescription.IsCompatible(new ServerDescription { Inn = connection.Inn, RKey = connection.RKey }))
                    throw new IncompatibleServerException();

                await connection.InstallLicenseAsync(container.License, cancellation.Token);
            }
            finally
            {
                connection.Close();
            }

            ResultText = "Лицензия успешно установлена на сервер.";
            // The licence is on the server: going back would only offer to install it again.
            CanPrev = false;
            this.RaisePropertyChanged(nameof(CanPrev));
        }
        catch (Exception ex) when (ex is InvalidHashException or IncompatibleServerException)
        {
            ErrorText = ex.Message;
        }
        catch (Exception ex)
        {
            ErrorText = FirstStageViewModel.ConnectionErrorMessage(ex, connectionInfo);
        }

        IsUpdating = false;
    }
}
