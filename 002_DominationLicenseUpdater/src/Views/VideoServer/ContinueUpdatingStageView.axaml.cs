using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.VideoServer;

public partial class ContinueUpdatingStageView : UserControl
{
    public ContinueUpdatingStageView()
    {
        InitializeComponent();
    }
}
