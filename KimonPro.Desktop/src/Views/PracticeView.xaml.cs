/*
 * Code-behind for the practice screen (appointments, 方位ナビ, 択日 and 立向盤 tabs). SelectTab
 * clamps the index into the tab range, as the compatibility screen does. SvgTextImageConverter
 * draws SVG text held as a string on the view model (立向盤, direction wheel) with the same
 * renderer the chart uses.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace KimonPro.Desktop.Views;

/// <summary>予約-方位ナビ-択日-立向盤の実務画面。</summary>
public partial class PracticeView : UserControl
{
    public PracticeView() => InitializeComponent();

    /// <summary>指定番号のタブを選ぶ（範囲外は端に丸める）。</summary>
    public void SelectTab(int index) => PracticeTabs.SelectedIndex = Math.Clamp(index, 0, PracticeTabs.Items.Count - 1);
}

/// <summary>SVG 文字列を WPF の DrawingImage に変換する。空や描けない場合は null。</summary>
public sealed class SvgTextImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string svg || string.IsNullOrWhiteSpace(svg))
        {
            return null;
        }

        try
        {
            return KimonSvgLiteRenderer.Render(svg);
        }
        catch
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
