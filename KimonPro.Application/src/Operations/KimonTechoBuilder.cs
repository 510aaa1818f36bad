/*
 * Builds a twelve-month planner by charting each day of a month at noon and scoring it against
 * every purpose. BuildMonth works in three passes: it scores all days once into DayData, ranks
 * days and directions per purpose, and then emits one row per day. The rows depend on the
 * per-purpose top-day sets from the second pass, so that pass must finish first. Build only calls
 * BuildMonth for months 1 to 12 and attaches the purpose labels.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public sealed record KimonTechoMonth(
    int Month, DateOnly First, DateOnly Last, IReadOnlyList<string> TermBoundaries,
    string StartTerm, IReadOnlyList<KimonTechoPurposeSummary> Purposes,
    IReadOnlyList<KimonTechoDayRow> Days);

public sealed record KimonTechoContent(
    int Year, string CustomerName, string ProfileName,
    IReadOnlyList<string> PurposeLabels, IReadOnlyList<KimonTechoMonth> Months);

public static class KimonTechoBuilder
{
    /// <summary>
    /// Every month has at least 28 days, so Take always fills all three slots.
    /// </summary>
    public const int BestDaysPerPurpose = 3;
    public const int BestDirectionsPerPurpose = 2;

    public static KimonTechoContent Build(
        int year, string customerName, KimonProfile profile,
        IKimonChartCalculator calculator, IHoiScorer scorer)
    {
        IReadOnlyList<HoiPurpose> purposes = KimonDirectionWheel.Purposes;
        var months = new List<KimonTechoMonth>();
        for (int m = 1; m <= 12; m++)
            months.Add(BuildMonth(year, m, profile, calculator, scorer, purposes));
        return new KimonTechoContent(year, customerName, profile.DisplayName,
            purposes.Select(p => Readings.KimonTextKeys.Label(p)).ToList(), months);
    }

    public static KimonTechoMonth BuildMonth(
        int year, int month, KimonProfile profile, IKimonChartCalculator calculator,
        IHoiScorer scorer, IReadOnlyList<HoiPurpose> purposes)
    {
        var first = new DateOnly(year, month, 1);
        var last = new DateOnly(year, month, DateTime.DaysInMonth(year, month));

        // Score every day once, capturing the per-direction breakdown too.
        var data = new List<DayData>();
        for (DateOnly d = first; d <= last; d = d.AddDays(1))
        {
            // Each day is charted once, at noon with BanKind.Hi; every purpose then reuses that
            // chart.
            KimonChart chart = calculator.Calculate(d.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);
            var totals = new int[purposes.Count];
            var byDirection = new Dictionary<Palace, int>[purposes.Count];
            for (int i = 0; i < purposes.Count; i++)
            {
                HoiScoreBoard board = scorer.Score(chart, purposes[i]);
                // A day's total for a purpose is the sum of its direction scores. For example,
                // eight directions scoring 1 each give 8.
                totals[i] = board.Directions.Sum(x => x.Score);
                // ToDictionary throws if the scorer returns the same palace twice.
                byDirection[i] = board.Directions.ToDictionary(x => x.Palace, x => x.Score);
            }
            data.Add(new DayData(d, chart, totals, byDirection));
        }

        // Per-purpose ranking.
        var purposeSummaries = new List<KimonTechoPurposeSummary>();
        var topDaysByPurpose = new List<HashSet<DateOnly>>();
        for (int i = 0; i < purposes.Count; i++)
        {
            // On equal totals the earlier date wins. Rank is numbered from 1 in the order that
            // results.
            var best = data
                .OrderByDescending(d => d.Totals[i])
                .ThenBy(d => d.Date)
                .Take(BestDaysPerPurpose)
                .Select((d, rank) => new KimonTakujitsuDayLine(rank + 1, d.Date,
                    KimonToolLabels.Weekday(d.Date), KimonToolLabels.DunJu(d.Chart), d.Totals[i]))
                .ToList();
            // These sets later drive each row's mark and tags.
            topDaysByPurpose.Add(best.Select(b => b.Date).ToHashSet());

            // Each palace's score is averaged over the whole month, and ties go to the lower
            // palace value. The indexer throws if any day's board lacks that palace.
            IReadOnlyList<string> bestDirs = KimonDirectionWheel.ClockwisePalaces
                .Select(p => (Palace: p, Avg: data.Average(d => d.DirectionScores[i][p])))
                .OrderByDescending(x => x.Avg).ThenBy(x => (int)x.Palace)
                .Take(BestDirectionsPerPurpose)
                .Select(x => $"{Readings.KimonTextKeys.DirectionName(x.Palace)}（{x.Avg.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)}）")
                .ToList();

            purposeSummaries.Add(new KimonTechoPurposeSummary(
                Readings.KimonTextKeys.Label(purposes[i]), bestDirs, best));
        }

        // Day rows + month-level notes.
        var boundaryNotes = new List<string>();
        var rows = new List<KimonTechoDayRow>();
        for (int index = 0; index < data.Count; index++)
        {
            DayData d = data[index];
            // A null note becomes an empty string, and only non-empty notes are listed as month
            // boundaries.
            string note = KimonToolLabels.TermEntryNote(d.Date, d.Chart.SolarTerm) ?? "";
            if (note.Length > 0)
                boundaryNotes.Add($"{d.Date.Month}/{d.Date.Day} {note}");

            string tags = string.Join("・", Enumerable.Range(0, purposes.Count)
                .Where(i => topDaysByPurpose[i].Contains(d.Date))
                .Select(i => Readings.KimonTextKeys.Label(purposes[i])));
            // The double mark is reserved for top days of the first purpose. A day that is top
            // only for other purposes gets the single mark with their labels. For example, a day
            // in the top three for purposes 2 and 3 gets "○" and both labels joined by "・".
            string mark = topDaysByPurpose[0].Contains(d.Date) ? "◎" : (tags.Length > 0 ? "○" : "");
            rows.Add(new KimonTechoDayRow(d.Date, KimonToolLabels.Weekday(d.Date),
                KimonToolLabels.DunJu(d.Chart), d.Totals.ToList(), mark, tags, note));
        }

        // StartTerm comes from the first day's chart, and data is never empty here.
        return new KimonTechoMonth(
            month, first, last, boundaryNotes, data[0].Chart.SolarTerm.TermName,
            purposeSummaries, rows);
    }

    /// <summary>
    /// Totals and DirectionScores are indexed by position in the purposes list.
    /// </summary>
    private sealed record DayData(
        DateOnly Date, KimonChart Chart, int[] Totals, Dictionary<Palace, int>[] DirectionScores);
}
