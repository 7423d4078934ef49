/*
 * Avalonia user control with no logic beyond loading its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant;

public partial class FirstStageView : UserControl
{
    public FirstStageView()
    {
        // Builds the child controls from the paired XAML; must run before any are used.
        InitializeComponent();
    }
}
