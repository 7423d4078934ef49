/*
 * Shows an analytics dongle's licenses as a feature list: first the license count under key 1,
 * then every module with a non-zero count, ordered by module number. The feature for key 70 is
 * moved to position 1, straight after the license count.
 */
using System.Collections.Generic;
using System.Linq;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class AnalyticsLicenseDataViewModel : LicenseDataViewModel
{
    private static ProgramNumber ProgramNumber => ProgramNumber.Analytics;
    private const int MaxExternalChannelsCountKey = 70;
    public AnalyticsLicenses Licenses { get; }

    public AnalyticsLicenseDataViewModel(DongleId dongleId, AnalyticsLicenses licenses) : base(dongleId.ToString(), "Лицензии сервера видеоаналитики")
    {
        Licenses = licenses;
        
        var licenseCountDescription = DescriptionResources.GetDescription(ProgramNumber, 1);
        var licensesCountViewModel = new AnalyticsFeatureViewModel(ImagesResources.GetImage(ProgramNumber, 1), licenseCountDescription, Licenses.LicenseCount.ToString());
        AvailableFeatures.Add(licensesCountViewModel);
        
        AddAllModules(Licenses.AnalyticsModules);
    }

    private void AddAllModules(IReadOnlyList<AnalyticsModule> modules)
    {
        // Modules with ModuleCount 0 are left out entirely, and the rest appear in ascending
        // ModuleNumber order.
        foreach (var (key, channelCount) in modules.Where(x => x.ModuleCount !=0).OrderBy(x => x.ModuleNumber))
        {
            // Example: with keys 5, 70 and 80 in that order, the list grows to [count, 5], then
            // [count, 70, 5], then [count, 70, 5, 80].
            if (key == MaxExternalChannelsCountKey)
            {
                AvailableFeatures.Insert(1,new AnalyticsFeatureViewModel(ImagesResources.GetImage(ProgramNumber, key),
                    DescriptionResources.GetDescription(ProgramNumber, key), channelCount.ToString()));
            }
            else
            {
                AvailableFeatures.Add(new AnalyticsFeatureViewModel(ImagesResources.GetImage(ProgramNumber, key),
                    DescriptionResources.GetDescription(ProgramNumber, key), channelCount.ToString()));
            }
        }
    }
}
