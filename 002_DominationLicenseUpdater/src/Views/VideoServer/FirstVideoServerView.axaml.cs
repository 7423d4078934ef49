using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.VideoServer;

public partial class FirstVideoServerView : UserControl
{
    public FirstVideoServerView()
    {
        InitializeComponent();
    }
}
