// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
// The element tree below measures and draws in points. Measure(w, h) says whether an element fits the space
// (Full), fits in part and goes on on the next page (Partial), or cannot start here (Wrap). Draw draws the part
// that fits and moves the element's own progress on; an element that has drawn its last part starts over, so
// headers, footers and repeated table headers can be drawn again on every page.
using QuestPDF.Elements.Table;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

internal enum Fit { Wrap, Partial, Full }

internal readonly record struct Plan(Fit Kind, float W, float H)
{
    public static readonly Plan Wrap = new(Fit.Wrap, 0, 0);
    public bool Fits => Kind != Fit.Wrap;
}

/// <summary>State of one rendering pass: canvas, page numbers, fonts, and whether a page must take content that does not fit.</summary>
internal sealed class RenderContext
{
    public required SKCanvas Canvas;
    public required FontSession Fonts;
    public int PageNumber;
    public int TotalPages;
    /// <summary>Set when nothing fitted on an empty page: keep-together blocks and table rows may then split.</summary>
    public bool Force;
}

internal abstract class Element
{
    public const float Eps = 0.01f;
    public abstract Plan Measure(RenderContext c, float w, float h);
    public abstract void Draw(RenderContext c, float w, float h);
    public virtual IEnumerable<Element> Children => [];
    /// <summary>Hands the inherited text style down the tree once, before layout.</summary>
    public virtual void Prepare(TextStyle style)
    {
        foreach (var child in Children) child.Prepare(style);
    }

    internal static void At(RenderContext c, float x, float y, Action draw)
    {
        c.Canvas.Save();
        c.Canvas.Translate(x, y);
        draw();
        c.Canvas.Restore();
    }

    internal static SKColor ParseColor(string? hex) =>
        hex is not null && SKColor.TryParse(hex, out var color) ? color : SKColors.Black;
}

/// <summary>An element whose drawing pass is its measuring pass with drawing switched on.</summary>
internal abstract class FlowElement : Element
{
    public override Plan Measure(RenderContext c, float w, float h) => Walk(c, w, h, draw: false);
    public override void Draw(RenderContext c, float w, float h) => Walk(c, w, h, draw: true);
    protected abstract Plan Walk(RenderContext c, float w, float h, bool draw);
}

/// <summary>A container slot holding at most one child; an empty slot takes no space.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child;
    public override Plan Measure(RenderContext c, float w, float h) => Child?.Measure(c, w, h) ?? new Plan(Fit.Full, 0, 0);
    public override void Draw(RenderContext c, float w, float h) => Child?.Draw(c, w, h);
    public override IEnumerable<Element> Children => Child is null ? [] : [Child];
}

internal sealed class CellSlot : Slot, ITableCellContainer
{
    public int Span = 1;

    public ITableCellContainer ColumnSpan(int columns)
    {
        Span = columns;
        return this;
    }
}

internal sealed class Padding(float left, float top, float right, float bottom) : Slot
{
    public override Plan Measure(RenderContext c, float w, float h)
    {
        if (w - left - right < -Eps || h - top - bottom < -Eps) return Plan.Wrap;
        var p = base.Measure(c, Math.Max(0, w - left - right), Math.Max(0, h - top - bottom));
        return p.Fits ? p with { W = p.W + left + right, H = p.H + top + bottom } : Plan.Wrap;
    }

    public override void Draw(RenderContext c, float w, float h) =>
        At(c, left, top, () => base.Draw(c, Math.Max(0, w - left - right), Math.Max(0, h - top - bottom)));
}

internal sealed class Background(string color) : Slot
{
    public override void Draw(RenderContext c, float w, float h)
    {
        using var paint = new SKPaint { Color = ParseColor(color), IsAntialias = false };
        c.Canvas.DrawRect(0, 0, w, h, paint);
        base.Draw(c, w, h);
    }
}

/// <summary>Border lines drawn inside the edges, over the content; BorderColor sets the colour afterwards.</summary>
internal sealed class Border(float left, float top, float right, float bottom) : Slot
{
    public string Color = "#000000";

    public override void Draw(RenderContext c, float w, float h)
    {
        base.Draw(c, w, h);
        using var paint = new SKPaint { Color = ParseColor(Color), IsAntialias = false };
        if (top > 0) c.Canvas.DrawRect(0, 0, w, top, paint);
        if (bottom > 0) c.Canvas.DrawRect(0, h - bottom, w, bottom, paint);
        if (left > 0) c.Canvas.DrawRect(0, 0, left, h, paint);
        if (right > 0) c.Canvas.DrawRect(w - right, 0, right, h, paint);
    }
}

/// <summary>Places the child at its own size inside the space; an axis without alignment keeps the full space.</summary>
internal sealed class Alignment(float? horizontal, float? vertical) : Slot
{
    public override void Draw(RenderContext c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        if (!p.Fits) return;
        var cw = horizontal is null ? w : Math.Min(p.W, w);
        var ch = vertical is null ? h : Math.Min(p.H, h);
        At(c, (w - cw) * (horizontal ?? 0), (h - ch) * (vertical ?? 0), () => base.Draw(c, cw, ch));
    }
}

/// <summary>A fixed width or height. A size larger than the space waits for the next page.</summary>
internal sealed class Sized(float? width, float? height) : Slot
{
    public override Plan Measure(RenderContext c, float w, float h)
    {
        if (!c.Force && ((width ?? 0) > w + Eps || (height ?? 0) > h + Eps)) return Plan.Wrap;
        var cw = Math.Min(w, width ?? w);
        var ch = Math.Min(h, height ?? h);
        var p = base.Measure(c, cw, ch);
        return p.Fits ? p with { W = width is null ? p.W : cw, H = height is null ? p.H : ch } : Plan.Wrap;
    }

    public override void Draw(RenderContext c, float w, float h) => base.Draw(c, Math.Min(w, width ?? w), Math.Min(h, height ?? h));
}

/// <summary>Keeps its content on one page: if only part of it fits, it moves whole to the next page.</summary>
internal sealed class ShowEntire : Slot
{
    public override Plan Measure(RenderContext c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        return p.Kind == Fit.Partial && !c.Force ? Plan.Wrap : p;
    }
}

internal sealed class DefaultStyle(Func<TextStyle, TextStyle> handler) : Slot
{
    public override void Prepare(TextStyle style) => base.Prepare(handler(style));
}

internal sealed class Line(float thickness) : Element, ILine
{
    string _color = "#000000";

    public ILine LineColor(string color)
    {
        _color = color;
        return this;
    }

    public override Plan Measure(RenderContext c, float w, float h) =>
        thickness <= h + Eps || c.Force ? new Plan(Fit.Full, w, thickness) : Plan.Wrap;

    public override void Draw(RenderContext c, float w, float h)
    {
        using var paint = new SKPaint { Color = ParseColor(_color) };
        c.Canvas.DrawRect(0, 0, w, thickness, paint);
    }
}

/// <summary>Items stacked top to bottom; the page may break between items or inside one that can split.</summary>
internal sealed class ColumnElement : FlowElement
{
    public readonly List<Slot> Items = [];
    int _first;

    public override IEnumerable<Element> Children => Items;

    protected override Plan Walk(RenderContext c, float w, float h, bool draw)
    {
        float y = 0, width = 0;
        for (var i = _first; i < Items.Count; i++)
        {
            var p = Items[i].Measure(c, w, h - y);
            if (!p.Fits)
            {
                if (i == _first) return Plan.Wrap;
                return new Plan(Fit.Partial, width, y);
            }
            if (draw)
            {
                At(c, 0, y, () => Items[i].Draw(c, w, p.H));
                _first = p.Kind == Fit.Full ? i + 1 : i;
            }
            y += p.H;
            width = Math.Max(width, p.W);
            if (p.Kind == Fit.Partial) return new Plan(Fit.Partial, width, y);
        }
        if (draw) _first = 0;
        return new Plan(Fit.Full, width, y);
    }
}

/// <summary>Items side by side at constant, relative or natural width, all stretched to the row's height.</summary>
internal sealed class RowElement : FlowElement
{
    public enum Kind { Constant, Relative, Auto }
    public readonly List<(Kind Kind, float Size, Slot Slot)> Items = [];
    bool[]? _done;

    public override IEnumerable<Element> Children => Items.Select(i => (Element)i.Slot);

    float[] Widths(RenderContext c, float w, float h)
    {
        var widths = new float[Items.Count];
        float used = 0, relative = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var (kind, size, slot) = Items[i];
            if (kind == Kind.Constant) widths[i] = size;
            else if (kind == Kind.Auto) widths[i] = slot.Measure(c, Math.Max(0, w - used), h).W;
            else relative += size;
            used += widths[i];
        }
        var unit = relative > 0 ? Math.Max(0, w - used) / relative : 0;
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == Kind.Relative) widths[i] = Items[i].Size * unit;
        return widths;
    }

    protected override Plan Walk(RenderContext c, float w, float h, bool draw)
    {
        _done ??= new bool[Items.Count];
        var widths = Widths(c, w, h);
        var plans = new Plan[Items.Count];
        float height = 0;
        var full = true;
        for (var i = 0; i < Items.Count; i++)
        {
            if (_done[i]) continue;
            plans[i] = Items[i].Slot.Measure(c, widths[i], h);
            if (!plans[i].Fits) return Plan.Wrap;
            height = Math.Max(height, plans[i].H);
            full &= plans[i].Kind == Fit.Full;
        }
        if (draw)
        {
            float x = 0;
            for (var i = 0; i < Items.Count; i++)
            {
                if (!_done[i]) At(c, x, 0, () => Items[i].Slot.Draw(c, widths[i], height));
                if (plans[i].Kind == Fit.Full) _done[i] = true;
                x += widths[i];
            }
            if (full) _done = null;
        }
        return new Plan(full ? Fit.Full : Fit.Partial, widths.Sum(), height);
    }
}

/// <summary>
/// A table: cells fill the columns left to right and wrap to a new row; cells of one row share its height;
/// the page breaks between rows and the header rows repeat on every page the table reaches.
/// </summary>
internal sealed class TableElement : FlowElement
{
    public readonly List<(bool Relative, float Size)> Columns = [];
    public readonly List<CellSlot> HeaderCells = [];
    public readonly List<CellSlot> Cells = [];
    List<List<(CellSlot Cell, int Col, int Span)>>? _header, _rows;
    int _row;
    bool[]? _done;

    public override IEnumerable<Element> Children => HeaderCells.Concat(Cells);

    List<List<(CellSlot, int, int)>> Place(List<CellSlot> cells)
    {
        var rows = new List<List<(CellSlot, int, int)>>();
        var n = Math.Max(1, Columns.Count);
        var current = new List<(CellSlot, int, int)>();
        var col = 0;
        foreach (var cell in cells)
        {
            var span = Math.Clamp(cell.Span, 1, n);
            if (col + span > n) { rows.Add(current); current = []; col = 0; }
            current.Add((cell, col, span));
            col += span;
            if (col == n) { rows.Add(current); current = []; col = 0; }
        }
        if (current.Count > 0) rows.Add(current);
        return rows;
    }

    float[] Lefts(float w)
    {
        float constant = Columns.Where(c => !c.Relative).Sum(c => c.Size), relative = Columns.Where(c => c.Relative).Sum(c => c.Size);
        var unit = relative > 0 ? Math.Max(0, w - constant) / relative : 0;
        var lefts = new float[Columns.Count + 1];
        for (var i = 0; i < Columns.Count; i++) lefts[i + 1] = lefts[i] + (Columns[i].Relative ? Columns[i].Size * unit : Columns[i].Size);
        return lefts;
    }

    (Fit Kind, float H, Plan[] Plans) MeasureRow(RenderContext c, List<(CellSlot Cell, int Col, int Span)> row, float[] lefts, float h, bool[]? done)
    {
        var plans = new Plan[row.Count];
        float height = 0;
        var kind = Fit.Full;
        for (var i = 0; i < row.Count; i++)
        {
            if (done?[i] == true) continue;
            var (cell, col, span) = row[i];
            plans[i] = cell.Measure(c, lefts[Math.Min(col + span, lefts.Length - 1)] - lefts[col], h);
            if (!plans[i].Fits) kind = Fit.Wrap;
            else if (plans[i].Kind == Fit.Partial && kind == Fit.Full) kind = Fit.Partial;
            height = Math.Max(height, plans[i].H);
        }
        return (kind, height, plans);
    }

    void DrawRow(RenderContext c, List<(CellSlot Cell, int Col, int Span)> row, float[] lefts, float y, float height, bool[]? done)
    {
        for (var i = 0; i < row.Count; i++)
        {
            if (done?[i] == true) continue;
            var (cell, col, span) = row[i];
            var width = lefts[Math.Min(col + span, lefts.Length - 1)] - lefts[col];
            At(c, lefts[col], y, () => cell.Draw(c, width, height));
        }
    }

    protected override Plan Walk(RenderContext c, float w, float h, bool draw)
    {
        _header ??= Place(HeaderCells);
        _rows ??= Place(Cells);
        var lefts = Lefts(w);
        float y = 0;
        foreach (var row in _header)
        {
            var (kind, height, _) = MeasureRow(c, row, lefts, h - y, null);
            if (kind != Fit.Full && !c.Force) return Plan.Wrap;
            if (draw) DrawRow(c, row, lefts, y, height, null);
            y += height;
        }
        var count = 0;
        for (var r = _row; r < _rows.Count; r++)
        {
            var done = r == _row ? _done : null;
            var (kind, height, plans) = MeasureRow(c, _rows[r], lefts, h - y, done);
            if (kind == Fit.Full)
            {
                if (draw) { DrawRow(c, _rows[r], lefts, y, height, done); _row = r + 1; _done = null; }
                y += height;
                count++;
                continue;
            }
            // A row that does not fit waits for the next page, unless it cannot fit on an empty page either.
            if (count == 0 && c.Force && kind == Fit.Partial)
            {
                if (draw)
                {
                    DrawRow(c, _rows[r], lefts, y, h - y, done);
                    _done ??= new bool[_rows[r].Count];
                    for (var i = 0; i < plans.Length; i++) if (plans[i].Kind == Fit.Full) _done[i] = true;
                }
                return new Plan(Fit.Partial, w, h);
            }
            if (count == 0) return Plan.Wrap;
            return new Plan(Fit.Partial, w, y);
        }
        if (draw) { _row = 0; _done = null; }
        return new Plan(Fit.Full, w, y);
    }
}
