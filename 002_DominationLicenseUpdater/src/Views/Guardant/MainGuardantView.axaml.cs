/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant
{
    public partial class MainGuardantView : UserControl
    {
        public MainGuardantView()
        {
            // Builds the XAML layout; named child controls exist only after this call.
            InitializeComponent();
        }
    }
}
