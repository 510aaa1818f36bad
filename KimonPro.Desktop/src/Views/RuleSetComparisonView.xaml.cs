/*
 * Code-behind for the ruleset comparison screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class RuleSetComparisonView : UserControl
{
    public RuleSetComparisonView() => InitializeComponent();
}
