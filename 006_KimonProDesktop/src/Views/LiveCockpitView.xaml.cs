/*
 * Code-behind for the live cockpit screen; it loads its XAML and, while the view is shown, calls
 * the view model's Tick once a second so the elapsed label moves.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    public LiveCockpitView()
    {
        InitializeComponent();
        var timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Tick += (_, _) => (DataContext as LiveCockpitViewModel)?.Tick();
        Loaded += (_, _) => timer.Start();
        Unloaded += (_, _) => timer.Stop();
    }
}
