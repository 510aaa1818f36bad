/*
 * Builds one score set per day from `from` to `to` inclusive, in date order. Each day gets a chart
 * from the calculator, taken at noon. The scorer is then called once per purpose on that chart.
 * Each resulting board is flattened into a palace-to-score dictionary, so list position i matches
 * purpose i in KimonDirectionWheel.Purposes. That shared order is what lets Total(i) and the
 * monthly and weekly aggregates index by purpose.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>
/// 해당 구간의 각 일(日)에 대해 6궁 점수 집합을 계산한 결과.
/// 월별/주별 집계 함수가 이 데이터를 소비한다.
/// </summary>
/// <param name="Date">일(日) 날짜.</param>
/// <param name="Chart">그날의 해국.</param>
/// <param name="PerPurposeDirections">
/// 목적별 6궁 점수 딕셔너리 배열.
/// <see cref="KimonDirectionWheel.Purposes"/> 순서와 동일.
/// </param>
public sealed record KimonDayScoreSet(
    DateOnly Date,
    KimonChart Chart,
    IReadOnlyList<IReadOnlyDictionary<Palace, int>> PerPurposeDirections)
{
    /// <summary>지정한 목적 인덱스의 방위 점수 합계.</summary>
    public int Total(int purposeIndex) => PerPurposeDirections[purposeIndex].Values.Sum();
}

/// <summary>구간의 일별 점수 집합을 계산하는 헬퍼.</summary>
public static class KimonDailyScores
{
    /// <summary>
    /// <paramref name="from"/> ~ <paramref name="to"/> 까지 하루 단위로 순회하며
    /// 각 일자의 해국·6궁 점수를 계산해 반환한다.
    /// 시각은 각 날 정오(12:00)를 사용한다.
    /// </summary>
    public static IReadOnlyList<KimonDayScoreSet> Compute(
        DateOnly from,
        DateOnly to,
        KimonProfile profile,
        IKimonChartCalculator calculator,
        IHoiScorer scorer)
    {
        var purposes = KimonDirectionWheel.Purposes;
        var result = new List<KimonDayScoreSet>();

        // Both ends are included, so 1st to 3rd gives three sets. If from is after to, the loop
        // never runs and the result is empty.
        for (var day = from; day <= to; day = day.AddDays(1))
        {
            var chart = calculator.Calculate(day.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);

            // Presizing to the purpose count keeps this list aligned one-to-one with the purposes
            // array.
            var perPurpose = new List<IReadOnlyDictionary<Palace, int>>(purposes.Count);
            foreach (var purpose in purposes)
            {
                var board = scorer.Score(chart, purpose);
                perPurpose.Add(
                    board.Directions.ToDictionary(d => d.Palace, d => d.Score));
            }

            result.Add(new KimonDayScoreSet(day, chart, perPurpose));
        }

        return result;
    }
}
