/*
 * Code-behind for the reading tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

/// <summary>占断タブ。</summary>
public partial class ChartWorkbenchView : UserControl
{
    public ChartWorkbenchView() => InitializeComponent();
}
