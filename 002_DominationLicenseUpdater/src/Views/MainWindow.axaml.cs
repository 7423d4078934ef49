/*
 * Avalonia main window class whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace DominationLicenseUpdater.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
