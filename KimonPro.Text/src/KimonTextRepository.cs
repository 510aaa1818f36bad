/*
 * Builds read-only lookup tables from CSV and JSON resources embedded in this assembly, and
 * answers key searches against them. The constructor only sets up one Lazy per table, so no
 * resource is read until a property or Find method first touches that table. The table is then
 * parsed once and the same list is returned on every later call. CSV tables pass through LoadCsv
 * and SplitCsvLine with a row mapper for each table, and JSON tables pass through LoadJson. Both
 * loaders open their streams through OpenResource, and every Find method is a linear scan over the
 * loaded list.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;
using KimonPro.Text.Models;

namespace KimonPro.Text;

/// <summary>
/// Read-only lookup for <c>M_*</c> reference data.
/// </summary>
public sealed class KimonTextRepository
{
    /// <summary>
    /// Joined to a file name to form the manifest resource name, e.g. "m_glossary.csv" becomes
    /// "KimonPro.Text.Data.m_glossary.csv".
    /// </summary>
    private const string ResourceRoot = "KimonPro.Text.Data.";

    /// <summary>
    /// Lazy built from a factory alone uses thread-safe ExecutionAndPublication mode, so concurrent
    /// first access loads a table once. An exception thrown while loading is cached and rethrown on
    /// every later access.
    /// </summary>
    private readonly Lazy<IReadOnlyList<JikkanKokuoEntry>> _jikkanKokuo;
    private readonly Lazy<IReadOnlyList<KakkyokuEntry>> _kakkyoku;
    private readonly Lazy<IReadOnlyList<ElementDomainEntry>> _hachimon;
    private readonly Lazy<IReadOnlyList<ElementDomainEntry>> _kyusei;
    private readonly Lazy<IReadOnlyList<ElementDomainEntry>> _hasshin;
    private readonly Lazy<IReadOnlyList<ThemeReadingEntry>> _themeReadings;
    private readonly Lazy<IReadOnlyList<HoiNavEntry>> _hoiNav;
    private readonly Lazy<IReadOnlyList<GlossaryEntry>> _glossary;

    public KimonTextRepository()
    {
        // Mappers read fields by position, so a row with fewer columns than the mapper reads
        // throws IndexOutOfRangeException on first access; extra columns are ignored.
        _jikkanKokuo = new Lazy<IReadOnlyList<JikkanKokuoEntry>>(() =>
            LoadCsv("m_jikkan_kokuo_text.csv", f => new JikkanKokuoEntry(f[0], f[1], f[2], f[3], f[4])));

        _kakkyoku = new Lazy<IReadOnlyList<KakkyokuEntry>>(() =>
            LoadCsv("m_kakkyoku_text.csv", f => new KakkyokuEntry(f[0], f[1], f[2], f[3])));

        // JSON tables bind properties by name, ignoring case, rather than by column position.
        _hachimon = new Lazy<IReadOnlyList<ElementDomainEntry>>(() =>
            LoadJson<ElementDomainEntry>("m_hachimon_text.json"));

        _kyusei = new Lazy<IReadOnlyList<ElementDomainEntry>>(() =>
            LoadJson<ElementDomainEntry>("m_kyusei_text.json"));

        _hasshin = new Lazy<IReadOnlyList<ElementDomainEntry>>(() =>
            LoadJson<ElementDomainEntry>("m_hasshin_text.json"));

        _themeReadings = new Lazy<IReadOnlyList<ThemeReadingEntry>>(() =>
            LoadCsv("m_theme_reading.csv", f => new ThemeReadingEntry(f[0], f[1], f[2])));

        _hoiNav = new Lazy<IReadOnlyList<HoiNavEntry>>(() =>
            LoadCsv("m_hoi_nav.csv", f => new HoiNavEntry(f[0], f[1], f[2])));

        _glossary = new Lazy<IReadOnlyList<GlossaryEntry>>(() =>
            LoadCsv("m_glossary.csv", f => new GlossaryEntry(f[0], f[1])));
    }

    public IReadOnlyList<JikkanKokuoEntry> JikkanKokuo => _jikkanKokuo.Value;

    public IReadOnlyList<KakkyokuEntry> Kakkyoku => _kakkyoku.Value;

    public IReadOnlyList<ElementDomainEntry> Hachimon => _hachimon.Value;

    public IReadOnlyList<ElementDomainEntry> Kyusei => _kyusei.Value;

    public IReadOnlyList<ElementDomainEntry> Hasshin => _hasshin.Value;

    public IReadOnlyList<ThemeReadingEntry> ThemeReadings => _themeReadings.Value;

    public IReadOnlyList<HoiNavEntry> HoiNav => _hoiNav.Value;

    public IReadOnlyList<GlossaryEntry> Glossary => _glossary.Value;

    /// <summary>
    /// Both keys are compared with string ==, which is ordinal and case-sensitive. With duplicate
    /// rows the earliest wins, and null is returned when nothing matches.
    /// </summary>
    public JikkanKokuoEntry? FindJikkanKokuo(string heaven, string earth) =>
        JikkanKokuo.FirstOrDefault(e => e.Heaven == heaven && e.Earth == earth);

    public KakkyokuEntry? FindKakkyoku(string id) =>
        Kakkyoku.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));

    public ElementDomainEntry? FindHachimon(string id) =>
        Hachimon.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));

    public ElementDomainEntry? FindKyusei(string id) =>
        Kyusei.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));

    public ElementDomainEntry? FindHasshin(string id) =>
        Hasshin.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));

    public ThemeReadingEntry? FindThemeReading(string theme, string level) =>
        ThemeReadings.FirstOrDefault(e => e.Theme == theme && e.Level == level);

    public HoiNavEntry? FindHoiNav(string purpose, string level) =>
        HoiNav.FirstOrDefault(e => e.Purpose == purpose && e.Level == level);

    public GlossaryEntry? FindGlossaryTerm(string term) =>
        Glossary.FirstOrDefault(e => e.Term == term);

    /// <summary>
    /// The first line is dropped as a header and empty lines are skipped. A line holding only
    /// spaces is still parsed as a row.
    /// </summary>
    private static IReadOnlyList<T> LoadCsv<T>(string fileName, Func<string[], T> parseRow)
    {
        using var stream = OpenResource(fileName);
        using var reader = new StreamReader(stream, Encoding.UTF8);

        var rows = new List<T>();
        // An empty resource makes this return null, so the loop never runs and the result is an
        // empty list.
        reader.ReadLine(); // header

        string? line;
        // Each physical line is split on its own, so a quoted field that contains a line break is
        // split into separate rows.
        while ((line = reader.ReadLine()) is not null)
        {
            if (line.Length == 0) continue;
            rows.Add(parseRow(SplitCsvLine(line)));
        }

        return rows;
    }

    private static IReadOnlyList<T> LoadJson<T>(string fileName)
    {
        using var stream = OpenResource(fileName);
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        // A JSON literal null deserializes to null and becomes an empty list.
        return JsonSerializer.Deserialize<List<T>>(stream, options) ?? [];
    }

    private static Stream OpenResource(string fileName)
    {
        var assembly = typeof(KimonTextRepository).Assembly;
        var resourceName = ResourceRoot + fileName;
        // A missing resource throws here, and the error reaches callers through the Lazy on first
        // access.
        return assembly.GetManifestResourceStream(resourceName)
               ?? throw new InvalidOperationException($"埋め込みリソースが見つかりません: {resourceName}");
    }

    /// <summary>
    /// Walks the line once, toggling a quoted mode. For example, a,"b,""c""",d yields a, then b,"c"
    /// and then d, because commas inside quotes are kept and a doubled quote stands for one quote.
    /// </summary>
    private static string[] SplitCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    // Looks one character ahead and advances i past the second quote so it is not
                    // read again.
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            else if (c == '"')
            {
                // A quote also opens quoted mode mid-field, so ab"c,d" yields the single field
                // abc,d.
                inQuotes = true;
            }
            else if (c == ',')
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is added after the loop, so "a," yields "a" and an empty string.
        fields.Add(current.ToString());
        return fields.ToArray();
    }
}
