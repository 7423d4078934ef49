/*
 * Common shape of the per-program license panels: a title, the dongle id as text, and an
 * AvailableFeatures list that starts empty and is filled by the subclass constructors.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant.LicenseDataViewModels;

internal abstract class LicenseDataViewModel : ClosableViewModel
{
    protected LicenseDataViewModel(string dongleId, string title)
    {
        Title = title;
        AvailableFeatures = [];
        DongleId = dongleId;
    }
    
    public string Title { get; }
    public ObservableCollection<FeatureViewModel> AvailableFeatures { get; }

    public string DongleId { get; }
}
