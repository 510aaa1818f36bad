// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
namespace QuestPDF.Infrastructure
{
    /// <summary>A slot that takes one child element; the fluent extension methods fill it.</summary>
    public interface IContainer { }

    /// <summary>Receives the page definitions of a document.</summary>
    public interface IDocumentContainer
    {
        void Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
    }

    /// <summary>A horizontal rule whose colour can still be set.</summary>
    public interface ILine
    {
        ILine LineColor(string color);
    }

    public enum ImageFormat { Png }

    public enum ImageCompressionQuality { High }

    public sealed class ImageGenerationSettings
    {
        public ImageFormat ImageFormat { get; set; }
        public ImageCompressionQuality ImageCompressionQuality { get; set; }
        public int RasterDpi { get; set; } = 72;
    }

    /// <summary>Text style; unset values are inherited from the enclosing default style.</summary>
    public sealed record TextStyle
    {
        internal string? Family { get; init; }
        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal int? Weight { get; init; }
        internal float? Height { get; init; }

        internal static TextStyle Default { get; } = new();

        public TextStyle FontFamily(string family) => this with { Family = family };
        public TextStyle FontSize(float value) => this with { Size = value };
        public TextStyle FontColor(string color) => this with { Color = color };
        public TextStyle LineHeight(float factor) => this with { Height = factor };

        /// <summary>Values set here win over the parent's.</summary>
        internal TextStyle Over(TextStyle parent) => new()
        {
            Family = Family ?? parent.Family,
            Size = Size ?? parent.Size,
            Color = Color ?? parent.Color,
            Weight = Weight ?? parent.Weight,
            Height = Height ?? parent.Height,
        };
    }
}

namespace QuestPDF.Elements.Table
{
    /// <summary>A table cell that may span several columns.</summary>
    public interface ITableCellContainer : QuestPDF.Infrastructure.IContainer
    {
        ITableCellContainer ColumnSpan(int columns);
    }
}
