/*
 * Code-behind for an Avalonia user control whose constructor loads its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant
{
    public class ContinueUpdatingStageView : UserControl
    {
        public ContinueUpdatingStageView()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// Passing false skips loading the markup.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
        }
    }
}
