/*
 * Builds the chart summary lines that a text or RTF report prints under 立盤結果: the board facts
 * in the 盤 group and the best direction for each purpose in the 方位ナビ group, the two groups
 * TextReportSections.RelevantSummaryGroups names.
 */
using FortuneKit.Application.Operations;
using KimonPro.Application.Readings;

namespace KimonPro.Application.Operations;

/// <summary>テキスト書き出し用の立盤サマリー行。</summary>
public static class KimonTextReportSummary
{
    public const string BoardGroup = "盤";
    public const string NavGroup = "方位ナビ";

    public static IReadOnlyList<ReadingLineDto> Build(KimonReadingDocument doc)
    {
        ArgumentNullException.ThrowIfNull(doc);
        var o = doc.Overview;
        var lines = new List<ReadingLineDto>
        {
            new(BoardGroup, "鑑定日時", $"{o.MomentJst:yyyy年M月d日 H:mm}", KimonCompleteReport.KindLabel(o.Kind)),
            new(BoardGroup, "節気", o.SolarTermName, ""),
            new(BoardGroup, "局数", $"{KimonToolLabels.DunLabel(o.Dun)}{o.JuNumber}局・{KimonToolLabels.YuanLabel(o.Yuan)}", ""),
            new(BoardGroup, "符頭・旬首の儀", $"{o.FuTouKanji}・{o.XunshuGiKanji}", ""),
            new(BoardGroup, "値符", o.ZhiFuText, ""),
            new(BoardGroup, "値使", o.ZhiShiText, ""),
        };
        foreach (var flag in o.SpecialFlagTexts)
        {
            lines.Add(new ReadingLineDto(BoardGroup, "特記", flag, ""));
        }
        foreach (var k in doc.GlobalKakkyoku)
        {
            lines.Add(new ReadingLineDto(BoardGroup, "全局格", k.Name, k.Kind));
        }
        foreach (var n in doc.HoiNav)
        {
            lines.Add(new ReadingLineDto(NavGroup, n.PurposeLabel, $"{n.BestPalaceName}（{n.BestDirectionName}）{n.BestScore}点", n.Level));
        }
        return lines;
    }
}
