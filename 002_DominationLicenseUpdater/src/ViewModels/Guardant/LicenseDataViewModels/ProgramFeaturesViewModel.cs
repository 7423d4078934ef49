/*
 * Groups the features of one program under its display name; UniversalLicenseDataViewModel creates
 * one per program and fills its AvailableFeatures.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal class ProgramFeaturesViewModel : ViewModelBase
{
    public ProgramFeaturesViewModel(string programName)
    {
        ProgramName = programName;
        AvailableFeatures = [];
    }
    
    public string ProgramName { get; set; }
    public ObservableCollection<FeatureViewModel> AvailableFeatures { get; set; }
}
