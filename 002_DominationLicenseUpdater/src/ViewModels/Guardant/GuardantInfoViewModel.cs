/*
 * Shows one dongle's program name and ID and, on command, reads the dongle's license block and
 * turns it into a closable license view model. The command starts a background read, and on
 * success the raw bytes are posted to the UI thread. There DeserializeData picks a serializer by
 * dongle number and sets LicenseData. Either the panel's Closed event or Dispose goes through
 * ClearLicenseData, which unhooks the handler and nulls the property.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;
using GuardantShared;
using NetVideo.Analytics.SDK;
using NetVideo.Guardant.Domain;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant;

record DongleInfo(DongleId Id, DongleNumber ProgramNumber)
{
    public DongleId Id { get; init; } = Id;
    public DongleNumber ProgramNumber { get; init; } = ProgramNumber;
}

class GuardantInfoViewModel : ViewModelBase
{
    /// <summary>
    /// One builder is handed to every reporter this view model creates, and nothing here clears it.
    /// </summary>
    private readonly StringBuilder _errors;
    private ClosableViewModel? _licenseData;

    public DongleInfo DongleInfo { get; }
    public string ProgramName { get; }

    public DongleNumber DongleNumber => DongleInfo.ProgramNumber;
    public DongleId DongleId => DongleInfo.Id;
    public string DongleIdText => DongleId.ToString();

    public ClosableViewModel? LicenseData
    {
        get => _licenseData;
        set => this.RaiseAndSetIfChanged(ref _licenseData, value);
    }

    public ICommand ShowLicenseInfoCommand { get; }

    public GuardantInfoViewModel(DongleInfo dongleInfo)
    {
        DongleInfo = dongleInfo;
        ShowLicenseInfoCommand = ReactiveCommand.Create(GetLicenseInfo);
        ProgramName = DescriptionResources.GetDongleNameDescription(dongleInfo.ProgramNumber);
        _errors = new StringBuilder();
    }

    /// <summary>
    /// Returns at once and runs the dongle read on a thread-pool task, so the UI is not blocked. If
    /// TryReadDataDongle fails, nothing is shown and LicenseData keeps its previous value.
    /// </summary>
    private void GetLicenseInfo()
    {
        Task.Run(() =>
        {
            // The read takes the ID and number by ref. Decoding still uses the DongleNumber and DongleId
            // properties, not whatever the read writes back.
            byte dongleNumber = (byte)DongleNumber;
            uint dongleId = DongleId.InternalId;

            if (GuardantUpdate.Instance.TryReadDataDongle(ref dongleId,
                ref dongleNumber, out var algorithmVersion,
                out var data,
                out _,
                2906))
            {
                // Decoding is posted to the UI thread because it sets LicenseData, and bound views
                // consume that change notification.
                Dispatcher.UIThread.Post(() => DeserializeData(DongleNumber, DongleId, algorithmVersion, data));
            }
        });
    }

    /// <summary>
    /// Each branch matches one DongleNumber, so at most one runs, and only the Enterprise branch
    /// also takes the algorithm version. An unmatched number or a failed TryDeserialize leaves
    /// LicenseData unchanged, and each attempt uses a reporter built over _errors.
    /// </summary>
    private void DeserializeData(DongleNumber dongleNumber,
                                 DongleId dongleId,
                                 byte dongleVersion,
                                 byte[] data)
    {
        if (dongleNumber == DongleNumber.Enterprise)
        {
            LicenseSerializerReporter reporter = new(_errors);
            bool result = EnterpriseLicenseSerializer.TryDeserialize(data,
                dongleVersion,
                dongleId,
                out EnterpriseLicenses? enterpriseLicenses,
                reporter);

            if (result)
            {
                LicenseData = new EnterpriseLicenseDataViewModel(dongleId,
                    enterpriseLicenses);

                // Subscribing here lets closing the panel clear LicenseData.
                LicenseData.Closed += LicenseDataOnClosed;
            }
        }

        if (dongleNumber == DongleNumber.Analytics)
        {
            LicenseSerializerReporter reporter = new(_errors);
            bool result = AnalyticsLicenseSerializer.TryDeserialize(data,
                dongleId,
                out AnalyticsLicenses? analyticsLicenses,
                reporter);

            if (result)
            {
                LicenseData = new AnalyticsLicenseDataViewModel(dongleId,
                    analyticsLicenses);

                LicenseData.Closed += LicenseDataOnClosed;
            }
        }

        if (dongleNumber == DongleNumber.Nvr)
        {
            LicenseSerializerReporter reporter = new(_errors);

            bool result = NVRLicenseSerializer.TryDeserialize(data,
                dongleId,
                out NvrLicenses? nvrLicenses,
                reporter);

            if (result)
            {
                LicenseData = new NVRLicenseDataViewModel(dongleId, nvrLicenses);
                LicenseData.Closed += LicenseDataOnClosed;
            }
        }

        if (dongleNumber == DongleNumber.Middleware)
        {
            LicenseSerializerReporter reporter = new(_errors);
            // Middleware uses the single-program overload with ProgramNumber.Middleware and gets
            // one FirmwareData. The LicenseServer branch below uses the overload that yields an
            // array of them.
            bool result = UniversalLicenseSerializer.TryDeserialize(data,
                dongleId,
                ProgramNumber.Middleware,
                out FirmwareData? firmwareData,
                reporter);

            if (result)
            {
                LicenseData = new MiddlewareLicenseDataViewModel(dongleId,
                    firmwareData);

                LicenseData.Closed += LicenseDataOnClosed;
            }
        }

        if (dongleNumber == DongleNumber.LicenseServer)
        {
            LicenseSerializerReporter reporter = new(_errors);

            bool result = UniversalLicenseSerializer.TryDeserialize(data,
                dongleId,
                out FirmwareData[]? firmwareDatas,
                reporter);

            if (result)
            {
                LicenseData = new UniversalLicenseDataViewModel(dongleId,
                    firmwareDatas);

                LicenseData.Closed += LicenseDataOnClosed;
            }
        }
    }

    private void LicenseDataOnClosed(object? sender, EventArgs e)
    {
        ClearLicenseData();
    }

    /// <summary>
    /// The handler is detached before the reference is dropped, so the old panel no longer holds
    /// this view model through its Closed event.
    /// </summary>
    private void ClearLicenseData()
    {
        if (LicenseData != null)
        {
            LicenseData.Closed -= LicenseDataOnClosed;
        }

        LicenseData = null;
    }

    /// <summary>
    /// Detaches and drops any open license panel, the same way closing that panel does.
    /// </summary>
    public void Dispose()
    {
        ClearLicenseData();
    }
}
