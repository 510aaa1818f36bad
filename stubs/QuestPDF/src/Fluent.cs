// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
using QuestPDF.Elements.Table;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    /// <summary>A document made of page definitions; composed anew for every output.</summary>
    public sealed class Document
    {
        readonly Action<IDocumentContainer> _handler;

        Document(Action<IDocumentContainer> handler) => _handler = handler;

        public static Document Create(Action<IDocumentContainer> handler) => new(handler);

        List<PageSpec> Compose()
        {
            var container = new DocumentContainer();
            _handler(container);
            return container.Pages;
        }

        public void GeneratePdf(string filePath)
        {
            var pages = Compose();
            // First pass: page count and the characters each font draws; the second pass draws with font subsets.
            var fonts = new FontSession(collect: true);
            var total = Renderer.Render(pages, new NullSink(), fonts, 0);
            using var stream = File.Create(filePath);
            using var pdf = SKDocument.CreatePdf(stream, new SKDocumentPdfMetadata { Creator = "KimonPro", Producer = "SkiaSharp", RasterDpi = 300 })
                ?? throw new InvalidOperationException("PDF output is not available.");
            Renderer.Render(pages, new PdfSink(pdf), fonts.WithSubsets(), total);
            pdf.Close();
        }

        public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings)
        {
            var pages = Compose();
            var fonts = new FontSession(collect: false);
            var total = Renderer.Render(pages, new NullSink(), fonts, 0);
            var sink = new ImageSink(settings);
            Renderer.Render(pages, sink, fonts, total);
            return sink.Images;
        }
    }

    internal sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageSpec> Pages = [];

        public void Page(Action<PageDescriptor> handler)
        {
            var descriptor = new PageDescriptor();
            handler(descriptor);
            Pages.Add(descriptor.Spec);
        }
    }

    public sealed class PageDescriptor
    {
        internal readonly PageSpec Spec = new();

        public void Size(PageSize size) => (Spec.Width, Spec.Height) = (size.Width, size.Height);
        public void MarginHorizontal(float value) => (Spec.Left, Spec.Right) = (value, value);
        public void MarginVertical(float value) => (Spec.Top, Spec.Bottom) = (value, value);
        public void PageColor(string color) => Spec.Color = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Spec.Style = handler(Spec.Style);

        // Each call gives a fresh slot, so a second Footer() replaces the first instead of failing.
        public IContainer Header() => Spec.Header = new Slot();
        public IContainer Content() => Spec.Content = new Slot();
        public IContainer Footer() => Spec.Footer = new Slot();
        public IContainer Foreground() => Spec.Foreground = new Slot();
    }

    public sealed class ColumnDescriptor
    {
        internal readonly ColumnElement Element = new();

        public IContainer Item()
        {
            var slot = new Slot();
            Element.Items.Add(slot);
            return slot;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly RowElement Element = new();

        IContainer Add(RowElement.Kind kind, float size)
        {
            var slot = new Slot();
            Element.Items.Add((kind, size, slot));
            return slot;
        }

        public IContainer RelativeItem() => Add(RowElement.Kind.Relative, 1);
        public IContainer ConstantItem(float size) => Add(RowElement.Kind.Constant, size);
        public IContainer AutoItem() => Add(RowElement.Kind.Auto, 0);
    }

    public sealed class TableDescriptor
    {
        internal readonly TableElement Element = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Element));

        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element.HeaderCells));

        public ITableCellContainer Cell() => new TableCellDescriptor(Element.Cells).Cell();
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        readonly TableElement _table;
        internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

        public void ConstantColumn(float width) => _table.Columns.Add((false, width));
        public void RelativeColumn(float size = 1) => _table.Columns.Add((true, size));
    }

    public sealed class TableCellDescriptor
    {
        readonly List<CellSlot> _cells;
        internal TableCellDescriptor(List<CellSlot> cells) => _cells = cells;

        public ITableCellContainer Cell()
        {
            var cell = new CellSlot();
            _cells.Add(cell);
            return cell;
        }
    }

    /// <summary>Style setters change the text in place and return the same descriptor.</summary>
    public class TextBlockDescriptor
    {
        internal readonly TextElement Element = new();

        internal TextBlockDescriptor() { }

        TextBlockDescriptor Set(Func<TextStyle, TextStyle> change)
        {
            Element.Own = change(Element.Own);
            return this;
        }

        public TextBlockDescriptor FontSize(float value) => Set(s => s with { Size = value });
        public TextBlockDescriptor FontColor(string color) => Set(s => s with { Color = color });
        public TextBlockDescriptor LineHeight(float factor) => Set(s => s with { Height = factor });
        public TextBlockDescriptor SemiBold() => Set(s => s with { Weight = 600 });
        public TextBlockDescriptor Bold() => Set(s => s with { Weight = 700 });
    }

    /// <summary>Text made of spans and page numbers, in the style of its descriptor.</summary>
    public sealed class TextDescriptor : TextBlockDescriptor
    {
        public void Span(string text) => Element.Pieces.Add(text);
        /// <summary>
        /// CurrentPageNumber and TotalPages return nothing in this stub, so the number cannot be
        /// formatted or styled on its own. In QuestPDF they return a page-number descriptor that
        /// allows this.
        /// </summary>
        public void CurrentPageNumber() => Element.Pieces.Add(TextPiece.PageNumber);
        public void TotalPages() => Element.Pieces.Add(TextPiece.TotalPages);
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// Putting an element into a container that already holds one silently replaces the earlier
        /// element here, unlike QuestPDF, which throws a DocumentComposeException when a second
        /// child is assigned to a single-child container.
        /// </summary>
        static T Put<T>(IContainer container, T element) where T : Element
        {
            ((Slot)container).Child = element;
            return element;
        }

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var descriptor = new ColumnDescriptor();
            handler(descriptor);
            Put(container, descriptor.Element);
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var descriptor = new RowDescriptor();
            handler(descriptor);
            Put(container, descriptor.Element);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var descriptor = new TableDescriptor();
            handler(descriptor);
            Put(container, descriptor.Element);
        }

        public static TextBlockDescriptor Text(this IContainer container, string text)
        {
            var descriptor = new TextBlockDescriptor();
            descriptor.Element.Pieces.Add(text ?? "");
            Put(container, descriptor.Element);
            return descriptor;
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            Put(container, descriptor.Element);
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static void Svg(this IContainer container, string svg) => Put(container, new SvgElement(svg));

        public static ILine LineHorizontal(this IContainer container, float thickness) => Put(container, new Line(thickness));

        public static IContainer Padding(this IContainer c, float value) => Put(c, new Padding(value, value, value, value));
        public static IContainer PaddingTop(this IContainer c, float value) => Put(c, new Padding(0, value, 0, 0));
        public static IContainer PaddingBottom(this IContainer c, float value) => Put(c, new Padding(0, 0, 0, value));
        public static IContainer PaddingLeft(this IContainer c, float value) => Put(c, new Padding(value, 0, 0, 0));
        public static IContainer PaddingVertical(this IContainer c, float value) => Put(c, new Padding(0, value, 0, value));
        public static IContainer PaddingHorizontal(this IContainer c, float value) => Put(c, new Padding(value, 0, value, 0));

        public static IContainer Background(this IContainer c, string color) => Put(c, new Background(color));

        public static IContainer Border(this IContainer c, float value) => Put(c, new Border(value, value, value, value));
        public static IContainer BorderBottom(this IContainer c, float value) => Put(c, new Border(0, 0, 0, value));

        /// <summary>Colours the border set just before; on any other container it adds nothing.</summary>
        public static IContainer BorderColor(this IContainer c, string color)
        {
            if (c is Border border) border.Color = color;
            return c;
        }

        public static IContainer AlignCenter(this IContainer c) => Put(c, new Alignment(0.5f, null));
        public static IContainer AlignRight(this IContainer c) => Put(c, new Alignment(1, null));
        public static IContainer AlignMiddle(this IContainer c) => Put(c, new Alignment(null, 0.5f));
        public static IContainer AlignBottom(this IContainer c) => Put(c, new Alignment(null, 1));

        public static IContainer Width(this IContainer c, float value) => Put(c, new Sized(value, null));
        public static IContainer Height(this IContainer c, float value) => Put(c, new Sized(null, value));

        public static IContainer ShowEntire(this IContainer c) => Put(c, new ShowEntire());

        public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> handler) => Put(c, new DefaultStyle(handler));
    }
}
