/*
 * Shows a middleware dongle's license table as one feature per entry, with the raw value as text
 * and the image and description looked up for the Middle program.
 */
using System.Linq;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class MiddlewareLicenseDataViewModel : LicenseDataViewModel
{
    private static ProgramNumber ProgramNumber => ProgramNumber.Middle;

    public FirmwareData Licenses { get; }

    public MiddlewareLicenseDataViewModel(DongleId dongleId, FirmwareData licenses) : base(dongleId.ToString(), "Лицензии интеграционной платформы")
    {
        Licenses = licenses;
        // Sorting by key makes the display order independent of the order in which the table
        // stores its entries.
        foreach (var license in Licenses.Licenses.OrderBy(x => x.Key))
        {
            var value = license.Value;
            var description = DescriptionResources.GetDescription(ProgramNumber, license.Key);
            var image = ImagesResources.GetImage(ProgramNumber, license.Key);
            AvailableFeatures.Add(new FeatureViewModel(image, description, value.ToString()));
        }
    }
}
