/*
 * Code-behind for the reading details screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

/// <summary>占断の詳細画面。</summary>
public partial class ChartDetailsView : UserControl
{
    public ChartDetailsView() => InitializeComponent();
}
