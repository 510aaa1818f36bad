/*
 * Code-behind for the customer management screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class CustomerManagementView : UserControl
{
    public CustomerManagementView() => InitializeComponent();
}
