/*
 * Code-behind for the PDF report screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class PdfReportView : UserControl
{
    public PdfReportView() => InitializeComponent();
}
