/*
 * Produces the complete reading document as two parallel outputs from one chart: a list of table
 * rows tagged by group name, and a finished report text. Build first checks that the profile
 * matches the reading, then runs the day scan and the hour scan once. The same results feed both
 * the rows and the text, so table and prose always agree. The row builders and the text writers
 * each append to a shared list or StringBuilder in a fixed order, and that order is the order the
 * caller sees. The class is static and keeps no state between calls.
 */
using System.Text;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>
/// 鑑定文書づくり（methodology §7.1「完全鑑定書」）。
///
/// 鑑定基準日時を起点に、九宮全展開・宮別の読み・方位採点（七目的）・当日の吉時間帯・
/// 今後60日の択日を織り込んだ「完全鑑定書」を作る。
///
/// 設計:
///   - 結果タブ（[鑑定基準日時]・[流派]）の文脈にそのまま乗る §7.1 行為。
///   - 九宮・採点・吉時間帯・60日の各要素はここで組み立てる。
///   - 構造化行は「1行の表」で返す。本文もここで組み立てて返す。
/// </summary>
public static class KimonCompleteReport
{
    /// <summary>鑑定文書の見出し（主題）。</summary>
    public const string ThemeMarker = "完全鑑定書";

    /// <summary>60日走査の日数。</summary>
    public const int ScanDays = 60;

    /// <summary>
    /// These group names fill the first column of every row, so a consumer can split the flat row
    /// list back into its five tables.
    /// </summary>
    public const string GroupNinePalaces = "九宮全展開";
    public const string GroupPalaceReading = "宮別の読み";
    public const string GroupScoreTable = "方位採点表";
    public const string GroupTodaySlots = "吉時間帯（当日）";
    public const string GroupScan60 = "60日択日";

    /// <summary>採点表のヘッダ行（rowLabel の印）。Value は七目的の見出しを竖線で連結する。</summary>
    public const string ScoreHeaderLabel = "__header__";

    /// <summary>採点表のセル区切り（見出しも各目的の点もこの印で繋ぐ）。</summary>
    public const char ScoreSeparator = '|';

    /// <summary>
    /// Each heading matches the bracketed title that the corresponding Append method writes, for
    /// example 【値符・値使と局数の根拠】 from AppendJuBasis.
    /// </summary>
    public const string JuBasisHeading = "値符・値使と局数の根拠";
    public const string Scan60Heading = "今後60日の択日の要点";
    public const string SlotsHeading = "当日の吉時間帯の要点";
    public const string YojinHeading = "用神別の読み";
    public const string ClosingHeading = "結び";

    /// <summary>曜日の漢字（DateOnly.DayOfWeek は 0=日）。</summary>
    private static readonly string[] Weekdays = ["日", "月", "火", "水", "木", "金", "土"];

    /// <summary>宮の表示名（九宮名＋方位）。</summary>
    private static string PalaceLabel(KimonPalaceSection s)
        => s.PalaceNameKanji + "（" + s.DirectionName + "）";

    /// <summary>
    /// 鑑定文書を作る。profile は doc の結果を作った流派と同じであること
    /// （旬空・駅馬・値符からの遁数は流派の設定で変わるため、矛盾を防ぐ）。
    /// </summary>
    public static KimonCompleteReportContent Build(
        KimonReadingDocument doc, KimonProfile profile, ITakujitsuScanner scanner)
    {
        // The check runs before any scanning, so a mismatched profile fails fast with
        // ArgumentException and produces no partial output.
        if (profile.Id != doc.Subject.ProfileId)
        {
            throw new ArgumentException("Profile does not match the reading document.", nameof(profile));
        }

        var purpose = doc.Subject.PrimaryPurpose;
        // Only the date part of the moment is kept, so both scans start on the reading day
        // whatever its time of day.
        var from = DateOnly.FromDateTime(doc.Overview.MomentJst);
        // The end date is from plus ScanDays − 1, for example day 1 plus 59. If the scanner
        // includes both ends, this covers exactly ScanDays dates.
        var days = scanner.ScanDays(from, from.AddDays(ScanDays - 1), purpose, profile);
        // The hour scan covers the reading day only, with the same purpose and profile as the day
        // scan.
        var slots = scanner.ScanHours(from, purpose, profile);

        // Rows are grouped in this call order: nine palaces, readings, score table, today's slots,
        // then the 60 days.
        var rows = new List<KimonCompleteRow>();
        AddNinePalaceRows(doc, rows);
        AddPalaceReadingRows(doc, rows);
        AddScoreTableRows(doc, rows);
        AddSlotRows(doc, slots, rows);
        AddScan60Rows(days, rows);

        // Text sections follow this order. AppendDeepReadings may write nothing, and each other
        // section ends with a blank line.
        var sb = new StringBuilder();
        AppendJuBasis(doc, sb);
        AppendSlots(doc, purpose, slots, sb);
        AppendScan60(from, purpose, days, sb);
        AppendYojin(doc, sb);
        AppendDeepReadings(doc, sb);
        AppendClosing(doc, purpose, days, sb);

        // TrimEnd drops the trailing blank line of the last section. The scan results are returned
        // too, so the caller does not need to scan again.
        return new KimonCompleteReportContent(sb.ToString().TrimEnd(), rows, from, days, slots);
    }

    // === 構造化行（methodology §9.3・説明タブ[一覧名]の列挙）===

    /// <summary>九宮全展開。方位ごとに天盤・地盤・格局・特記、最後に全局格の行。</summary>
    private static void AddNinePalaceRows(KimonReadingDocument doc, List<KimonCompleteRow> rows)
    {
        var chart = doc.Chart;
        // ToDictionary throws if doc.Palaces holds the same palace twice.
        var byPalace = doc.Palaces.ToDictionary(p => p.Palace);

        // The rows follow this fixed order, with the centre fifth, regardless of the order of
        // doc.Palaces.
        foreach (var palace in new[]
        {
            Palace.Kan1, Palace.Kon2, Palace.Shin3, Palace.Son4, Palace.Chu5,
            Palace.Ken6, Palace.Da7, Palace.Gon8, Palace.Ri9
        })
        {
            // The centre row comes from chart data alone and shows its earth stem plus the palace
            // where 天禽星 lodges. It is written even when doc.Palaces has no centre section.
            if (palace == Palace.Chu5)
            {
                var yadorePalace = chart.ChinYadorePalace;
                rows.Add(new KimonCompleteRow(
                    GroupNinePalaces,
                    KimonTextKeys.KanjiName(palace) + "（" + KimonTextKeys.DirectionName(palace) + "）",
                    "地盤" + KanjiText.ToKanji(chart.DiPan[Palace.Chu5]),
                    $"天禽星は{KimonTextKeys.KanjiName(yadorePalace)}（{KimonTextKeys.DirectionName(yadorePalace)}）に寄宮。中宮には八門・八神は配されません。"));
                continue;
            }

            // A palace without a section is skipped silently, so this group can have fewer than
            // nine palace rows.
            if (!byPalace.TryGetValue(palace, out var s))
            {
                continue;
            }

            // Cell parts are later joined with an ideographic space (U+3000). Only the stem pair
            // is always present.
            var cell = new List<string> { $"天盤{s.HeavenStemKanji}／地盤{s.EarthStemKanji}" };
            if (s.JikkanKokuoName is not null)
            {
                cell.Add($"十干剋応：{s.JikkanKokuoName}");
            }
            if (s.Kakkyoku.Count > 0)
            {
                cell.Add("格局：" + string.Join("、", s.Kakkyoku.Select(k => k.Name)));
            }

            var tokki = new List<string>();
            if (s.IsMonpaku)
            {
                tokki.Add("門迫");
            }
            if (s.IsGekikei)
            {
                tokki.Add("六儀撃刑");
            }
            if (s.IsNyubo)
            {
                tokki.Add("三奇入墓");
            }
            if (s.IsKuBo)
            {
                tokki.Add("空亡宮");
            }
            // A palace can carry both the 値符 and the 値使 marks when both tuples name it.
            if (palace == chart.ZhiFu.Item2)
            {
                tokki.Add("値符の宮");
            }
            if (palace == chart.ZhiShi.Item2)
            {
                tokki.Add("値使の宮");
            }
            // The 特記 part is added only when at least one flag applies.
            if (tokki.Count > 0)
            {
                cell.Add("特記：" + string.Join("、", tokki));
            }

            rows.Add(new KimonCompleteRow(
                GroupNinePalaces,
                PalaceLabel(s),
                $"{s.StarName}-{s.DoorName}-{s.DeityName}",
                string.Join("\u3000", cell)));
        }

        // With no global patterns, a single "なし" row is written. Otherwise there is one row per
        // pattern, with its kind and meaning.
        if (doc.GlobalKakkyoku.Count == 0)
        {
            rows.Add(new KimonCompleteRow(GroupNinePalaces, "全局格", "なし", "この盤で成立している全局格はありません。"));
        }
        else
        {
            foreach (var k in doc.GlobalKakkyoku)
            {
                rows.Add(new KimonCompleteRow(GroupNinePalaces, "全局格：" + k.Name, k.Kind, k.Meaning));
            }
        }
    }

    /// <summary>宮別の読み。文言は読み物タブと同じテキストテーブル。</summary>
    private static void AddPalaceReadingRows(KimonReadingDocument doc, List<KimonCompleteRow> rows)
    {
        // Unlike the fixed order above, these rows follow doc.Palaces as given.
        foreach (var section in doc.Palaces)
        {
            rows.Add(new KimonCompleteRow(
                GroupPalaceReading,
                section.PalaceNameKanji,
                $"{section.StarName}-{section.DoorName}-{section.DeityName}",
                section.ReadingText));
        }
    }

    /// <summary>
    /// 方位採点表。1行目は七目的の見出し（ラベル: __header__・値: 竖線区切り）、
    /// 以降は宮ごとの行（値: 七目的それぞれのその方位の点、なければ「-」）。
    /// 採点は（盤・流派・目的）ごとの結果なので、ここでは結果の表示しか行わない。
    /// </summary>
    private static void AddScoreTableRows(KimonReadingDocument doc, List<KimonCompleteRow> rows)
    {
        // The header value joins the purpose labels in HoiNav order. Every palace row below uses
        // the same order, so cells match by position. With seven purposes, each value has seven
        // cells and six bars.
        rows.Add(new KimonCompleteRow(
            GroupScoreTable,
            ScoreHeaderLabel,
            string.Join(ScoreSeparator, doc.HoiNav.Select(n => n.PurposeLabel)),
            ""));

        foreach (var s in doc.Palaces)
        {
            // A palace missing from a purpose's AllDirections becomes "-", so every row keeps the
            // same number of cells as the header.
            var cells = doc.HoiNav.Select(
                n => n.AllDirections.FirstOrDefault(d => d.Palace == s.Palace)?.Score.ToString() ?? "-");
            rows.Add(new KimonCompleteRow(
                GroupScoreTable,
                PalaceLabel(s),
                string.Join(ScoreSeparator, cells),
                ""));
        }
    }

    /// <summary>吉時間帯（当日）。時刻範囲・最良方位・点。</summary>
    private static void AddSlotRows(
        KimonReadingDocument doc, IReadOnlyList<HoiTimeSlot> slots, List<KimonCompleteRow> rows)
    {
        // 最良方位の九宮名を宮別の読みと揃える（宮別の読みにない宮は宮名のまま）。
        var byPalace = doc.Palaces.ToDictionary(p => p.Palace);

        foreach (var slot in slots)
        {
            // If the best palace has no section, the enum name is shown instead of the kanji
            // label.
            string best = byPalace.TryGetValue(slot.BestPalace, out var s)
                ? PalaceLabel(s)
                : slot.BestPalace.ToString();
            rows.Add(new KimonCompleteRow(
                GroupTodaySlots,
                $"{slot.Start:HH:mm}〜{slot.End:HH:mm}",
                best,
                $"{slot.Score}点"));
        }
    }

    /// <summary>「yyyy-MM-dd（曜）」。</summary>
    private static string DateLabel(DateOnly d) => $"{d:yyyy-MM-dd}（{Weekdays[(int)d.DayOfWeek]}）";

    /// <summary>60日択日。行は日付順、rank 列にスコア順の位（上位のみ印を乗せる）。</summary>
    private static void AddScan60Rows(
        IReadOnlyList<TakujitsuCandidate> days, List<KimonCompleteRow> rows)
    {
        // Ranks sort by score descending, with ties going to the earlier date, and are 1-based.
        // Scores 80, 90, 90 on days 1, 2, 3 give day 2 rank 1, day 3 rank 2 and day 1 rank 3.
        // Duplicate dates from the scanner would make ToDictionary throw.
        var rank = days
            .OrderByDescending(d => d.Score).ThenBy(d => d.Date)
            .Select((d, i) => (d.Date, Rank: i + 1))
            .ToDictionary(x => x.Date, x => x.Rank);

        // Rows keep the scanner's order. Only ranks 1 to 10 receive a 上位 label, and the rest get
        // an empty note.
        foreach (var d in days)
        {
            int r = rank[d.Date];
            rows.Add(new KimonCompleteRow(
                GroupScan60,
                DateLabel(d.Date),
                $"{d.Score}点",
                r <= 10 ? $"上位{r}位" : ""));
        }
    }

    // === 本文（アプリ層が描く・階層はここで決める）===

    internal static string KindLabel(BanKind kind) => kind == BanKind.Toki ? "時盤" : "日盤";

    /// <summary>
    /// Any value other than Yin is labelled 陽遁.
    /// </summary>
    private static string DunLabel(Dun dun) => dun == Dun.Yin ? "陰遁" : "陽遁";

    /// <summary>
    /// Any value other than Upper or Middle falls through to 下元.
    /// </summary>
    private static string YuanLabel(Yuan yuan) => yuan switch
    {
        Yuan.Upper => "上元",
        Yuan.Middle => "中元",
        _ => "下元",
    };

    /// <summary>値符・値使と局数の根拠。</summary>
    private static void AppendJuBasis(KimonReadingDocument doc, StringBuilder sb)
    {
        var chart = doc.Chart;
        var o = doc.Overview;

        sb.AppendLine("【値符・値使と局数の根拠】");
        sb.AppendLine(
            $"鑑定基準日時は{o.MomentJst:yyyy年M月d日 H時mm分}（{KindLabel(o.Kind)}・JST）です。" +
            $"この時点の節気は「{o.SolarTermName}」" +
            $"（交節 {chart.SolarTerm.OnsetJst:M月d日 H時mm分}）で、" +
            $"次の節気は「{chart.SolarTerm.NextTermName}」" +
            $"（{chart.SolarTerm.NextOnsetJst:M月d日 H時mm分}）です。");
        sb.AppendLine(
            $"四柱は年柱{KanjiText.ToKanji(chart.Pillars.Year)}・月柱{KanjiText.ToKanji(chart.Pillars.Month)}・" +
            $"日柱{KanjiText.ToKanji(chart.Pillars.Day)}・時柱{KanjiText.ToKanji(chart.Pillars.Hour)}。" +
            $"最近接の甲・己日である符頭は{o.FuTouKanji}、旬首の儀は{o.XunshuGiKanji}です。");
        sb.AppendLine(
            $"節気と三元（{YuanLabel(o.Yuan)}）から、{DunLabel(o.Dun)}{o.JuNumber}局と定まります。" +
            $"使用流派は{doc.ProfileDisplayName}です。");
        sb.AppendLine($"値符は{o.ZhiFuText}、値使は{o.ZhiShiText}です。");
        // All 旬空 branches are listed, joined with ・.
        sb.AppendLine(
            $"旬空（空亡）は{string.Join("・", chart.KongWang.Select(KanjiText.ToKanji))}、" +
            $"駅馬は{KanjiText.ToKanji(chart.MaStar)}です。");

        // When there are no flags, a fixed sentence stands in. Otherwise each flag gets its own
        // line.
        if (o.SpecialFlagTexts.Count == 0)
        {
            sb.AppendLine("全局にかかる特記事項（伏吟・五不遇時など）はありません。");
        }
        else
        {
            foreach (var t in o.SpecialFlagTexts)
            {
                sb.AppendLine($"特記事項：{t}");
            }
        }

        // This blank line separates sections. On the last section, Build's TrimEnd removes it.
        sb.AppendLine();
    }

    /// <summary>当日の吉時間帯の要点。</summary>
    private static void AppendSlots(
        KimonReadingDocument doc, HoiPurpose purpose, IReadOnlyList<HoiTimeSlot> slots, StringBuilder sb)
    {
        var byPalace = doc.Palaces.ToDictionary(p => p.Palace);

        sb.AppendLine("【当日の吉時間帯の要点】");
        sb.AppendLine(
            $"鑑定基準日の{DateOnly.FromDateTime(doc.Overview.MomentJst):yyyy年M月d日}を2時間刻みの時盤で走査した、" +
            $"{KimonTextKeys.Label(purpose)}の最良方位です。");

        // With no slots, a placeholder is written and the method returns early, so the footer
        // sentence is also left out.
        if (slots.Count == 0)
        {
            sb.AppendLine("時間帯のデータはありません。");
            sb.AppendLine();
            return;
        }

        // The top three slots are chosen by score, with ties going to the earlier start. Fewer are
        // listed when fewer slots exist.
        foreach (var slot in slots
                     .OrderByDescending(s => s.Score).ThenBy(s => s.Start)
                     .Take(3).ToList())
        {
            string best = byPalace.TryGetValue(slot.BestPalace, out var s)
                ? PalaceLabel(s)
                : slot.BestPalace.ToString();
            sb.AppendLine($"{slot.Start:HH:mm}〜{slot.End:HH:mm}　最良方位は{best}、{slot.Score}点。");
        }

        sb.AppendLine("全12時間帯の一覧は表のとおりです。距離や滞在時間の目安は実務上の目安であり、成果を保証するものではありません。");
        sb.AppendLine();
    }

    /// <summary>今後60日の択日の要点。</summary>
    private static void AppendScan60(
        DateOnly from, HoiPurpose purpose, IReadOnlyList<TakujitsuCandidate> days, StringBuilder sb)
    {
        sb.AppendLine("【今後60日の択日の要点】");
        sb.AppendLine(
            $"{DateLabel(from)}から{ScanDays}日間を、日盤（正午を代表時刻）で" +
            $"{KimonTextKeys.Label(purpose)}の目的について走査しました。" +
            "各日のスコアは、その日盤の8方位の採点を合計した値です。");

        // The empty case returns early, which the indexing into ranked further down depends on.
        if (days.Count == 0)
        {
            sb.AppendLine("走査結果はありません。");
            sb.AppendLine();
            return;
        }

        // This is the same ordering as AddScan60Rows, so the top five here are ranks 1 to 5 in the
        // table.
        var ranked = days.OrderByDescending(d => d.Score).ThenBy(d => d.Date).ToList();

        sb.AppendLine("スコアの高い日（上位5日）：");
        foreach (var d in ranked.Take(5))
        {
            sb.AppendLine($"・{DateLabel(d.Date)}　{d.Score}点");
        }

        sb.AppendLine("スコアの低い日（下位3日）：");
        // The lowest scores are listed lowest first: ranked scores 90, 70, 50, 40, 30 print 30,
        // 40, 50. With fewer than eight days, the top and bottom lists share entries.
        foreach (var d in ranked.TakeLast(3).Reverse())
        {
            sb.AppendLine($"・{DateLabel(d.Date)}　{d.Score}点");
        }

        // After the descending sort, ranked[^1] is the lowest score and ranked[0] is the highest.
        sb.AppendLine(
            $"{ScanDays}日間のスコアの幅は{ranked[^1].Score}点から{ranked[0].Score}点です。全日の一覧は表のとおりです。");
        sb.AppendLine();
    }

    /// <summary>用神別の読み。用神（主）は八門の採点に載る加点なので数字で裏づける。</summary>
    private static void AppendYojin(KimonReadingDocument doc, StringBuilder sb)
    {
        var byPalace = doc.Palaces.ToDictionary(p => p.Palace);

        sb.AppendLine("【用神別の読み】");
        sb.AppendLine(
            "方位の採点では、目的ごとに用神となる八門を加点します。" +
            "この盤で用神の門がどの方位に入っているかを、目的別に整理します。");

        // For each purpose, a summary line is written, then one line per direction tagged as
        // yojin, then that purpose's NavText.
        foreach (var nav in doc.HoiNav)
        {
            sb.AppendLine(
                $"■{nav.PurposeLabel}（最良方位：{nav.BestPalaceName}（{nav.BestDirectionName}）・" +
                $"{nav.BestScore}点・{nav.Level}）");

            foreach (var d in nav.AllDirections)
            {
                // Directions with no palace section are not reported.
                if (!byPalace.TryGetValue(d.Palace, out var s))
                {
                    continue;
                }

                // Primary is tested first, so a direction tagged both primary and secondary
                // appears only as primary.
                if (d.RationaleIds.Contains("yojin:primary"))
                {
                    sb.AppendLine(
                        $"用神（主）の{s.DoorName}は{PalaceLabel(s)}に入り、" +
                        $"この方位の{nav.PurposeLabel}の採点は{d.Score}点です。");
                }
                else if (d.RationaleIds.Contains("yojin:secondary"))
                {
                    sb.AppendLine(
                        $"用神（副）の{s.DoorName}は{PalaceLabel(s)}に入り、" +
                        $"この方位の{nav.PurposeLabel}の採点は{d.Score}点です。");
                }
            }

            sb.AppendLine(nav.NavText);
        }

        sb.AppendLine();
    }

    /// <summary>深い読み（該当がなければ何も書かない）。</summary>
    private static void AppendDeepReadings(KimonReadingDocument doc, StringBuilder sb)
    {
        // When no groups apply, the method returns before writing, so this section adds not even a
        // blank line.
        var groups = KimonDeepReading.ForReading(doc, true);
        if (groups.Count == 0)
        {
            return;
        }

        KimonDeepReading.AppendTo(sb, groups, false);
        sb.AppendLine();
    }

    /// <summary>鑑定文書を結ぶ（鑑定歴の要約行の根拠）。</summary>
    private static void AppendClosing(
        KimonReadingDocument doc, HoiPurpose purpose, IReadOnlyList<TakujitsuCandidate> days, StringBuilder sb)
    {
        var o = doc.Overview;
        // The General purpose is preferred, with the first purpose as fallback. With an empty
        // HoiNav, main is null and the direction sentence is left out.
        var main = doc.HoiNav.FirstOrDefault(n => n.Purpose == HoiPurpose.General)
                   ?? doc.HoiNav.FirstOrDefault();

        sb.AppendLine("【結び】");
        // Append rather than AppendLine keeps the closing sentences in one paragraph, which the
        // AppendLine below ends.
        sb.Append(
            $"本書は{o.MomentJst:yyyy年M月d日 H時mm分}の{KindLabel(o.Kind)}（{DunLabel(o.Dun)}{o.JuNumber}局・" +
            $"{YuanLabel(o.Yuan)}）を基準に、九宮すべての配置を展開し、" +
            "七つの目的で八方位を採点し、当日の時間帯と今後60日の日取りまでを一冊にまとめたものです。");

        if (main is not null)
        {
            sb.Append(
                $"総合で最も評価が高い方位は{main.BestPalaceName}（{main.BestDirectionName}）で、" +
                $"{main.BestScore}点（{main.Level}）でした。");
        }

        if (days.Count > 0)
        {
            // The same ordering as the table and summary, so the date named here is the one ranked
            // 1.
            var best = days.OrderByDescending(d => d.Score).ThenBy(d => d.Date).First();
            sb.Append($"{KimonTextKeys.Label(purpose)}の日取りでは、{DateLabel(best.Date)}がこの期間で最も高いスコア（{best.Score}点）でした。");
        }

        sb.AppendLine();
        // As the last line written, its newline is the one TrimEnd removes.
        sb.AppendLine("奇門遁甲は、その時と方位の傾向を整理する伝統技法です。本書の採点は行動の向きを選ぶ際の目安であり、結果を保証するものではありません。");
    }
}
