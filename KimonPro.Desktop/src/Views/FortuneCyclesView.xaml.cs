/*
 * Code-behind for the fortune cycles screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class FortuneCyclesView : UserControl
{
    public FortuneCyclesView() => InitializeComponent();
}
