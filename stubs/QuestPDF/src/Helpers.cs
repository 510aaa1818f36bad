// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
namespace QuestPDF.Helpers;

/// <summary>Page size in points (1/72 inch).</summary>
public sealed class PageSize
{
    public float Width { get; }
    public float Height { get; }

    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>The same size with the longer side horizontal.</summary>
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));

    public PageSize Portrait() => new(Math.Min(Width, Height), Math.Max(Width, Height));
}

public static class PageSizes
{
    public static PageSize A3 => new(841.89f, 1190.55f);
    public static PageSize A4 => new(595.28f, 841.89f);
    public static PageSize A5 => new(419.53f, 595.28f);
    public static PageSize B5 => new(498.9f, 708.66f);
}

/// <summary>Colours as hex strings, as every other colour in this code is given.</summary>
public static class Colors
{
    public const string White = "#FFFFFF";
    public const string Black = "#000000";
    public const string Transparent = "#00000000";
}
