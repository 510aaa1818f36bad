// Stand-in for the QuestPDF library, which is not used here: only the members this code calls, with real layout drawn through SkiaSharp.
// Text: font lookup (registered families, else the installed Japanese Mincho), per-character fallback,
// line breaking (anywhere between CJK characters with kinsoku rules, at spaces for Latin words, at '\n'),
// and text blocks that split between pages at line boundaries.
using System.Runtime.InteropServices;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

/// <summary>
/// Lays out a block of text in one style with SkiaSharp and draws it line by line across pages.
/// Shape gives each character the style's typeface from FontStore, or a per-codepoint fallback
/// where that face has no glyph, and measures its advance; Break then cuts the text at '\n' and
/// wraps each paragraph at its last allowed break point. Walk takes as many whole lines as fit the
/// height, or one when forced, and when drawing remembers where the next page resumes. A collecting
/// FontSession records the codepoints each typeface draws; WithSubsets turns them into HarfBuzz
/// subsets, which DrawLine uses for any run whose characters were all recorded.
/// </summary>
internal readonly record struct Face(SKTypeface Typeface, bool FakeBold);

/// <summary>Fonts registered by family name, and the fallback when a family or a glyph is missing.</summary>
internal static class FontStore
{
    static readonly Lock Gate = new();
    static readonly Dictionary<string, List<SKTypeface>> Families = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<int, SKTypeface?> ByCharacter = [];
    static SKTypeface? _default;

    public static void Register(string family, SKTypeface typeface)
    {
        lock (Gate)
        {
            if (!Families.TryGetValue(family, out var faces)) Families[family] = faces = [];
            faces.Add(typeface);
        }
    }

    /// <summary>The installed Japanese Mincho (IPAex), or whatever font fontconfig has for kana.</summary>
    public static SKTypeface Default
    {
        get
        {
            lock (Gate)
            {
                return _default ??= Match("IPAexMincho") ?? Match("IPAex明朝") ?? Match("IPAMincho")
                    ?? SKFontManager.Default.MatchCharacter('あ') ?? SKTypeface.Default;
            }
        }
    }

    static SKTypeface? Match(string family)
    {
        var typeface = SKFontManager.Default.MatchFamily(family);
        return typeface is not null && typeface.FamilyName.Equals(family, StringComparison.OrdinalIgnoreCase) ? typeface : null;
    }

    /// <summary>The registered face nearest the weight; a missing semi-bold or bold weight is drawn emboldened.</summary>
    public static Face Resolve(string? family, int weight)
    {
        List<SKTypeface>? faces;
        lock (Gate) Families.TryGetValue(family ?? "", out faces);
        if (faces is null || faces.Count == 0) return new Face(Default, weight >= 600);
        var best = faces.OrderBy(f => Math.Abs(f.FontWeight - weight)).ThenBy(f => f.FontWeight).First();
        return new Face(best, weight >= 600 && best.FontWeight < 600);
    }

    public static SKTypeface? ForCharacter(int codepoint)
    {
        lock (Gate)
        {
            if (!ByCharacter.TryGetValue(codepoint, out var typeface))
                ByCharacter[codepoint] = typeface = SKFontManager.Default.MatchCharacter(codepoint);
            return typeface;
        }
    }

    static readonly Dictionary<SKTypeface, SKFont> Probes = [];

    public static bool Has(SKTypeface typeface, int codepoint)
    {
        lock (Gate)
        {
            if (!Probes.TryGetValue(typeface, out var font)) Probes[typeface] = font = new SKFont(typeface);
            return font.GetGlyph(codepoint) != 0;
        }
    }
}

/// <summary>
/// Fonts of one rendering pass. The first pass records which characters each typeface draws; the PDF pass then
/// embeds subsets of just those characters (whole fonts would make every PDF several megabytes).
/// </summary>
internal sealed class FontSession(bool collect)
{
    /// <summary>Whether this pass records the characters drawn (only the first pass of a PDF does).</summary>
    public bool Collects => collect;

    readonly Dictionary<SKTypeface, HashSet<int>> _used = [];
    readonly Dictionary<SKTypeface, SKTypeface> _subsets = [];

    public void Use(SKTypeface typeface, string text)
    {
        if (!collect) return;
        if (!_used.TryGetValue(typeface, out var set)) _used[typeface] = set = [];
        foreach (var rune in text.EnumerateRunes()) set.Add(rune.Value);
    }

    public FontSession WithSubsets()
    {
        var next = new FontSession(false);
        foreach (var (typeface, set) in _used)
        {
            var subset = FontSubsetter.Subset(typeface, set);
            if (subset is not null) { next._subsets[typeface] = subset; next._used[typeface] = set; }
        }
        return next;
    }

    /// <summary>The typeface to draw with: the subset when it holds every character of the run.</summary>
    public SKTypeface ForDrawing(SKTypeface typeface, string text) =>
        _subsets.TryGetValue(typeface, out var subset) && text.EnumerateRunes().All(r => _used[typeface].Contains(r.Value)) ? subset : typeface;
}

/// <summary>Font subsetting through HarfBuzz's hb_subset, in the native library that SkiaSharp's HarfBuzz package ships.</summary>
internal static class FontSubsetter
{
    const string Lib = "libHarfBuzzSharp";
    [DllImport(Lib)] static extern IntPtr hb_blob_create(IntPtr data, uint length, int mode, IntPtr user, IntPtr destroy);
    [DllImport(Lib)] static extern void hb_blob_destroy(IntPtr blob);
    [DllImport(Lib)] static extern IntPtr hb_blob_get_data(IntPtr blob, out uint length);
    [DllImport(Lib)] static extern IntPtr hb_face_create(IntPtr blob, uint index);
    [DllImport(Lib)] static extern void hb_face_destroy(IntPtr face);
    [DllImport(Lib)] static extern IntPtr hb_face_reference_blob(IntPtr face);
    [DllImport(Lib)] static extern IntPtr hb_subset_input_create_or_fail();
    [DllImport(Lib)] static extern void hb_subset_input_destroy(IntPtr input);
    [DllImport(Lib)] static extern IntPtr hb_subset_input_unicode_set(IntPtr input);
    [DllImport(Lib)] static extern void hb_set_add(IntPtr set, uint codepoint);
    [DllImport(Lib)] static extern IntPtr hb_subset_or_fail(IntPtr face, IntPtr input);

    /// <summary>A typeface holding only the given characters, or null when subsetting is not possible (the whole font is then embedded).</summary>
    public static SKTypeface? Subset(SKTypeface typeface, HashSet<int> codepoints)
    {
        try
        {
            using var stream = typeface.OpenStream(out var index);
            if (stream is null) return null;
            using var data = SKData.Create(stream);
            var bytes = data.ToArray();
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            IntPtr blob = IntPtr.Zero, face = IntPtr.Zero, input = IntPtr.Zero, result = IntPtr.Zero, outBlob = IntPtr.Zero;
            try
            {
                blob = hb_blob_create(handle.AddrOfPinnedObject(), (uint)bytes.Length, 0 /* duplicate */, IntPtr.Zero, IntPtr.Zero);
                face = hb_face_create(blob, (uint)index);
                input = hb_subset_input_create_or_fail();
                if (input == IntPtr.Zero) return null;
                var set = hb_subset_input_unicode_set(input);
                foreach (var cp in codepoints) hb_set_add(set, (uint)cp);
                result = hb_subset_or_fail(face, input);
                if (result == IntPtr.Zero) return null;
                outBlob = hb_face_reference_blob(result);
                var ptr = hb_blob_get_data(outBlob, out var length);
                if (ptr == IntPtr.Zero || length == 0) return null;
                var subset = new byte[length];
                Marshal.Copy(ptr, subset, 0, (int)length);
                return SKTypeface.FromData(SKData.CreateCopy(subset));
            }
            finally
            {
                if (outBlob != IntPtr.Zero) hb_blob_destroy(outBlob);
                if (result != IntPtr.Zero) hb_face_destroy(result);
                if (input != IntPtr.Zero) hb_subset_input_destroy(input);
                if (face != IntPtr.Zero) hb_face_destroy(face);
                if (blob != IntPtr.Zero) hb_blob_destroy(blob);
                handle.Free();
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }
}

internal enum TextPiece { PageNumber, TotalPages }

/// <summary>A block of text in one style, wrapped to the width and split between pages at line boundaries.</summary>
internal sealed class TextElement : FlowElement
{
    public readonly List<object> Pieces = [];
    public TextStyle Own = new();
    TextStyle _style = TextStyle.Default;
    (float LineHeight, float Baseline)? _metrics;
    int _line;
    // Layout cache: the text and width it was made for.
    string? _text;
    float _width = -1, _widest;
    List<(int Start, int End, float Width)> _lines = [];
    Face[] _faces = [];
    float[] _advances = [];

    public override void Prepare(TextStyle style) => (_style, _metrics) = (Own.Over(style), null);

    float Size => _style.Size ?? 12f;

    string Resolve(RenderContext c) => string.Concat(Pieces.Select(p => p switch
    {
        TextPiece.PageNumber => c.PageNumber.ToString(),
        TextPiece.TotalPages => c.TotalPages.ToString(),
        _ => p.ToString()
    }));

    /// <summary>Line height and baseline of the style, worked out once per rendering pass.</summary>
    (float LineHeight, float Baseline) Metrics()
    {
        if (_metrics is { } known) return known;
        using var font = new SKFont(FontStore.Resolve(_style.Family, _style.Weight ?? 400).Typeface, Size);
        var m = font.Metrics;
        var natural = m.Descent - m.Ascent;
        var line = _style.Height is { } factor ? Size * factor : natural + Math.Max(0, m.Leading);
        return (_metrics = (line, (line - natural) / 2 - m.Ascent)).Value;
    }

    protected override Plan Walk(RenderContext c, float w, float h, bool draw)
    {
        Layout(c, w);
        var (lineHeight, baseline) = Metrics();
        var n = 0;
        while (_line + n < _lines.Count && (n + 1) * lineHeight <= h + Eps) n++;
        if (n == 0)
        {
            if (!c.Force) return Plan.Wrap;
            n = 1;
        }
        var full = _line + n >= _lines.Count;
        if (draw)
        {
            for (var i = 0; i < n; i++) DrawLine(c, _lines[_line + i], i * lineHeight + baseline);
            _line = full ? 0 : _line + n;
        }
        return new Plan(full ? Fit.Full : Fit.Partial, _widest, n * lineHeight);
    }

    void DrawLine(RenderContext c, (int Start, int End, float Width) line, float y)
    {
        using var paint = new SKPaint { Color = ParseColor(_style.Color ?? "#000000"), IsAntialias = true };
        float x = 0;
        var i = line.Start;
        while (i < line.End)
        {
            var face = _faces[i];
            var j = i;
            float width = 0;
            while (j < line.End && _faces[j] == face) width += _advances[j++];
            var run = _text!.Substring(i, j - i);
            using var font = new SKFont(c.Fonts.ForDrawing(face.Typeface, run), Size) { Embolden = face.FakeBold, Subpixel = true };
            c.Canvas.DrawText(run, x, y, SKTextAlign.Left, font, paint);
            x += width;
            i = j;
        }
    }

    void Layout(RenderContext c, float w)
    {
        var text = Resolve(c);
        if (text == _text && (Math.Abs(w - _width) < Eps || (w >= _widest - Eps && w <= _width))) return;
        if (text != _text) Shape(c, text);
        _width = w;
        _lines = Break(text, w);
        _widest = _lines.Count == 0 ? 0 : _lines.Max(l => l.Width);
        if (_line >= _lines.Count) _line = 0;
    }

    /// <summary>Picks a typeface for every character and measures its advance.</summary>
    void Shape(RenderContext c, string text)
    {
        _text = text;
        var primary = FontStore.Resolve(_style.Family, _style.Weight ?? 400);
        _faces = new Face[text.Length];
        _advances = new float[text.Length];
        var fonts = new Dictionary<Face, SKFont>();
        try
        {
            for (var i = 0; i < text.Length; i++)
            {
                // A line break takes no width and draws nothing.
                if (text[i] == '\n') { _faces[i] = primary; continue; }
                var pair = char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]);
                var cp = pair ? char.ConvertToUtf32(text[i], text[i + 1]) : text[i];
                var face = primary;
                if (!FontStore.Has(primary.Typeface, cp) && FontStore.ForCharacter(cp) is { } other) face = primary with { Typeface = other };
                if (!fonts.TryGetValue(face, out var font)) fonts[face] = font = new SKFont(face.Typeface, Size) { Embolden = face.FakeBold, Subpixel = true };
                var s = pair ? text.Substring(i, 2) : text[i].ToString();
                _faces[i] = face;
                _advances[i] = font.MeasureText(s);
                c.Fonts.Use(face.Typeface, s);
                if (pair) { _faces[i + 1] = face; i++; }
            }
        }
        finally
        {
            foreach (var font in fonts.Values) font.Dispose();
        }
    }

    const string NoStart = "、。，．,.）)]｝」』】〉》〕］・ー‐–—…‥〜ゝゞヽヾぁぃぅぇぉっゃゅょゎゕゖァィゥェォッャュョヮヵヶ！？!?：；:;％%";
    const string NoEnd = "（(［[｛「『【〈《〔";

    static bool IsCjk(char ch) => ch is >= '\u2E80' and <= '\u9FFF' or >= '\uF900' and <= '\uFAFF' or >= '\uFF00' and <= '\uFFEF' || char.IsSurrogate(ch);

    static bool CanBreakBefore(string text, int i)
    {
        char a = text[i - 1], b = text[i];
        if (char.IsLowSurrogate(b) || b == ' ') return false;
        if (a == ' ') return true;
        return (IsCjk(a) || IsCjk(b)) && !NoStart.Contains(b) && !NoEnd.Contains(a);
    }

    List<(int, int, float)> Break(string text, float max)
    {
        var lines = new List<(int, int, float)>();
        var start = 0;
        while (true)
        {
            var end = text.IndexOf('\n', start);
            BreakParagraph(text, start, end < 0 ? text.Length : end, max, lines);
            if (end < 0) return lines;
            start = end + 1;
        }
    }

    void BreakParagraph(string text, int start, int end, float max, List<(int, int, float)> lines)
    {
        var lineStart = start;
        var lastBreak = -1;
        float width = 0;
        for (var i = start; i < end; i++)
        {
            if (i > lineStart && CanBreakBefore(text, i)) lastBreak = i;
            if (width + _advances[i] > max + Eps && i > lineStart && !char.IsLowSurrogate(text[i]))
            {
                var at = lastBreak > lineStart ? lastBreak : i;
                lines.Add(Line(text, lineStart, at));
                lineStart = at;
                while (lineStart < end && text[lineStart] == ' ') lineStart++;
                lastBreak = -1;
                width = 0;
                for (var k = lineStart; k < i; k++) width += _advances[k];
                if (lineStart > i) { i = lineStart - 1; continue; }
            }
            width += _advances[i];
        }
        lines.Add(Line(text, lineStart, end));
    }

    (int, int, float) Line(string text, int start, int end)
    {
        var visible = end;
        while (visible > start && text[visible - 1] == ' ') visible--;
        float width = 0;
        for (var k = start; k < visible; k++) width += _advances[k];
        return (start, end, width);
    }
}
