/*
 * Splits a calendar month into consecutive week spans that each end on a Sunday, numbered from 1.
 * The first and last spans are cut to the month's bounds, so every day of the month falls in
 * exactly one span.
 */
namespace KimonPro.Application.Operations;

/// <summary>
/// 한 주(週) 구간 정보 (1-based 인덱스, 해당 주의 첫날~마지막날).
/// </summary>
/// <param name="WeekNo">1-based 주차 번호.</param>
/// <param name="From">그 주의 첫 번째 날짜(이미 해당 달로 클램프됨).</param>
/// <param name="To">그 주의 마지막 날짜(이미 해당 달로 클램프됨).</param>
public sealed record KimonWeekSpan(int WeekNo, DateOnly From, DateOnly To)
{
    /// <summary><see cref="From"/>~<see cref="To"/> 의 날짜 수.</summary>
    public int DayCount => To.DayNumber - From.DayNumber + 1;
}

/// <summary>
/// 월력을 주(週, 일요일 종료 기준) 단위로 분할하는 헬퍼.
/// </summary>
public static class KimonMonthlyWeekGrouper
{
    /// <summary>
    /// <paramref name="year"/>년 <paramref name="month"/>월을 주 단위로 분할한다.
    /// 주는 일요일에 끝나며, 월 경계에서 잘린 구간은 그 달 안으로 클램프된다.
    /// 1-based로 주를 번호 매긴다: 1주차, 2주차, ...
    /// </summary>
    /// <returns>
    /// <paramref name="year"/>/<paramref name="month"/> 의 주별 구간 목록,
    /// 인덱스 0 = 1주차.
    /// </returns>
    public static IReadOnlyList<KimonWeekSpan> Group(int year, int month)
    {
        var firstDay = new DateOnly(year, month, 1);
        var lastDay = new DateOnly(year, month, DateTime.DaysInMonth(year, month));

        var spans = new List<KimonWeekSpan>();
        var cursor = firstDay;
        var weekNo = 1;

        // Each new span starts the day after the previous end, so spans never overlap or leave
        // gaps. For a month whose 1st is a Wednesday, the first span is the 1st to the 5th
        // (Sunday), and the second is the 6th to the 12th.
        while (cursor <= lastDay)
        {
            // DayOfWeek: 일=0, 월=1, ..., 토=6
            // 이 날(cursor)로부터 가장 가까운 일요일까지 남은 일수를 구한다.
            // 예: 수요일(3) → (0-3+7)%7 = 4 → +4일 = 일요일 ✓
            // 예: 일요일(0) → (0-0+7)%7 = 0 → 0일 = 일요일 ✓
            // 예: 월요일(1) → (0-1+7)%7 = 6 → +6일 = 일요일 ✓
            var daysToSunday = ((int)DayOfWeek.Sunday - (int)cursor.DayOfWeek + 7) % 7;
            var weekEnd = cursor.AddDays(daysToSunday);

            // The last span can run past the month's end, so it is cut to the last day. A 31-day
            // month starting on Wednesday ends with a 29th–31st span.
            if (weekEnd > lastDay)
                weekEnd = lastDay;

            spans.Add(new KimonWeekSpan(weekNo++, cursor, weekEnd));
            // Moving past weekEnd lets the loop end once the clamped last day has been covered.
            cursor = weekEnd.AddDays(1);
        }

        return spans;
    }
}
