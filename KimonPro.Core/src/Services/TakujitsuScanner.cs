/*
 * For each day or two-hour slot, picks one moment, builds a chart for it and reduces the scorer's
 * per-direction results to a single result. Results come back in time order.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>
/// 択日 — scanner over HoiScorer. A day's candidate score is the sum of its direction scores;
/// each 2h hour slot reports its best-scoring direction.
/// </summary>
public sealed class TakujitsuScanner : ITakujitsuScanner
{
    private readonly IKimonChartCalculator _calculator;
    private readonly IHoiScorer _scorer;

    public TakujitsuScanner(IKimonChartCalculator calculator, IHoiScorer scorer)
    {
        _calculator = calculator;
        _scorer = scorer;
    }

    /// <inheritdoc />
    public IReadOnlyList<TakujitsuCandidate> ScanDays(
        DateOnly from,
        DateOnly to,
        HoiPurpose purpose,
        KimonProfile profile)
    {
        if (to < from)
        {
            throw new ArgumentOutOfRangeException(nameof(to), "'to' must not be earlier than 'from'.");
        }

        var results = new List<TakujitsuCandidate>();
        // Both ends are inclusive, so a from equal to to yields one candidate. Each day is judged
        // at noon.
        for (DateOnly day = from; day <= to; day = day.AddDays(1))
        {
            DateTime moment = day.ToDateTime(new TimeOnly(12, 0));
            KimonChart chart = _calculator.Calculate(moment, BanKind.Hi, profile);
            HoiScoreBoard board = _scorer.Score(chart, purpose);
            int total = board.Directions.Sum(d => d.Score);
            // Rationale ids are merged across directions with duplicates dropped, keeping the
            // order in which they are first seen.
            List<string> rationale = board.Directions.SelectMany(d => d.RationaleIds).Distinct().ToList();
            results.Add(new TakujitsuCandidate { Date = day, Score = total, RationaleIds = rationale });
        }

        return results;
    }

    /// <inheritdoc />
    public IReadOnlyList<HoiTimeSlot> ScanHours(DateOnly day, HoiPurpose purpose, KimonProfile profile)
    {
        var slots = new List<HoiTimeSlot>();
        // Yields the twelve 時辰, which change on odd hours: 23:00–01:00 (子), 01:00–03:00 (丑), …
        // 21:00–23:00 (亥).
        for (int h = 0; h < 24; h += 2)
        {
            var start = new TimeOnly((h + 23) % 24, 0);
            var end = new TimeOnly(h + 1, 0);
            // Each slot is judged at its midpoint, for example 02:00 for the 01:00–03:00 slot.
            DateTime moment = day.ToDateTime(new TimeOnly(h, 0));
            KimonChart chart = _calculator.Calculate(moment, BanKind.Toki, profile);
            HoiScoreBoard board = _scorer.Score(chart, purpose);
            // The stable descending sort gives ties to the first direction in board order. An
            // empty direction list makes First throw.
            HoiDirectionScore best = board.Directions.OrderByDescending(d => d.Score).First();
            slots.Add(new HoiTimeSlot { Start = start, End = end, BestPalace = best.Palace, Score = best.Score });
        }

        return slots;
    }
}
