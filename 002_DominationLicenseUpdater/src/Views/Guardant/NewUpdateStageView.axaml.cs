using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.Guardant;

public partial class NewUpdateStageView : UserControl
{
    public NewUpdateStageView()
    {
        InitializeComponent();
    }
}
