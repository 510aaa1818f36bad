/*
 * Code-behind for the library viewer screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView() => InitializeComponent();
}
