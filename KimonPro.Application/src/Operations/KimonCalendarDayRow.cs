using System;
using System.Collections.Generic;

namespace KimonPro.Application.Operations;

/// <summary>
/// 月間表の1日分の行。
/// </summary>
/// <param name="Date">対象日。</param>
/// <param name="Weekday">日〜土。</param>
/// <param name="DayPillar">日柱（干支）。</param>
/// <param name="DunJu">陽3局のような局ラベル。</param>
/// <param name="Yuan">上元/中元/下元。</param>
/// <param name="SolarTerm">当日の節気名。</param>
/// <param name="TermNote">入り日注記。入り日に当たらなければ null。</param>
/// <param name="HourCells">時辰ごとのセルの文字列。</param>
public sealed record KimonCalendarDayRow(
    DateOnly Date,
    string Weekday,
    string DayPillar,
    string DunJu,
    string Yuan,
    string SolarTerm,
    string? TermNote,
    IReadOnlyList<string> HourCells);
