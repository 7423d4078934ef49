using Avalonia.Controls;

namespace DominationLicenseUpdater.Views.VideoServer;

public partial class MainVideoServerView : UserControl
{
    public MainVideoServerView()
    {
        // Loads the AXAML layout; its compiled bindings expect a
        // MainVideoServerUpdateViewModel DataContext.
        InitializeComponent();
    }
}
