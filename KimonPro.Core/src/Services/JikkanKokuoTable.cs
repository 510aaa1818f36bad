/*
 * Loads a comma-separated master of heaven-stem/earth-stem pairings into a dictionary keyed by the
 * stem pair. It rejects any file that does not give exactly 100 distinct pairs, which is every
 * combination of the ten stems. Lookup returns a row or throws, and IdOf builds a pair id from the
 * stems alone, without reading the loaded rows.
 */
using System.Text;
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

internal sealed record JikkanKokuoRow(
    Stem Heaven,
    Stem Earth,
    string Name,
    string Rank,
    string Meaning);

internal sealed class JikkanKokuoTable
{
    private readonly Dictionary<(Stem Heaven, Stem Earth), JikkanKokuoRow> _rows;

    public JikkanKokuoTable(string csvPath)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException("Jikkan-kokuo master not found: " + csvPath, csvPath);
        }

        _rows = new Dictionary<(Stem, Stem), JikkanKokuoRow>();
        // The first line is skipped as a header. Fields are split on bare commas with no quoting,
        // so a comma inside a meaning cuts it short, and anything past the fifth field is dropped.
        foreach (var line in File.ReadLines(csvPath, Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var parts = line.Split(',');
            if (parts.Length < 3)
            {
                throw new FormatException("Invalid jikkan-kokuo row: " + line);
            }

            var heaven = KanjiText.ParseStem(parts[0].Trim());
            var earth = KanjiText.ParseStem(parts[1].Trim());
            var name = parts[2].Trim();
            var rank = parts.Length > 3 ? parts[3].Trim() : string.Empty;
            var meaning = parts.Length > 4 ? parts[4].Trim() : string.Empty;

            // A repeated pair overwrites the earlier row, which lowers the count so the 100-row
            // check below fails.
            _rows[(heaven, earth)] = new JikkanKokuoRow(heaven, earth, name, rank, meaning);
        }

        if (_rows.Count != 100)
        {
            throw new InvalidOperationException($"Expected 100 jikkan-kokuo rows, got {_rows.Count}.");
        }
    }

    public int RowCount => _rows.Count;

    public JikkanKokuoRow Lookup(Stem heaven, Stem earth) =>
        _rows.TryGetValue((heaven, earth), out var row)
            ? row
            : throw new KeyNotFoundException($"Jikkan-kokuo row not found for {heaven}/{earth}.");

    public string IdOf(Stem heaven, Stem earth) =>
        KanjiText.ToKanji(heaven) + KanjiText.ToKanji(earth);
}
