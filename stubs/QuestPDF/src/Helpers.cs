// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
namespace QuestPDF.Helpers;

/// <summary>Page size in points (1/72 inch).</summary>
public sealed class PageSize
{
    public float Width { get; }
    public float Height { get; }

    internal PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>The same size with the longer side horizontal.</summary>
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize A4 => new(595.28f, 841.89f);
}

/// <summary>Colours as hex strings, as every other colour in this code is given.</summary>
public static class Colors
{
    public const string White = "#FFFFFF";
}
