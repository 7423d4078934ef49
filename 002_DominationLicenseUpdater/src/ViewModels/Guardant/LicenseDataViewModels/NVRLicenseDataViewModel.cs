/*
 * Shows an NVR dongle's licenses as a single feature, the license count under key 1.
 */
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class NVRLicenseDataViewModel : LicenseDataViewModel
{
    private static ProgramNumber ProgramNumber => ProgramNumber.Nvr;
    public NvrLicenses Licenses { get; }

    public NVRLicenseDataViewModel(DongleId dongleId, NvrLicenses licenses) : base(dongleId.ToString(), "Лицензии NVR")
    {
        // Licenses is kept whole, but only LicenseCount is displayed.
        Licenses = licenses;
        AvailableFeatures.Add(new FeatureViewModel(ImagesResources.GetImage(ProgramNumber, 1),
            DescriptionResources.GetDescription(ProgramNumber, 1),
            Licenses.LicenseCount.ToString()));
    }
}
