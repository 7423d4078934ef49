using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.VideoServer;

public partial class FinishUpdatingStageView : UserControl
{
    public FinishUpdatingStageView()
    {
        InitializeComponent();
    }
}
