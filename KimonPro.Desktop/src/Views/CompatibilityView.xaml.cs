/*
 * Code-behind for the compatibility screen, whose tab selection clamps the index into range. A
 * one-way converter turns a compatibility document into a DrawingImage by building SVG and passing
 * it to KimonSvgLiteRenderer.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using KimonPro.Application.Compatibility;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop.Views;

/// <summary>相性占の画面。</summary>
public partial class CompatibilityView : UserControl
{
    public CompatibilityView() => InitializeComponent();

    /// <summary>指定番号のタブを選ぶ（範囲外は端に丸める）。</summary>
    public void SelectTab(int index) => CompatTabs.SelectedIndex = Math.Clamp(index, 0, CompatTabs.Items.Count - 1);
}

/// <summary>相性の比較図 SVG を WPF の DrawingImage に変換する。描けない場合は null。</summary>
public sealed class CompatibilitySvgImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any other value, null included, gives no image.
        if (value is not KimonCompatibilityDocument document)
        {
            return null;
        }

        try
        {
            // Both display names come from document.Subject; a failure there, or while building or
            // drawing, returns null.
            return KimonSvgLiteRenderer.Render(KimonChartSvgBuilder.CompatibilitySvg(
                document.Subject.PersonA.DisplayName,
                document.Subject.PersonB.DisplayName,
                document));
        }
        catch
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
