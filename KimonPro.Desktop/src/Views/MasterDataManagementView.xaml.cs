/*
 * Code-behind for the master data screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class MasterDataManagementView : UserControl
{
    public MasterDataManagementView() => InitializeComponent();
}
