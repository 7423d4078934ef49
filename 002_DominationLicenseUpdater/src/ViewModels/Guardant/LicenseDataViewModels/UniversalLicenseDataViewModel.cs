/*
 * Shows the licenses received from the license server for several programs at once. Each
 * FirmwareData becomes a ProgramFeaturesViewModel named after its program, holding one feature per
 * license in ascending key order. Unlike the single-program panels, the value text comes from
 * DescriptionResources.GetValueDescription, which gets the program and key along with the raw
 * value.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class UniversalLicenseDataViewModel : ClosableViewModel
{
    public FirmwareData[] Licenses { get; }
    public string Title { get; }
    public string DongleId { get; }
    public ObservableCollection<ProgramFeaturesViewModel> AllProgramsLicenses { get; }

    public UniversalLicenseDataViewModel(DongleId dongleId, FirmwareData[] licenses)
    {
        Licenses = licenses;
        Title = "Лицензии с сервера лицензий";
        DongleId = dongleId.ToString();
        AllProgramsLicenses = [];
        // Runs in the constructor, so AllProgramsLicenses is complete when construction ends; a
        // null array throws here.
        DeserializePrograms(Licenses);
    }
    
    private void DeserializePrograms(FirmwareData[] licenses)
    {
       foreach (var program in licenses) 
       {
           // Programs are added in array order; only the features inside each program are sorted.
           ProgramFeaturesViewModel programFeatures = new ProgramFeaturesViewModel(DescriptionResources.GetProgramNameDescription(program.ProgramNumber));
            foreach (var license in program.Licenses.OrderBy(x => x.Key))
            {
                var featureKey = license.Key;
                var image = ImagesResources.GetImage(program.ProgramNumber, featureKey);
                var description = DescriptionResources.GetDescription(program.ProgramNumber, featureKey);
                var valueDescription = DescriptionResources.GetValueDescription(program.ProgramNumber, featureKey, license.Value);
                FeatureViewModel feature = new FeatureViewModel(image, description, valueDescription);
                programFeatures.AvailableFeatures.Add(feature);
            }
            AllProgramsLicenses.Add(programFeatures);
       }
    }
}
