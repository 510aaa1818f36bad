/*
 * Stand-in replacing the maker's unavailable WPF framework: the two window helpers the desktop
 * calls. SizeToWorkArea keeps a window inside the screen's work area and centres it. RenderToPng
 * lays a window's content (or any element) out at the given size without showing it, draws it on
 * white with RenderTargetBitmap at 96 dpi and writes it as a PNG file.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FortuneKit.Wpf;

public static class ShellWindowHelpers
{
    public static void SizeToWorkArea(Window window)
    {
        var area = SystemParameters.WorkArea;
        if (double.IsNaN(window.Width) || window.Width > area.Width)
        {
            window.Width = area.Width;
        }

        if (double.IsNaN(window.Height) || window.Height > area.Height)
        {
            window.Height = area.Height;
        }

        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    public static void RenderToPng(FrameworkElement target, string outputPath, double width, double height)
    {
        // A window that was never shown has no size of its own, so its content is laid out instead.
        var element = target is Window { Content: FrameworkElement content } ? content : target;
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        var background = new DrawingVisual();
        using (var dc = background.RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
        }

        bitmap.Render(background);
        bitmap.Render(element);

        var folder = Path.GetDirectoryName(Path.GetFullPath(outputPath));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
