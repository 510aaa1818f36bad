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
        TickWhileShown(this, () => (DataContext as LiveCockpitViewModel)?.Tick());
    }

    /// <summary>Calls tick once a second while the view is shown; the presentation screen uses it too.</summary>
    internal static void TickWhileShown(UserControl view, Action tick)
    {
        var timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Tick += (_, _) => tick();
        view.Loaded += (_, _) => timer.Start();
        view.Unloaded += (_, _) => timer.Stop();
    }
}
