using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.Guardant;

public partial class FinishUpdatingStageView : UserControl
{
    public FinishUpdatingStageView()
    {
        InitializeComponent();
    }
}
