/*
 * Clamps the span, labels each day from a noon chart, then asks the scanner for each purpose in
 * turn. Each purpose's candidates become a ranked top and bottom list with min, max and average
 * scores. The kept scans and top-day sets then fill one matrix row per day, with scores and marks
 * in the same purpose order as the labels.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>Builds the per-purpose day-selection overview and the day-by-purpose score matrix.</summary>
public static class KimonTakujitsuReportBuilder
{
    public const int MinDays = 7;
    public const int MaxDays = 120;
    public const int TopCount = 10;
    public const int BottomCount = 5;

    public static KimonTakujitsuReportContent Build(
        DateOnly from,
        int days,
        KimonProfile profile,
        ITakujitsuScanner scanner,
        IKimonChartCalculator calculator)
    {
        // Out-of-range spans are pulled in, not rejected: 3 becomes 7 and 200 becomes 120, and the
        // report returns the clamped value.
        days = Math.Clamp(days, MinDays, MaxDays);
        var to = from.AddDays(days - 1);
        var purposes = KimonDirectionWheel.Purposes;
        // Built once per day so top, bottom and matrix rows share the label instead of
        // recalculating the chart.
        var dunJu = new Dictionary<DateOnly, string>();
        for (var d = from; d <= to; d = d.AddDays(1))
            dunJu[d] = KimonToolLabels.DunJu(
                calculator.Calculate(d.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile));

        var scans = new List<IReadOnlyList<TakujitsuCandidate>>();
        var blocks = new List<KimonTakujitsuPurposeBlock>();
        foreach (var purpose in purposes)
        {
            var scan = scanner.ScanDays(from, to, purpose, profile);
            scans.Add(scan);
            // Ties on score fall back to the earlier date, keeping ranks stable.
            var ordered = scan
                .OrderByDescending(c => c.Score)
                .ThenBy(c => c.Date)
                .ToList();

            var top = ordered.Take(TopCount).Select((c, i) => new KimonTakujitsuDayLine(
                i + 1,
                c.Date,
                KimonToolLabels.Weekday(c.Date),
                dunJu[c.Date],
                c.Score))
                .ToList();

            // Skipping at least TopCount keeps bottom days out of the top list: 30 days skips 25
            // and keeps 5, 12 days keeps 2, and 7 days leaves it empty; Reverse puts the worst
            // first.
            var bottom = ordered
                .Skip(Math.Max(TopCount, ordered.Count - BottomCount))
                .Reverse()
                .Select((c, i) => new KimonTakujitsuDayLine(
                    i + 1,
                    c.Date,
                    KimonToolLabels.Weekday(c.Date),
                    dunJu[c.Date],
                    c.Score))
                .ToList();

            blocks.Add(new KimonTakujitsuPurposeBlock(
                KimonTextKeys.Label(purpose),
                top,
                bottom,
                scan.Count == 0 ? 0 : scan.Min(c => c.Score),
                scan.Count == 0 ? 0 : scan.Max(c => c.Score),
                scan.Count == 0 ? 0 : Math.Round(scan.Average(c => c.Score), 1)));
        }

        var topSets = blocks.Select(b => b.Top.Select(t => t.Date).ToHashSet()).ToList();
        var matrix = new List<KimonTakujitsuMatrixRow>();
        for (var date = from; date <= to; date = date.AddDays(1))
        {
            // Each scan must hold a candidate for every date in the range, or First throws.
            var scores = scans.Select(s => s.First(c => c.Date == date).Score).ToList();
            var marks = topSets.Select(t => t.Contains(date)).ToList();
            matrix.Add(new KimonTakujitsuMatrixRow(
                date,
                KimonToolLabels.Weekday(date),
                dunJu[date],
                scores,
                marks));
        }

        return new KimonTakujitsuReportContent(
            from,
            to,
            days,
            profile.DisplayName,
            purposes.Select(p => KimonTextKeys.Label(p)).ToList(),
            blocks,
            matrix);
    }
}
