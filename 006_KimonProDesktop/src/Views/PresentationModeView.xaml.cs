/*
 * Code-behind for the presentation mode screen; it loads its XAML and, while the view is shown,
 * calls the view model's Tick once a second so the elapsed label moves.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    public PresentationModeView()
    {
        InitializeComponent();
        var timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Tick += (_, _) => (DataContext as PresentationModeViewModel)?.Tick();
        Loaded += (_, _) => timer.Start();
        Unloaded += (_, _) => timer.Stop();
    }
}
