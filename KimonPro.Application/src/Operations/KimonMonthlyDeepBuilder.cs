/*
 * Builds the twelve-month report body. It fetches each month of the year from the analyzer, then
 * walks the months in order and writes one trend sentence per month about the best direction for
 * the General purpose.
 */
namespace KimonPro.Application.Operations;

using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;

/// <summary>12か月深読み本文。</summary>
public sealed record KimonMonthlyDeepContent(
    int Year,
    string CustomerName,
    string ProfileName,
    IReadOnlyList<string> PurposeLabels,
    IReadOnlyList<KimonMonthAnalysis> Months,
    IReadOnlyList<string> TrendNotes);

/// <summary>月次深読みの注釈を組み立てる。</summary>
public static class KimonMonthlyDeepBuilder
{
    /// <summary>本文モデルを作る。</summary>
    public static KimonMonthlyDeepContent Build(int year, string customerName, KimonMonthAnalyzer analyzer)
    {
        // Get caches per month, so later calls on the same analyzer for this year reuse these
        // analyses.
        var months = Enumerable.Range(1, 12).Select(m => analyzer.Get(year, m)).ToList();
        var trends = new List<string>();
        KimonMonthAnalysis? prev = null;
        foreach (var month in months)
        {
            var best = month.Stat(HoiPurpose.General).Best;
            // Month 1 has no predecessor, since prev starts as null, so it only states its best
            // direction and average.
            if (prev is null)
            {
                trends.Add($"{month.Month}月：総合の最良方位は{best.DirectionName}（平均{KimonMonthAnalyzer.Avg(best.Average)}）です。");
            }
            else
            {
                var prevBest = prev.Stat(HoiPurpose.General).Best;
                // Months are compared by palace, not by name, and the average shown is always the
                // current month's.
                trends.Add(prevBest.Palace == best.Palace
                    ? $"{month.Month}月：総合の最良方位は前月と同じ{best.DirectionName}（平均{KimonMonthAnalyzer.Avg(best.Average)}）です。"
                    : $"{month.Month}月：総合の最良方位が{prevBest.DirectionName}から{best.DirectionName}へ切り替わります（平均{KimonMonthAnalyzer.Avg(best.Average)}）。");
            }
            prev = month;
        }

        var purposeLabels = KimonDirectionWheel.Purposes.Select(p => KimonTextKeys.Label(p)).ToList();
        return new KimonMonthlyDeepContent(year, customerName, analyzer.Profile.DisplayName, purposeLabels, months, trends);
    }
}
