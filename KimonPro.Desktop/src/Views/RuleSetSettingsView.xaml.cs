/*
 * Code-behind for the ruleset settings screen (流派-マスタ); it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class RuleSetSettingsView : UserControl
{
    public RuleSetSettingsView() => InitializeComponent();
}
