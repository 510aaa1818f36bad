/*
 * Turns chart, calendar and purpose values into short Japanese strings for display. The lookup
 * arrays are indexed directly: Weekdays by DayOfWeek, with Sunday at 0. ShichenNames and
 * ShichenRanges share the same order, so index i of one pairs with index i of the other. The label
 * switches map every value they do not name to their last label, so an unexpected Yuan reads as 下元
 * and a non-Yang Dun as 陰.
 */
using System;
using System.Globalization;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>
/// 奇門遁甲ツール画面用の小さな表示ユーティリティ。
/// </summary>
public static class KimonToolLabels
{
    /// <summary>曜日（日〜土）。</summary>
    public static readonly string[] Weekdays = { "日", "月", "火", "水", "木", "金", "土" };

    /// <summary>十二時辰名。</summary>
    public static readonly string[] ShichenNames =
        { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };

    /// <summary>十二時辰の時間帯。</summary>
    public static readonly string[] ShichenRanges =
        { "23-1", "1-3", "3-5", "5-7", "7-9", "9-11", "11-13", "13-15", "15-17", "17-19", "19-21", "21-23" };

    /// <summary>曜日ラベル。</summary>
    public static string Weekday(DateOnly d) => Weekdays[(int)d.DayOfWeek];

    /// <summary>局ラベル（陽3局などの「陽/陰+局数」）。</summary>
    public static string DunJu(KimonChart chart)
        => (chart.Dun == Dun.Yang ? "陽" : "陰") + chart.JuNumber.ToString(CultureInfo.InvariantCulture);

    /// <summary>元ラベル（上元/中元/下元）。</summary>
    public static string YuanLabel(Yuan yuan) => yuan switch
    {
        Yuan.Upper => "上元",
        Yuan.Middle => "中元",
        _ => "下元",
    };

    /// <summary>遁ラベル（陽遁/陰遁）。</summary>
    public static string DunLabel(Dun dun) => dun == Dun.Yang ? "陽遁" : "陰遁";

    /// <summary>
    /// 引数日がこの節気の始まり（入り日）に当たる場合は注記を返し、当たらなければ null。
    /// </summary>
    public static string? TermEntryNote(DateOnly date, SolarTermInfo term)
    {
        // Midnight of the given day, so it can be compared against the calendar date of each onset
        // timestamp, with no time-zone conversion.
        var day = date.ToDateTime(TimeOnly.MinValue).Date;
        // The current term's onset is checked first, so if both onsets fell on the same day, this
        // note wins.
        if (term.OnsetJst.Date == day)
        {
            // Gives the term name and the onset's 24-hour time, for example an onset at 14:05
            // yields "<name>入り 14:05".
            return $"{term.TermName}入り {term.OnsetJst:HH:mm}";
        }

        // Also catches the day on which the following term begins.
        if (term.NextOnsetJst.Date == day)
        {
            return $"{term.NextTermName}入り {term.NextOnsetJst:HH:mm}";
        }

        // Null means neither term boundary falls on this date.
        return null;
    }

    /// <summary>出奇目的の日本語ラベル。</summary>
    public static string PurposeLabel(HoiPurpose purpose) => KimonTextKeys.Label(purpose);
}
