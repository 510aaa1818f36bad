// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
// Pages: each page definition flows its content over as many physical pages as it needs, drawing the header
// and footer on every one. Output goes to a PDF (SKDocument) or to one raster image per page.
using System.Xml.Linq;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;
using Svg.Skia.TypefaceProviders;

namespace QuestPDF.Layout;

/// <summary>An SVG picture scaled to the available width (or the height, if that is smaller), keeping its aspect.</summary>
internal sealed class SvgElement(string svg) : Element
{
    TextStyle _style = TextStyle.Default;
    (FontSession Session, SKSvg Svg, SKRect Box)? _loaded;

    public override void Prepare(TextStyle style) => _style = style;

    (SKSvg Svg, SKRect Box) Load(RenderContext c)
    {
        if (_loaded is { } l && l.Session == c.Fonts) return (l.Svg, l.Box);
        // SVG text is drawn in the document's font, with the same subsets as the rest of the page.
        var provider = new Provider(_style.Family, c.Fonts);
        // Only the pass that collects characters for the subsets needs the SVG's text.
        if (c.Fonts.Collects)
        {
            try
            {
                foreach (var text in XDocument.Parse(svg).Descendants().Where(e => e.Name.LocalName == "text"))
                    provider.Record(text.Value, (string?)text.Attribute("font-weight") == "bold" ? 700 : 400);
            }
            catch (System.Xml.XmlException) { }
        }
        var result = new SKSvg();
        result.Settings.TypefaceProviders = [provider];
        var picture = result.FromSvg(svg);
        var box = picture?.CullRect ?? SKRect.Empty;
        _loaded = (c.Fonts, result, box);
        return (result, box);
    }

    public override Plan Measure(RenderContext c, float w, float h)
    {
        var (_, box) = Load(c);
        if (box.Width <= 0 || box.Height <= 0) return new Plan(Fit.Full, 0, 0);
        var height = w * box.Height / box.Width;
        if (height <= h + Eps) return new Plan(Fit.Full, w, height);
        return c.Force ? new Plan(Fit.Full, h * box.Width / box.Height, h) : Plan.Wrap;
    }

    public override void Draw(RenderContext c, float w, float h)
    {
        var (svg, box) = Load(c);
        if (svg.Picture is null || box.Width <= 0 || box.Height <= 0) return;
        var scale = Math.Min(w / box.Width, h / box.Height);
        c.Canvas.Save();
        c.Canvas.Scale(scale);
        c.Canvas.Translate(-box.Left, -box.Top);
        c.Canvas.DrawPicture(svg.Picture);
        c.Canvas.Restore();
    }

    sealed class Provider(string? family, FontSession session) : ITypefaceProvider
    {
        public void Record(string text, int weight)
        {
            var face = FontStore.Resolve(family, weight).Typeface;
            foreach (var rune in text.EnumerateRunes())
                session.Use(FontStore.Has(face, rune.Value) ? face : FontStore.ForCharacter(rune.Value) ?? face, rune.ToString());
        }

        public SKTypeface? FromFamilyName(string fontFamily, SKFontStyleWeight fontWeight, SKFontStyleWidth fontWidth, SKFontStyleSlant fontStyle)
        {
            var face = FontStore.Resolve(family, (int)fontWeight).Typeface;
            return session.ForDrawing(face, "");
        }
    }
}

/// <summary>What one PageDescriptor set up.</summary>
internal sealed class PageSpec
{
    public float Width = 595.28f, Height = 841.89f;
    public float Left, Top, Right, Bottom;
    public string? Color;
    public TextStyle Style = TextStyle.Default;
    public Slot? Header, Content, Footer, Foreground;
}

internal interface IPageSink
{
    SKCanvas BeginPage(float width, float height);
    void EndPage();
}

internal sealed class NullSink : IPageSink
{
    SKNoDrawCanvas? _canvas;
    public SKCanvas BeginPage(float width, float height) => _canvas = new SKNoDrawCanvas((int)Math.Ceiling(width), (int)Math.Ceiling(height));
    public void EndPage() => _canvas?.Dispose();
}

internal sealed class PdfSink(SKDocument document) : IPageSink
{
    public SKCanvas BeginPage(float width, float height) => document.BeginPage(width, height);
    public void EndPage() => document.EndPage();
}

internal sealed class ImageSink(ImageGenerationSettings settings) : IPageSink
{
    public readonly List<byte[]> Images = [];
    SKSurface? _surface;

    public SKCanvas BeginPage(float width, float height)
    {
        var scale = settings.RasterDpi / 72f;
        _surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(width * scale), (int)Math.Ceiling(height * scale)));
        _surface.Canvas.Clear(SKColors.White);
        _surface.Canvas.Scale(scale);
        return _surface.Canvas;
    }

    public void EndPage()
    {
        using var image = _surface!.Snapshot();
        // This stub always encodes PNG at quality 100 and ignores the settings' ImageFormat and
        // ImageCompressionQuality, whereas QuestPDF encodes each page image in the format and at
        // the quality those settings name.
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        Images.Add(data.ToArray());
        _surface.Dispose();
    }
}

internal static class Renderer
{
    static readonly TextStyle Root = new() { Size = 12, Color = "#000000", Weight = 400 };

    /// <summary>Lays the pages out into the sink; returns the number of physical pages.</summary>
    public static int Render(IReadOnlyList<PageSpec> pages, IPageSink sink, FontSession fonts, int totalPages)
    {
        var c = new RenderContext { Canvas = new SKNoDrawCanvas(1, 1), Fonts = fonts, TotalPages = totalPages };
        foreach (var page in pages)
        {
            var style = page.Style.Over(Root);
            foreach (var slot in new[] { page.Header, page.Content, page.Footer, page.Foreground }) slot?.Prepare(style);
            float w = page.Width - page.Left - page.Right, h = page.Height - page.Top - page.Bottom;
            for (var guard = 0; ; guard++)
            {
                if (guard > 5000) throw new InvalidOperationException("The page content does not come to an end.");
                c.PageNumber++;
                c.Canvas = sink.BeginPage(page.Width, page.Height);
                c.Force = false;
                var header = Fixed(c, page.Header, w, h);
                var footer = Fixed(c, page.Footer, w, h - header);
                var body = h - header - footer;
                var content = page.Content ?? new Slot();
                var plan = content.Measure(c, w, body);
                if (!plan.Fits)
                {
                    c.Force = true;
                    plan = content.Measure(c, w, body);
                    if (!plan.Fits) throw new InvalidOperationException("An element does not fit on an empty page.");
                }
                if (page.Color is not null)
                {
                    using var paint = new SKPaint { Color = Element.ParseColor(page.Color) };
                    c.Canvas.DrawRect(0, 0, page.Width, page.Height, paint);
                }
                Element.At(c, page.Left, page.Top, () => page.Header?.Draw(c, w, header));
                Element.At(c, page.Left, page.Top + header, () => content.Draw(c, w, body));
                Element.At(c, page.Left, page.Top + h - footer, () => page.Footer?.Draw(c, w, footer));
                Element.At(c, page.Left, page.Top, () => page.Foreground?.Draw(c, w, h));
                sink.EndPage();
                if (plan.Kind == Fit.Full) break;
            }
        }
        return c.PageNumber;
    }

    static float Fixed(RenderContext c, Slot? slot, float w, float h)
    {
        if (slot is null) return 0;
        var plan = slot.Measure(c, w, h);
        return plan.Fits ? plan.H : 0;
    }
}
