/*
 * Holds the read-only rows that the Rikkou direction ranking and twelve-month views bind to, and
 * builds their text labels from chart data. GanZhi indexes fixed character strings by stem and
 * branch enum values, and Ju joins the Ju number with the yuan label.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;
using KimonPro.Text;

namespace KimonPro.Presentation.Models;

/// <summary>陸壬 方位別8マス ランキング行（読み取り専用レコード）。</summary>
public sealed record RikkouDirectionRow(
    Palace Palace, string PalaceName, string DirectionName,
    int YearScore, int MonthScore, int Total, string Verdict, bool IsBest);

/// <summary>陸壬 12ヶ月推移 行（読み取り専用レコード）。</summary>
public sealed record RikkouMonthRow(
    string MonthLabel, string PeriodLabel, string JuLabel,
    string DirectionName, int YearScore, int MonthScore,
    int Total, string Verdict, bool IsTarget);

/// <summary>陸壬 表示用ラベルの組み立て。</summary>
public static class RikkouLabels
{
    /// <summary>
    /// Character order must match the Stem and Branch enum order, because GanZhi indexes these
    /// strings directly by enum value.
    /// </summary>
    private const string Stems = "甲乙丙丁戊己庚辛壬癸";
    private const string Branches = "子丑寅卯辰巳午未申酉戌亥";
    private const string Numerals = "一二三四五六七八九";

    /// <summary>GanZhi を「戊子」形式に整形する。</summary>
    public static string GanZhi(GanZhi gz)
        => $"{Stems[(int)gz.Stem]}{Branches[(int)gz.Branch]}";

    /// <summary>陸壬の局表示。陰局のみのため「陰X局+元」に統一する。</summary>
    public static string Ju(KimonChart chart)
    {
        var yuan = chart.Yuan switch
        {
            Yuan.Upper => "上元",
            Yuan.Middle => "中元",
            _ => "下元",
        };
        // JuNumber must be 1 to 9: a value of 3 picks the third numeral, and any value outside
        // that range throws IndexOutOfRangeException.
        return $"陰{Numerals[chart.JuNumber - 1]}局{yuan}";
    }
}
