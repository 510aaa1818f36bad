/*
 * Turns a reading document into a fixed set of display strings: a header with the subject name,
 * moment and board mode, a chart line, the value-flag line, a special-flags line and one
 * best-direction entry per purpose. Build reads only the document's Overview, Chart, Subject and
 * HoiNav, and formats them in place.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;

namespace KimonPro.Application.Operations;

/// <summary>
/// <see cref="KimonReadingDocument"/> から、1画面に収めるためのダイジェストを作る。
/// </summary>
public static class KimonCockpitSnapshotBuilder
{
    public static KimonCockpitSnapshot Build(KimonReadingDocument doc)
    {
        var overview = doc.Overview;
        var chart = doc.Chart;

        // Only BanKind.Toki gets the first label; every other kind falls back to the
        // second.
        var modeLabel = overview.Kind == BanKind.Toki ? "時盤" : "日盤";
        var header = $"{doc.Subject.DisplayName} 様　{overview.MomentJst:yyyy年M月d日 H時mm分}の{modeLabel}";
        var chartLine = $"{KimonToolLabels.DunLabel(chart.Dun)}{overview.JuNumber}局・{KimonToolLabels.YuanLabel(overview.Yuan)}／節気 {overview.SolarTermName}／符頭 {overview.FuTouKanji}・旬首の儀 {overview.XunshuGiKanji}";
        var zhiLine = $"値符 {overview.ZhiFuText}／値使 {overview.ZhiShiText}";
        var flagsLine = overview.SpecialFlagTexts.Count == 0
            ? "全局にかかる特記事項はありません。"
            : string.Join(" ", overview.SpecialFlagTexts);

        var bests = doc.HoiNav
            .Select(n => new KimonCockpitBest(n.PurposeLabel, $"{n.BestPalaceName}（{n.BestDirectionName}）　{n.BestScore}点・{n.Level}"))
            .ToList();

        return new KimonCockpitSnapshot(header, chartLine, zhiLine, flagsLine, bests);
    }
}
