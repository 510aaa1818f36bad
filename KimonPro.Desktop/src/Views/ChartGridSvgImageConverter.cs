/*
 * Turns a ChartPresenter into a frozen DrawingImage: KimonChartSvgBuilder writes SVG text and a
 * small renderer draws it. The renderer handles only rect, circle, line, path, polygon, text and
 * g. It reads numbers in invariant culture and falls back to defaults for missing or unreadable
 * attributes. Any exception ends in a null image.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop.Views;

/// <summary>盤図 SVG を WPF の DrawingImage に変換する。描けない場合は null。</summary>
public sealed class ChartGridSvgImageConverter : IValueConverter
{
    /// <summary>
    /// Any value other than a ChartPresenter, null included, gives a null image.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not ChartPresenter presenter)
        {
            return null;
        }

        // Failures such as malformed SVG rejected by XDocument.Parse end here as null, so the
        // bound image shows nothing instead of breaking the binding.
        try
        {
            return KimonSvgLiteRenderer.Render(KimonChartSvgBuilder.ChartGridSvg(presenter));
        }
        catch
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>SVG のうち基本図形（rect／circle／line／path／polygon／text／g）だけを DrawingImage に描く簡易レンダラー。</summary>
internal static class KimonSvgLiteRenderer
{
    /// <summary>
    /// Only the root's children are drawn, in document order, so later elements paint over earlier
    /// ones. The root's own attributes are not read, and the image covers just the bounds of what
    /// is drawn.
    /// </summary>
    public static DrawingImage? Render(string svg)
    {
        var root = XDocument.Parse(svg).Root;
        if (root is null)
        {
            return null;
        }

        var group = new DrawingGroup();
        // The using block closes the context, which must happen before the group can be frozen.
        using (var ctx = group.Open())
        {
            foreach (var child in root.Elements())
            {
                RenderElement(child, ctx);
            }
        }

        group.Freeze();
        return new DrawingImage(group);
    }

    private static void RenderElement(XElement el, DrawingContext ctx)
    {
        // Matching on LocalName ignores the XML namespace, so elements in the SVG default
        // namespace still match. Any other element name is skipped together with its children.
        switch (el.Name.LocalName)
        {
            case "rect":
                RenderRect(el, ctx);
                break;
            case "circle":
                RenderCircle(el, ctx);
                break;
            case "line":
                RenderLine(el, ctx);
                break;
            case "path":
                RenderPath(el, ctx);
                break;
            case "polygon":
                RenderPolygon(el, ctx);
                break;
            case "text":
                RenderText(el, ctx);
                break;
            // A group's own attributes, such as transform or fill, are not applied; its children
            // draw in the same coordinates using only their own attributes.
            case "g":
                // 入れ子の g はそのまま巡る。
                foreach (var child in el.Elements())
                {
                    RenderElement(child, ctx);
                }

                break;
        }
    }

    private static void RenderRect(XElement el, DrawingContext ctx)
    {
        var width = Number(el, "width");
        var height = Number(el, "height");
        // A missing size parses as 0, so a rect without width or height is skipped.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        var x = Number(el, "x");
        var y = Number(el, "y");
        // Only rx is read, and it is used for both corner radii; for example, rx="4" rounds every
        // corner by 4 in each direction.
        var rx = Number(el, "rx");
        var geometry = rx > 0
            ? new RectangleGeometry(new Rect(x, y, width, height), rx, rx)
            : new RectangleGeometry(new Rect(x, y, width, height));
        // A missing fill means no fill here and a missing stroke means no outline; with both
        // absent, nothing shows.
        ctx.DrawGeometry(Fill(el), Stroke(el), geometry);
    }

    private static void RenderCircle(XElement el, DrawingContext ctx)
    {
        var r = Number(el, "r");
        if (r <= 0)
        {
            return;
        }

        ctx.DrawEllipse(Fill(el), Stroke(el), new Point(Number(el, "cx"), Number(el, "cy")), r, r);
    }

    private static void RenderLine(XElement el, DrawingContext ctx)
    {
        // Falls back to a black pen 1 wide when stroke is missing or unreadable, so a line always
        // has a pen.
        var pen = Stroke(el) ?? new Pen(System.Windows.Media.Brushes.Black, 1);
        ctx.DrawLine(pen, new Point(Number(el, "x1"), Number(el, "y1")), new Point(Number(el, "x2"), Number(el, "y2")));
    }

    private static void RenderPath(XElement el, DrawingContext ctx)
    {
        var data = (string?)el.Attribute("d");
        if (string.IsNullOrWhiteSpace(data))
        {
            return;
        }

        try
        {
            // The data is read with WPF path markup syntax; strings it rejects throw, and the path
            // is skipped.
            var geometry = Geometry.Parse(data);
            ctx.DrawGeometry(Fill(el), Stroke(el), geometry);
        }
        catch
        {
            // 解析できないパスは描かない。
        }
    }

    private static void RenderPolygon(XElement el, DrawingContext ctx)
    {
        var pointsRaw = (string?)el.Attribute("points");
        if (string.IsNullOrWhiteSpace(pointsRaw))
        {
            return;
        }

        // Expects space-separated "x,y" pairs, so "0,0 10,0 5,8" gives three points. A piece that
        // is not exactly two numbers joined by a comma, such as the parts of "0 0 10 0", is
        // dropped.
        var parts = pointsRaw.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var points = new List<Point>(parts.Length);
        foreach (var part in parts)
        {
            var xy = part.Split(',');
            if (xy.Length == 2 &&
                double.TryParse(xy[0], NumberStyles.Float, Inv, out var x) &&
                double.TryParse(xy[1], NumberStyles.Float, Inv, out var y))
            {
                points.Add(new Point(x, y));
            }
        }

        // Fewer than three readable points cannot enclose an area, so nothing is drawn.
        if (points.Count < 3)
        {
            return;
        }

        var figure = new PathFigure { StartPoint = points[0], IsClosed = true };
        figure.Segments.Add(new PolyLineSegment(points.Skip(1), isStroked: true));
        var geometry = new PathGeometry(new[] { figure });
        ctx.DrawGeometry(Fill(el), Stroke(el), geometry);
    }

    private static void RenderText(XElement el, DrawingContext ctx)
    {
        // Value joins all descendant text, so text inside child elements is drawn as one run at
        // this element's position.
        var text = el.Value;
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        var x = Number(el, "x");
        var y = Number(el, "y");
        var size = Number(el, "font-size", 11);
        // Only the exact word bold counts; a numeric weight such as 700 draws as normal.
        var bold = ((string?)el.Attribute("font-weight")) == "bold";
        var brush = Fill(el) ?? System.Windows.Media.Brushes.Black;

        var typeface = new System.Windows.Media.Typeface(
            new System.Windows.Media.FontFamily("Yu Mincho, Noto Serif JP, Meiryo, Segoe UI"),
            System.Windows.FontStyles.Normal,
            bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
            System.Windows.FontStretches.Normal);

        var formatted = new System.Windows.Media.FormattedText(
            text, Inv, System.Windows.FlowDirection.LeftToRight, typeface, size, brush, 1.0);

        var anchor = (string?)el.Attribute("text-anchor");
        // For example, at x=100 with a measured width of 40, middle starts at 80 and end starts at
        // 60.
        var xAdjusted = anchor switch
        {
            "middle" => x - formatted.Width / 2,
            "end" => x - formatted.Width,
            _ => x,
        };

        // SVG y marks the baseline, while DrawText takes the top-left corner, so the baseline
        // height is subtracted: y=50 with a baseline of 9 draws from 41.
        ctx.DrawText(formatted, new Point(xAdjusted, y - formatted.Baseline));
    }

    private static System.Windows.Media.Brush? Fill(XElement el)
    {
        var f = (string?)el.Attribute("fill");
        return string.IsNullOrWhiteSpace(f) || f == "none" ? null : ParseBrush(f);
    }

    private static System.Windows.Media.Pen? Stroke(XElement el)
    {
        var s = (string?)el.Attribute("stroke");
        if (string.IsNullOrWhiteSpace(s) || s == "none")
        {
            return null;
        }

        var brush = ParseBrush(s);
        if (brush is null)
        {
            return null;
        }

        // Width defaults to 1, and zero or negative widths are raised to 1, so a stroke is always
        // at least 1 wide.
        var width = Number(el, "stroke-width", 1);
        return new System.Windows.Media.Pen(brush, width <= 0 ? 1 : width);
    }

    private static System.Windows.Media.Brush? ParseBrush(string value)
    {
        try
        {
            // A null result leaves the shape unfilled when it comes from fill, and without an
            // outline when it comes from stroke.
            var color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(value)!;
            var brush = new System.Windows.Media.SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
        catch
        {
            // 色名・#rrggbb/#aarrggbb以外はスキップ。
            return null;
        }
    }

    /// <summary>
    /// Missing attributes and values with units, such as "12px", return the fallback, while "12.5"
    /// gives 12.5.
    /// </summary>
    private static double Number(XElement el, string name, double fallback = 0) =>
        double.TryParse((string?)el.Attribute(name), NumberStyles.Float, Inv, out var parsed) ? parsed : fallback;

    /// <summary>
    /// Invariant culture keeps the decimal separator a period whatever the user's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
}
