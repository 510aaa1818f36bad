/*
 * Builds one month of calendar rows by calling the chart calculator, with the same profile, once
 * per day for the day chart and twelve times per day for two-hour charts. Each row joins the noon
 * day chart's pillars, yuan and solar term with twelve hour cells, and the hour labels are built
 * once for all rows.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>
/// 選択月の全日について金鏡式の時盤 12 地支と日盤を求める。
/// </summary>
public static class KimonCalendarBuilder
{
    /// <summary>指定月のカレンダー内容を構築する。</summary>
    /// <param name="year">対象年。</param>
    /// <param name="month">対象月。</param>
    /// <param name="profile">適用規則セット。</param>
    /// <param name="calculator">盤計算機。</param>
    public static KimonCalendarContent Build(int year, int month, KimonProfile profile,
        IKimonChartCalculator calculator)
    {
        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month));
        }

        // Names and ranges are paired by index, so both lists must stay in the same order.
        var hourLabels = KimonToolLabels.ShichenNames
            .Select((name, i) => name + "(" + KimonToolLabels.ShichenRanges[i] + ")")
            .ToList();
        var rows = new List<KimonCalendarDayRow>();
        // Leap years are handled here, so February 2024 gives 29 rows.
        int dayInMonth = DateTime.DaysInMonth(year, month);
        for (int d = 1; d <= dayInMonth; d++)
        {
            var date = new DateOnly(year, month, d);
            KimonChart dayChart = calculator.Calculate(
                date.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);
            var hours = new List<string>(12);
            for (int h = 0; h < 12; h++)
            {
                // h*2 gives 0:00, 2:00 … 22:00, one chart per label.
                DateTime at = date.ToDateTime(new TimeOnly(h * 2, 0));
                KimonChart timeChart = calculator.Calculate(at, BanKind.Toki, profile);
                string cell = KimonToolLabels.DunJu(timeChart);
                // Markers are appended in this fixed order, so a cell with both flags ends in
                // "伏不".
                if (timeChart.IsFukugin) cell += "伏";
                if (timeChart.IsGofuguji) cell += "不";
                hours.Add(cell);
            }
            // A null note becomes an empty string.
            string termNote = KimonToolLabels.TermEntryNote(date, dayChart.SolarTerm) ?? "";
            rows.Add(new KimonCalendarDayRow(
                Date: date,
                Weekday: KimonToolLabels.Weekday(date),
                DayPillar: KanjiText.ToKanji(dayChart.Pillars.Day),
                DunJu: KimonToolLabels.DunJu(dayChart),
                Yuan: KimonToolLabels.YuanLabel(dayChart.Yuan),
                SolarTerm: dayChart.SolarTerm.TermName,
                TermNote: termNote,
                HourCells: hours));
        }

        return new KimonCalendarContent(year, month, profile.DisplayName, hourLabels, rows);
    }
}
