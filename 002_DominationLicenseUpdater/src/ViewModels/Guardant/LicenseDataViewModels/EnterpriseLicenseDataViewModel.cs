/*
 * Shows an enterprise dongle's licenses under feature keys 1 to 4: the license count, the channel
 * reservation count, and two FeaturesMask flags shown as the Russian words for yes and no.
 */
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class EnterpriseLicenseDataViewModel : LicenseDataViewModel
{
    private static ProgramNumber ProgramNumber => ProgramNumber.Enterprise;
    private EnterpriseLicenses Licenses { get; }
    
    public EnterpriseLicenseDataViewModel(DongleId dongleId, EnterpriseLicenses licenses) : base(dongleId.ToString(), "Лицензии ЦСУ")
    {
        // A null licenses argument throws here, before any feature is added.
        Licenses = licenses ?? throw new System.ArgumentNullException(nameof(licenses));
        AvailableFeatures.Add(new FeatureViewModel(ImagesResources.GetImage(ProgramNumber, 1), DescriptionResources.GetDescription(ProgramNumber, 1), Licenses.LicenseCount.ToString()));
        AvailableFeatures.Add(new FeatureViewModel(ImagesResources.GetImage(ProgramNumber, 2), DescriptionResources.GetDescription(ProgramNumber, 2), Licenses.LicenseChannelReservationCount.ToString()));
        // HasFlag is true only when every bit of the flag is set in the mask.
        AvailableFeatures.Add(new FeatureViewModel(ImagesResources.GetImage(ProgramNumber, 3), DescriptionResources.GetDescription(ProgramNumber, 3), Licenses.FeaturesMask.HasFlag(EnterpriseFeaturesMask.BackofficeAllowed) ? "ДА" : "НЕТ"));
        AvailableFeatures.Add(new FeatureViewModel(ImagesResources.GetImage(ProgramNumber, 4), DescriptionResources.GetDescription(ProgramNumber, 4), Licenses.FeaturesMask.HasFlag(EnterpriseFeaturesMask.SecurityModulesAllowed) ? "ДА" : "НЕТ"));
    }
}
