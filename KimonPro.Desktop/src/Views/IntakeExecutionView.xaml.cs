/*
 * Code-behind for the intake screen (鑑定入力・鑑定実行); it only loads its XAML.
 */
using System.Windows.Controls;

namespace KimonPro.Desktop.Views;

public partial class IntakeExecutionView : UserControl
{
    public IntakeExecutionView() => InitializeComponent();
}
