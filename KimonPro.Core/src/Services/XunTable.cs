/*
 * Loads the void-day table from a CSV file at construction and serves its rows keyed by the cycle
 * index of each row's starting stem-branch pair. Construction fails unless exactly six distinct
 * start pairs are read.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

internal sealed record XunRow(GanZhi XunStart, Stem Gi, Branch Kong1, Branch Kong2);

/// <summary>
/// §6.5 旬空表 — 6 旬ごとの契（Gi）と空亡2支（xun_start＝旬始之日）。
/// </summary>
internal sealed class XunTable
{
    private readonly Dictionary<int, XunRow> _byStartIndex;

    public XunTable(string csvPath)
    {
        if (!File.Exists(csvPath))
            throw new FileNotFoundException($"Xun master not found: {csvPath}", csvPath);

        _byStartIndex = new Dictionary<int, XunRow>();
        // Skip(1) drops the header row, and blank lines are ignored.
        foreach (var line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            var parts = line.Split(',');
            if (parts.Length < 4)
                throw new FormatException($"Invalid xun row: {line}");

            var xunStart = KanjiText.ParseGanZhi(parts[0].Trim());
            var gi = KanjiText.ParseStem(parts[1].Trim());
            var k1 = KanjiText.ParseBranch(parts[2].Trim());
            var k2 = KanjiText.ParseBranch(parts[3].Trim());
            // A repeated start pair overwrites the earlier row, so a duplicate lowers the count
            // checked below instead of raising an error here.
            _byStartIndex[xunStart.SexagenaryIndex] = new XunRow(xunStart, gi, k1, k2);
        }

        if (_byStartIndex.Count != 6)
            throw new InvalidOperationException($"Expected 6 xun rows, got {_byStartIndex.Count}.");
    }

    public int RowCount => _byStartIndex.Count;

    public XunRow Lookup(int xunStartIndex)
    {
        // Only the six start indices are keys, so passing an arbitrary day's index throws instead
        // of finding its period.
        if (!_byStartIndex.TryGetValue(xunStartIndex, out var row))
            throw new KeyNotFoundException($"Xun row not found for start index {xunStartIndex}.");
        return row;
    }
}
