/*
 * Reads a CSV with a header row into a dictionary keyed by term id and yuan, checks that exactly
 * 72 distinct keys were loaded, then serves lookups that throw when a pair is absent. All parsing
 * happens once in the constructor, so a bad file fails at construction rather than at the first
 * lookup.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

// Internal kyokusu master (72 rows = 24 terms x 3 yuan) and its CSV loader.

internal sealed record KyokusuRow(string TermId, Yuan Yuan, Dun Dun, int Ju);

internal sealed class KyokusuTable
{
    private readonly Dictionary<(string TermId, Yuan Yuan), KyokusuRow> _rows;

    public KyokusuTable(string csvPath)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException($"Kyokusu master not found: {csvPath}", csvPath);
        }

        _rows = new Dictionary<(string TermId, Yuan Yuan), KyokusuRow>();

        // Skip(1) drops the header line, and blank lines are ignored rather than rejected.
        foreach (string line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            string[] tokens = line.Split(',');
            if (tokens.Length < 5)
            {
                throw new FormatException($"Invalid kyokusu row: {line}");
            }

            // Column 1 is never read; only the term id, yuan, dun and ju columns feed the row.
            string termId = tokens[0].Trim();
            Yuan yuan = ParseYuan(tokens[2].Trim());
            Dun dun = ParseDun(tokens[3].Trim());
            int ju = int.Parse(tokens[4].Trim(), System.Globalization.CultureInfo.InvariantCulture);

            // A repeated term/yuan pair silently replaces the earlier row, so the count check
            // below counts distinct pairs, not lines.
            _rows[(termId, yuan)] = new KyokusuRow(termId, yuan, dun, ju);
        }

        if (_rows.Count != 72)
        {
            throw new InvalidOperationException(
                $"Expected 72 kyokusu rows, got {_rows.Count}.");
        }
    }

    public int RowCount => _rows.Count;

    public KyokusuRow Lookup(string termId, Yuan yuan)
    {
        if (!_rows.TryGetValue((termId, yuan), out KyokusuRow? row))
        {
            throw new KeyNotFoundException($"Kyokusu row not found for term '{termId}' / yuan '{yuan}'.");
        }

        return row;
    }

    /// <summary>
    /// Matching is exact and case-sensitive after trimming, so "Upper" throws a FormatException.
    /// </summary>
    private static Yuan ParseYuan(string text) => text switch
    {
        "upper"  => Yuan.Upper,
        "middle" => Yuan.Middle,
        "lower"  => Yuan.Lower,
        _ => throw new FormatException($"Unknown yuan value: '{text}'"),
    };

    private static Dun ParseDun(string text) => text switch
    {
        "yang" => Dun.Yang,
        "yin"  => Dun.Yin,
        _ => throw new FormatException($"Unknown dun value: '{text}'"),
    };
}
