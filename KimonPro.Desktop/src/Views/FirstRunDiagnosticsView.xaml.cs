/*
 * Code-behind for the first-run diagnostics screen, plus a converter that turns a flag into
 * display text.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace KimonPro.Desktop.Views;

/// <summary>初回診断の画面。</summary>
public partial class FirstRunDiagnosticsView : UserControl
{
    public FirstRunDiagnosticsView() => InitializeComponent();
}

public sealed class LiuHeTextConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true gives the established text; false, null or any other value gives the
    /// not-established text.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "成立（あり）" : "不成立（なし）";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
