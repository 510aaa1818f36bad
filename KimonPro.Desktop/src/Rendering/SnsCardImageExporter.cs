/*
 * Renders a card to a PNG file. Export picks the pixel size, has SnsCardElementBuilder build the
 * element, names and rasterises the file, then reports the path, size and byte length.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FortuneKit.Application.Operations;
using KimonPro.Application.Operations;

namespace KimonPro.Desktop.Rendering;

public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    private const bool IsPremiumBuild=true;

    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);
        var element = SnsCardElementBuilder.Build(request.Content, request.Template, request.ColorTheme, request.Profile, width, height);
        string file = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme, request.WeekVariant);
        string output = Path.Combine(request.OutputDirectory, file);
        RenderElementToPng(element, output, width, height);
        return new SnsCardExportResult(output, width, height, new FileInfo(output).Length, "SNS素材を作成しました。");
    }

    /// <summary>
    /// Produces one file, marked as the week variant only for TodayHoi, the one template with week content.
    /// </summary>
    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request) => new[] { Export(request with { WeekVariant = request.Template == SnsCardTemplateKind.TodayHoi }) };

    private static (int Width, int Height) SizeOf(SnsCardSizeKind size) => size == SnsCardSizeKind.Portrait ? (1080, 1920) : (1080, 1080);

    /// <summary>
    /// The element is never placed in a window, so it must be measured and arranged by hand, or it
    /// would render with no size. At 96 DPI one layout unit equals one pixel.
    /// </summary>
    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
