using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>
/// 한 방위의 구간(월/주) 평균 점수.
/// </summary>
/// <param name="Palace">방위.</param>
/// <param name="DirectionName">방위 이름.</param>
/// <param name="Average">구간 내 평균 점수.</param>
public sealed record KimonDirectionAverage(Palace Palace, string DirectionName, double Average);

/// <summary>
/// 한 용도(Purpose)의 월별 통계.
/// </summary>
/// <param name="Purpose">용도 코드.</param>
/// <param name="PurposeLabel">용도 라벨.</param>
/// <param name="Directions">6궁 월 평균 목록.</param>
/// <param name="Best">월 평균 최고 방위.</param>
/// <param name="Worst">월 평균 최저 방위.</param>
public sealed record KimonMonthPurposeStat(
    HoiPurpose Purpose,
    string PurposeLabel,
    IReadOnlyList<KimonDirectionAverage> Directions,
    KimonDirectionAverage Best,
    KimonDirectionAverage Worst);

/// <summary>
/// 한 주차의 평균 통계.
/// </summary>
/// <param name="WeekNo">1-based 주차 번호.</param>
/// <param name="From">주 시작 날짜.</param>
/// <param name="To">주 종료 날짜.</param>
/// <param name="Directions">6궁 주간 평균 목록.</param>
/// <param name="Best">주간 평균 최고 방위.</param>
public sealed record KimonWeekStat(
    int WeekNo,
    DateOnly From,
    DateOnly To,
    IReadOnlyList<KimonDirectionAverage> Directions,
    KimonDirectionAverage Best);
