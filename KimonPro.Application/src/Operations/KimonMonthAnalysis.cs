/*
 * Analyzes one calendar month of direction scores. It computes the daily score sets for the month,
 * averages them per palace for every purpose to pick a best and worst direction, repeats the
 * averaging for each week span, ranks the top days and collects solar-term entry notes. Results
 * are cached per year and month, so repeated Get calls return the same KimonMonthAnalysis built
 * from the fixed profile, calculator and scorer.
 */
namespace KimonPro.Application.Operations;

using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

/// <summary>1か月分の方位平均と週次データ。</summary>
public sealed record KimonMonthAnalysis(
    int Year,
    int Month,
    DateOnly First,
    DateOnly Last,
    string StartTerm,
    IReadOnlyList<string> TermBoundaries,
    IReadOnlyList<KimonMonthPurposeStat> Purposes,
    IReadOnlyList<KimonWeekStat> Weeks,
    IReadOnlyList<KimonTakujitsuDayLine> BestDays)
{
    /// <summary>目的別の統計。</summary>
    public KimonMonthPurposeStat Stat(HoiPurpose purpose) => Purposes.First(p => p.Purpose == purpose);
}

/// <summary>月スコアを期間・目的ごとに集計する。</summary>
public sealed class KimonMonthAnalyzer
{
    /// <summary>吉日として出す上位日数。</summary>
    public const int BestDayCount = 3;

    private readonly IKimonChartCalculator _calculator;
    private readonly IHoiScorer _scorer;
    /// <summary>
    /// Entries are never removed or refreshed; this only holds together because Profile, calculator
    /// and scorer are set once in the constructor.
    /// </summary>
    private readonly Dictionary<(int Year, int Month), KimonMonthAnalysis> _cache = new();

    /// <summary>プロファイルを使って分析器を作る。</summary>
    public KimonMonthAnalyzer(KimonProfile profile, IKimonChartCalculator calculator, IHoiScorer scorer)
    {
        Profile = profile;
        _calculator = calculator;
        _scorer = scorer;
    }

    /// <summary>プロファイル。</summary>
    public KimonProfile Profile { get; }

    /// <summary>指定月を分析する。</summary>
    public KimonMonthAnalysis Get(int year, int month)
    {
        if (_cache.TryGetValue((year, month), out var cached))
        {
            return cached;
        }

        var analysis = Compute(year, month);
        _cache[(year, month)] = analysis;
        return analysis;
    }

    private KimonMonthAnalysis Compute(int year, int month)
    {
        var first = new DateOnly(year, month, 1);
        var last = new DateOnly(year, month, DateTime.DaysInMonth(year, month));
        var days = KimonDailyScores.Compute(first, last, Profile, _calculator, _scorer);

        var purposes = KimonDirectionWheel.Purposes;
        var monthStats = new List<KimonMonthPurposeStat>();
        for (var pi = 0; pi < purposes.Count; pi++)
        {
            var averages = Averages(days, pi);
            // The highest average wins, and a tie goes to the palace with the lower numeric value:
            // two palaces both at 3.5 with values 2 and 7 give palace 2.
            var best = averages
                .OrderByDescending(d => d.Average)
                .ThenBy(d => (int)d.Palace)
                .First();
            // The worst pick uses the same low-palace tie-break, so when every average is equal
            // the best and worst are the same palace.
            var worst = averages
                .OrderBy(d => d.Average)
                .ThenBy(d => (int)d.Palace)
                .First();
            monthStats.Add(new KimonMonthPurposeStat(
                purposes[pi], KimonTextKeys.Label(purposes[pi]), averages, best, worst));
        }

        var weeks = new List<KimonWeekStat>();
        foreach (var span in KimonMonthlyWeekGrouper.Group(year, month))
        {
            // The span's From and To bounds are both inclusive, and days only cover this month, so
            // a week clipped at the month edge averages just the days inside it.
            var inWeek = days.Where(d => d.Date >= span.From && d.Date <= span.To).ToList();
            // Weekly averages use only purpose index 0, not every purpose.
            var averages = Averages(inWeek, 0);
            var best = averages
                .OrderByDescending(d => d.Average)
                .ThenBy(d => (int)d.Palace)
                .First();
            weeks.Add(new KimonWeekStat(span.WeekNo, span.From, span.To, averages, best));
        }

        // Days are ranked by their index-0 total, with ties going to the earlier date, and ranks
        // start at 1.
        var bestDays = days
            .OrderByDescending(d => d.Total(0))
            .ThenBy(d => d.Date)
            .Take(BestDayCount)
            .Select((d, rank) => new KimonTakujitsuDayLine(
                rank + 1, d.Date, KimonToolLabels.Weekday(d.Date), KimonToolLabels.DunJu(d.Chart), d.Total(0)))
            .ToList();
        // Only days for which TermEntryNote returns non-null become boundary lines, each written
        // as month/day followed by the note.
        var notes = days
            .Select(d => (d.Date, Note: KimonToolLabels.TermEntryNote(d.Date, d.Chart.SolarTerm)))
            .Where(x => x.Note is not null)
            .Select(x => $"{x.Date.Month}/{x.Date.Day} {x.Note}")
            .ToList();
        // StartTerm is the solar term in effect on the month's first day.
        return new KimonMonthAnalysis(year, month, first, last, days[0].Chart.SolarTerm.TermName, notes, monthStats, weeks, bestDays);
    }

    private static List<KimonDirectionAverage> Averages(
        IReadOnlyList<KimonDayScoreSet> days, int purposeIndex)
    {
        // 宮を時計回りで並べる
        return KimonDirectionWheel.ClockwisePalaces
            .Select(p =>
            {
                // An empty day list averages to 0 for every palace instead of throwing, as Average
                // does on an empty sequence.
                var avg = days.Count == 0 ? 0 : days.Average(d => d.PerPurposeDirections[purposeIndex][p]);
                return new KimonDirectionAverage(p, KimonTextKeys.DirectionName(p), avg);
            })
            .ToList();
    }

    /// <summary>数値を0.1刻みで文字列にする。</summary>
    public static string Avg(double value) =>
        value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
}
