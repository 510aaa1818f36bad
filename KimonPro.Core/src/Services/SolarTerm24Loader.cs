/*
 * Reads a CSV with a header row holding year, Japanese term name, onset and longitude. It rejects
 * short rows and an empty file, and returns every row sorted by onset whatever the file's order.
 */
using System.Globalization;

namespace KimonPro.Core.Services;

// 24節気入口テーブル。
internal sealed record SolarTerm24Row(
    int Year,
    string TermNameJa,
    DateTime OnsetJst,
    int Longitude)
{
    /// <summary>
    /// A longitude of 15 modulo 30, normalized for negatives, marks a setsu: 315 and 45 qualify,
    /// while multiples of 30 do not.
    /// </summary>
    public bool IsSetsu => ((Longitude % 30) + 30) % 30 == 15;
}

internal static class SolarTerm24Loader
{
    /// <summary>
    /// Accepts one- or two-digit month, day and hour. Parsed onsets carry DateTimeKind.Unspecified.
    /// </summary>
    private static readonly string[] DateTimeFormats = ["yyyy/M/d H:mm", "yyyy/MM/dd HH:mm", "yyyy/M/d HH:mm", "yyyy/MM/dd H:mm"];

    /// <summary>
    /// Loads the 24 solar terms table, ordered by onset.
    /// </summary>
    public static IReadOnlyList<SolarTerm24Row> Load(string csvPath)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException($"Solar term 24 master not found: {csvPath}", csvPath);
        }

        var rows = new List<SolarTerm24Row>();

        foreach (string line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            string[] tokens = line.Split(',');
            if (tokens.Length < 4)
            {
                throw new FormatException($"Invalid solar-term-24 row: {line}");
            }

            int year = int.Parse(tokens[0], CultureInfo.InvariantCulture);
            string termName = tokens[1].Trim();
            DateTime onset = DateTime.ParseExact(
                tokens[2].Trim(),
                DateTimeFormats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None);
            int longitude = int.Parse(tokens[3], CultureInfo.InvariantCulture);

            rows.Add(new SolarTerm24Row(year, termName, onset, longitude));
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("Solar term 24 master contains no rows.");
        }

        // Callers can rely on onset order even if years or terms are interleaved in the file.
        return rows.OrderBy(r => r.OnsetJst).ToList();
    }
}
