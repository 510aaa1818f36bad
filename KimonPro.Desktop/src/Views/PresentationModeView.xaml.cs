/*
 * Code-behind for the presentation mode screen; it loads its XAML and, while the view is shown,
 * calls the view model's Tick once a second so the elapsed label moves.
 */
using System.Windows.Controls;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    public PresentationModeView()
    {
        InitializeComponent();
        LiveCockpitView.TickWhileShown(this, () => (DataContext as PresentationModeViewModel)?.Tick());
    }
}
