/*
 * Code-behind for the mail reading pack screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView() => InitializeComponent();
}
