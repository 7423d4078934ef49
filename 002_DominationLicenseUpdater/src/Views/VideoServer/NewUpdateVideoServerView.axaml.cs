using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.VideoServer;

public partial class NewUpdateVideoServerView : UserControl
{
    public NewUpdateVideoServerView()
    {
        InitializeComponent();
    }
}
