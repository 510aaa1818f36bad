/*
 * Turns noon day charts (BanKind.Hi) into Japanese text for social-media cards. The three
 * direction builders share one pattern: calculate the chart for noon of the date, score it, and
 * take the top-scoring direction. The formation builder instead composes a full reading and lists
 * its formations. Each returns an SnsCardContent, and FirstSentence trims long meanings to their
 * opening sentence for the body.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using KimonPro.Text;

namespace KimonPro.Application.Operations;

/// <summary>SNS カード用の見出し・表データ。</summary>
public sealed record SnsCardContent(
    string Title,
    string Headline,
    string SubHeadline,
    IReadOnlyList<(string Label, string Value)> Rows,
    string Body,
    string Footnote);

/// <summary>SNS カード用の素材を作る。</summary>
public static class KimonSnsContentBuilder
{
    /// <summary>
    /// Builds one row per purpose in KimonDirectionWheel.Purposes. The headline and subheadline are
    /// filled only when HoiPurpose.General is among those purposes; otherwise they stay empty
    /// strings.
    /// </summary>
    public static SnsCardContent BuildTodayHoi(DateOnly date, KimonProfile profile, IKimonChartCalculator calculator, IHoiScorer scorer)
    {
        KimonChart chart = calculator.Calculate(date.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);
        var rows = new List<(string Label, string Value)>();
        string headline = "", sub = "";
        foreach (HoiPurpose p in KimonDirectionWheel.Purposes)
        {
            // Ties go to the lower palace number: two directions at 80 points yield the one whose
            // (int)Palace is smaller. First throws if the scorer returns no directions.
            HoiDirectionScore best = scorer.Score(chart, p).Directions.OrderByDescending(d => d.Score).ThenBy(d => (int)d.Palace).First();
            rows.Add((KimonTextKeys.Label(p), $"{KimonTextKeys.DirectionName(best.Palace)}（{best.Score}点）"));
            if (p == HoiPurpose.General) { headline = KimonTextKeys.DirectionName(best.Palace); sub = $"総合の最良方位　{best.Score}点"; }
        }
        return new SnsCardContent(
            $"{date:yyyy年M月d日}の吉方位", headline, sub, rows,
            $"{KimonToolLabels.DunLabel(chart.Dun)}{chart.JuNumber}局・{KimonToolLabels.YuanLabel(chart.Yuan)}の日盤（正午）で、目的ごとに最も点数の高い方位を並べました。",
            "※ 行動の向きの目安です。ご自身の状況を優先してお過ごしください。");
    }

    /// <summary>
    /// Computes a separate noon chart for each of the seven days from weekStart, scoring only the
    /// Overall purpose. The result is one row per day.
    /// </summary>
    public static SnsCardContent BuildWeekHoi(DateOnly weekStart, KimonProfile profile, IKimonChartCalculator calculator, IHoiScorer scorer)
    {
        var rows = new List<(string Label, string Value)>();
        for (int i = 0; i < 7; i++)
        {
            DateOnly d = weekStart.AddDays(i);
            KimonChart chart = calculator.Calculate(d.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);
            HoiDirectionScore best = scorer.Score(chart, HoiPurpose.General).Directions.OrderByDescending(x => x.Score).ThenBy(x => (int)x.Palace).First();
            rows.Add(($"{d:M/d}（{KimonToolLabels.Weekday(d)}）", $"{KimonTextKeys.DirectionName(best.Palace)}（{best.Score}点）"));
        }
        return new SnsCardContent("今週の吉方位", $"{weekStart:M/d}〜{weekStart.AddDays(6):M/d}", "総合の最良方位", rows,
            "各日の日盤（正午）で、総合の目的に最も点数の高い方位です。", "※ 行動の向きの目安です。ご自身の状況を優先してお過ごしください。");
    }

    public static SnsCardContent BuildTodayDoor(DateOnly date, KimonProfile profile, IKimonChartCalculator calculator, IHoiScorer scorer, KimonTextRepository text)
    {
        KimonChart chart = calculator.Calculate(date.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile);
        HoiDirectionScore best = scorer.Score(chart, HoiPurpose.General).Directions.OrderByDescending(d => d.Score).ThenBy(d => (int)d.Palace).First();
        // The card shows the door sitting in the palace of today's best Overall direction.
        Door door = chart.Doors[best.Palace];
        // entry may be null. In that case the name falls back to door.ToString(), other fields
        // show "―", and the body becomes empty.
        var entry = text.FindHachimon(KimonTextKeys.ToTextId(door));
        var rows = new List<(string Label, string Value)>
        {
            ("八門", entry?.Name ?? door.ToString()),
            ("分類", entry?.Classification ?? "―"),
            ("位置", KimonTextKeys.KanjiName(best.Palace) + "（" + KimonTextKeys.DirectionName(best.Palace) + "）"),
            ("キーワード", entry is null ? "―" : string.Join("・", entry.Keywords.Take(3))),
        };
        return new SnsCardContent($"{date:yyyy年M月d日}の八門", entry?.Name ?? door.ToString(), $"総合の最良方位 {KimonTextKeys.DirectionName(best.Palace)} にある門",
            rows, FirstSentence(entry?.Meaning ?? ""), "※ 八門は傾向を読むための目安です。");
    }

    public static SnsCardContent BuildTodayKakkyoku(DateOnly date, KimonProfile profile, KimonReadingComposer composer)
    {
        KimonReadingDocument doc = composer.Compose(new KimonReadingRequest("SNS", null, date.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, profile));
        // Global formations come before per-palace ones. Duplicates by Id keep their first
        // occurrence, so unique[0] is a global formation whenever one exists.
        var unique = doc.GlobalKakkyoku.Concat(doc.Palaces.SelectMany(p => p.Kakkyoku)).GroupBy(k => k.Id).Select(g => g.First()).ToList();
        KimonOverviewSection ov = doc.Overview;
        if (unique.Count == 0)
            return new SnsCardContent($"{date:yyyy年M月d日}の格局", "特記なし", $"{KimonToolLabels.DunLabel(ov.Dun)}{ov.JuNumber}局・{KimonToolLabels.YuanLabel(ov.Yuan)}",
                new[] { ("値符", ov.ZhiFuText), ("値使", ov.ZhiShiText) }, "この日の日盤には、特に取り上げる格局は成立していません。", "※ 格局は傾向を読むための目安です。");
        KimonKakkyokuText k = unique[0];
        // Only the first four formations appear as rows, labelled by kind.
        var rows = unique.Take(4).Select(x => (x.Kind, x.Name)).ToList();
        return new SnsCardContent($"{date:yyyy年M月d日}の格局", k.Name, $"{k.Kind}　{KimonToolLabels.DunLabel(ov.Dun)}{ov.JuNumber}局",
            rows, FirstSentence(k.Meaning), "※ 格局は傾向を読むための目安です。");
    }

    /// <summary>
    /// Returns the text up to and including the first '。': "吉。凶。" gives "吉。". Text with no '。',
    /// including an empty string, is returned whole.
    /// </summary>
    private static string FirstSentence(string text)
    {
        int i = text.IndexOf('。');
        return i < 0 ? text : text[..(i + 1)];
    }
}
