/*
 * Code-behind for the settings screen (PDF folder, backup, licence); it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
