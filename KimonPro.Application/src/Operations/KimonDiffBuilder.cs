/*
 * Compares an earlier and a later reading of the same client and turns the differences into a
 * KimonDiffContent. Board-level settings are rendered as display strings and compared ordinally.
 * Palaces are matched by their palace value. Patterns are reduced to name@location keys and
 * compared as sets. Each purpose's best direction is matched by purpose. With no earlier reading,
 * only the new summary and the purpose rows are produced, with "―" as the old value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>
/// 計算済みの盤2つから差分内容を作る純粋関数。決定的で外部状態を持たない。
/// before=null のときは比較対象なしとして新図のサマリだけを返す。
/// </summary>
public static class KimonDiffBuilder
{
    public static KimonDiffContent Build(string customerName,
        KimonReadingDocument? before, KimonReadingDocument after)
    {
        // With no earlier reading, the compared flag is false and both moments are the new
        // chart's. The earlier summary is empty, every change list and count is empty or zero, and
        // no purpose row is marked changed.
        if (before is null)
        {
            return new KimonDiffContent(customerName, false, after.Chart.Moment, after.Chart.Moment,
                "", Summarize(after), after.ProfileDisplayName,
                Array.Empty<KimonDiffChange>(), 0, Array.Empty<KimonDiffPalaceRow>(), 0,
                Array.Empty<KimonDiffChange>(),
                after.HoiNav.Select(n => new KimonDiffPurposeRow(n.PurposeLabel, "―",
                    $"{n.BestPalaceName}（{n.BestDirectionName}）{n.BestScore}点", false)).ToList());
        }

        var boardChanges = new List<KimonDiffChange>();
        var unchanged = 0;
        // Every board item goes through this helper. Equal strings only raise the unchanged count
        // and differing ones add a change row, so unchanged plus boardChanges.Count always equals
        // the twelve Compare calls below.
        void Compare(string category, string item, string b, string a)
        {
            if (string.Equals(b, a, StringComparison.Ordinal)) unchanged++;
            else boardChanges.Add(new KimonDiffChange(category, item, b, a));
        }

        var beforeChart = before.Chart;
        var afterChart = after.Chart;
        Compare("局", "盤種", ChartKind(beforeChart.Kind), ChartKind(afterChart.Kind));
        // Escape type and number are joined into one string, so a change in either shows as a
        // single row.
        Compare("局", "遁・局数",
            $"{KimonToolLabels.DunLabel(beforeChart.Dun)}{beforeChart.JuNumber}局", $"{KimonToolLabels.DunLabel(afterChart.Dun)}{afterChart.JuNumber}局");
        Compare("局", "三元", KimonToolLabels.YuanLabel(beforeChart.Yuan), KimonToolLabels.YuanLabel(afterChart.Yuan));
        Compare("局", "節気", beforeChart.SolarTerm.TermName, afterChart.SolarTerm.TermName);
        Compare("局", "符頭", beforeChart.FuTou.ToKanji(), afterChart.FuTou.ToKanji());
        Compare("局", "旬首の儀", beforeChart.XunshuGi.ToKanji(), afterChart.XunshuGi.ToKanji());
        Compare("値符・値使", "値符", before.Overview.ZhiFuText, after.Overview.ZhiFuText);
        Compare("値符・値使", "値使", before.Overview.ZhiShiText, after.Overview.ZhiShiText);
        Compare("旬空・駅馬",
            "旬空", string.Join("・", beforeChart.KongWang.Select(b => b.ToKanji())),
            string.Join("・", afterChart.KongWang.Select(b => b.ToKanji())));
        Compare("旬空・駅馬", "駅馬", beforeChart.MaStar.ToKanji(), afterChart.MaStar.ToKanji());
        Compare("特記", "全局伏吟（六甲時）", beforeChart.IsFukugin ? "あり" : "なし", afterChart.IsFukugin ? "あり" : "なし");
        Compare("特記", "五不遇時", beforeChart.IsGofuguji ? "あり" : "なし", afterChart.IsGofuguji ? "あり" : "なし");

        var palaceRows = new List<KimonDiffPalaceRow>();
        // ToDictionary throws if the earlier reading lists the same palace twice.
        var beforePalaces = before.Palaces.ToDictionary(p => p.Palace);
        var unchangedPalaces = 0;
        // Palaces are visited in ascending enum order. A palace found only in the later reading is
        // skipped and counted neither as changed nor as unchanged.
        foreach (var ap in after.Palaces.OrderBy(p => (int)p.Palace))
        {
            if (!beforePalaces.TryGetValue(ap.Palace, out var bp)) continue;
            var labels = new List<string>();
            if (bp.StarName != ap.StarName) labels.Add("九星");
            if (bp.DoorName != ap.DoorName) labels.Add("八門");
            if (bp.DeityName != ap.DeityName) labels.Add("八神");
            if (bp.HeavenStemKanji != ap.HeavenStemKanji) labels.Add("天盤干");
            if (bp.EarthStemKanji != ap.EarthStemKanji) labels.Add("地盤干");
            if (bp.IsKuBo != ap.IsKuBo) labels.Add("空亡宮");
            if (bp.IsMonpaku != ap.IsMonpaku) labels.Add("門迫");
            if (bp.IsGekikei != ap.IsGekikei) labels.Add("六儀撃刑");
            if (bp.IsNyubo != ap.IsNyubo) labels.Add("三奇入墓");
            // Each label names one differing field. For example, a palace that differs only in
            // door and deity yields one row labelled 八門 and 八神.
            if (labels.Count == 0) { unchangedPalaces++; continue; }
            palaceRows.Add(new KimonDiffPalaceRow(
                ap.PalaceNameKanji + "（" + ap.DirectionName + "）", PalaceText(bp), PalaceText(ap), labels));
        }

        var kakBefore = KakkyokuKeys(before);
        var kakAfter = KakkyokuKeys(after);
        var kakChanges = new List<KimonDiffChange>();
        // Newly formed patterns are listed first, then vanished ones, each sorted ordinally. The
        // "@" becomes brackets, so "X@盤全体" is shown as "X（盤全体）".
        foreach (var k in kakAfter.Except(kakBefore).OrderBy(x => x, StringComparer.Ordinal))
            kakChanges.Add(new KimonDiffChange("格局", k.Replace("@", "（") + "）", "なし", "成立"));
        foreach (var k in kakBefore.Except(kakAfter).OrderBy(x => x, StringComparer.Ordinal))
            kakChanges.Add(new KimonDiffChange("格局", k.Replace("@", "（") + "）", "成立", "なし"));

        var purposeRows = new List<KimonDiffPurposeRow>();
        foreach (var n in after.HoiNav)
        {
            // The earlier entry is matched by purpose. If there is none, the old text is "―" and
            // the row counts as changed. A score change on the same best palace is not flagged.
            var bn = before.HoiNav.FirstOrDefault(x => x.Purpose == n.Purpose);
            var newText = $"{n.BestPalaceName}（{n.BestDirectionName}）{n.BestScore}点";
            var oldText = bn is null ? "―" : $"{bn.BestPalaceName}（{bn.BestDirectionName}）{bn.BestScore}点";
            purposeRows.Add(new KimonDiffPurposeRow(n.PurposeLabel, oldText, newText,
                bn is null || bn.BestPalace != n.BestPalace));
        }

        return new KimonDiffContent(customerName, true, beforeChart.Moment, afterChart.Moment,
            Summarize(before), Summarize(after), after.ProfileDisplayName,
            boardChanges, unchanged, palaceRows, unchangedPalaces, kakChanges, purposeRows);
    }

    private static string ChartKind(BanKind kind) => kind == BanKind.Toki ? "時盤" : "日盤";

    private static string Summarize(KimonReadingDocument doc)
    {
        var c = doc.Chart;
        return $"{c.Moment:yyyy年M月d日 H時mm分}（{ChartKind(c.Kind)}・{KimonToolLabels.DunLabel(c.Dun)}{c.JuNumber}局・{c.SolarTerm.TermName}）";
    }

    private static string PalaceText(KimonPalaceSection s) =>
        $"{s.StarName}・{s.DoorName}・{s.DeityName}（天盤{s.HeavenStemKanji}／地盤{s.EarthStemKanji}）";

    /// <summary>
    /// The set is ordinal, so the same pattern appearing twice at one location counts once.
    /// </summary>
    private static HashSet<string> KakkyokuKeys(KimonReadingDocument doc)
    {
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var k in doc.GlobalKakkyoku) keys.Add(k.Name + "@盤全体");
        foreach (var p in doc.Palaces)
            foreach (var k in p.Kakkyoku) keys.Add(k.Name + "@" + p.PalaceNameKanji);
        return keys;
    }
}
