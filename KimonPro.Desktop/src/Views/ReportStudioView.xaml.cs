/*
 * Code-behind for the report studio screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView() => InitializeComponent();
}
