/*
 * Turns a finished reading document into flat chapter rows of group, label, value and note, with
 * no I/O. BuildWheelRows lays out the direction wheel, BuildCompleteGuide lists every door, star
 * and deity with its chart position and then the patterns that formed, and BuildDomainReading
 * gives five domain rows per palace. Multi-column values are joined with DomainSeparator, so a
 * consumer can split them back by position. The shared text repository supplies names, keywords
 * and meanings, and any door, star or deity without a text entry is skipped.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text;
using static System.Globalization.CultureInfo;
using KimonPro.Text.Library;
using KimonPro.Text.Models;

namespace KimonPro.Application.Operations;

/// <summary>
/// 鑑定結果からチャプター行（class KimonPremiumChapterRow）を組み立てる純粋変換。
/// I/O・生成副作用なし。
/// </summary>
public static class KimonPremiumChapters
{
    public const string CompleteGuideKey = "complete-guide";   // 6.剋応（八門/九星/八神完全ガイド＋成立格局）
    public const string DomainReadingKey = "domain-reading";   // 9.鑑定各論（八宮×5領域）
    public const string GroupDoorGuide = "八門完全ガイド";
    public const string GroupStarGuide = "九星完全ガイド";
    public const string GroupDeityGuide = "八神完全ガイド";
    public const string GroupKakkyokuGuide = "格局ガイド（\u6210立分）";
    public const string GroupDomain = "八宮領域リーディング";
    public const string GroupWheel = "方位ホイール";
    public const string WheelHeaderLabel = "__header__";
    public const char DomainSeparator = '|';

    /// <summary>点数→判定（吉/平/凶）</summary>
    public static string LevelOf3(int score) =>
        score >= 4 ? "吉" : (score <= -4 ? "凶" : "平");

    /// <summary>7.方位ホイール行（見出し行＋8方位行）。</summary>
    public static IReadOnlyList<KimonPremiumChapterRow> BuildWheelRows(KimonWheelModel model)
    {
        // The header row's value holds the purpose labels joined by the separator, and its label
        // is the WheelHeaderLabel marker so it can be told apart from direction rows.
        var rows = new List<KimonPremiumChapterRow>
        {
            new(GroupWheel, WheelHeaderLabel,
                string.Join(DomainSeparator, model.Purposes.Select(KimonTextKeys.Label)), "")
        };
        foreach (var s in model.Spokes)
        {
            rows.Add(new KimonPremiumChapterRow(
                GroupWheel,
                s.DirectionName + "（" + s.PalaceName + "）",
                string.Join(DomainSeparator, s.Scores.Select(v => v.ToString(InvariantCulture))),
                ""));
        }
        return rows;
    }

    /// <summary>
    /// 6.剋応行（八門/九星/八神完全ガイド＋成立格局全網羅）。
    /// </summary>
    public static IReadOnlyList<KimonPremiumChapterRow> BuildCompleteGuide(
        KimonReadingDocument doc, KimonTextRepository text)
    {
        var rows = new List<KimonPremiumChapterRow>();
        var chart = doc.Chart;
        _ = doc.Palaces.ToDictionary(p => p.Palace);

        // 八門完全ガイド：全門＋盤での位置
        foreach (var door in Enum.GetValues<Door>())
        {
            var entry = text.FindHachimon(KimonTextKeys.ToTextId(door));
            if (entry is null)
            {
                continue;
            }

            // The first palace holding this door gives the position; a door absent from the chart
            // still gets a row, with the fallback text.
            var place = chart.Doors.Where(kv => kv.Value == door).Select(kv => PlaceLabel(kv.Key))
                .FirstOrDefault() ?? "盤上に配置なし";
            rows.Add(new KimonPremiumChapterRow(
                GroupDoorGuide,
                entry.Name,
                entry.Classification + "・" + string.Join("・", entry.Keywords),
                "この盤の位置：" + place + "。" + entry.Meaning));
        }

        // 九星完全ガイド
        foreach (var star in Enum.GetValues<Star>())
        {
            var entry = text.FindKyusei(KimonTextKeys.ToTextId(star));
            if (entry is null)
            {
                continue;
            }

            // Tenkin has no entry of its own in the star map, so its position comes from
            // ChinYadorePalace instead.
            var place = star == Star.Tenkin
                ? PlaceLabel(chart.ChinYadorePalace) + "（天芮星と同宮で運行）"
                : chart.Stars.Where(kv => kv.Value == star).Select(kv => PlaceLabel(kv.Key))
                    .FirstOrDefault() ?? "盤上に配置なし";
            rows.Add(new KimonPremiumChapterRow(
                GroupStarGuide,
                entry.Name,
                entry.Classification + "・" + string.Join("・", entry.Keywords),
                "この盤の位置：" + place + "。" + entry.Meaning));
        }

        // 八神完全ガイド
        foreach (var deity in Enum.GetValues<Deity>())
        {
            var entry = text.FindHasshin(KimonTextKeys.ToTextId(deity));
            if (entry is null)
            {
                continue;
            }

            var place = chart.Deities.Where(kv => kv.Value == deity).Select(kv => PlaceLabel(kv.Key))
                .FirstOrDefault() ?? "盤上に配置なし";
            rows.Add(new KimonPremiumChapterRow(
                GroupDeityGuide,
                entry.Name,
                entry.Classification + "・" + string.Join("・", entry.Keywords),
                "この盤の位置：" + place + "。" + entry.Meaning));
        }

        // 格局：成立分を全網羅（重複は成立位置を合流）＋格局ガイドの本文を併記（剪定しない）
        var seenKakkyoku = new HashSet<string>(StringComparer.Ordinal);
        // Chart-wide patterns are added before palace ones, so a pattern found in both places
        // keeps its first row and only has its location list extended.
        foreach (var k in doc.GlobalKakkyoku)
        {
            AddKakkyoku(rows, seenKakkyoku, k, "盤全体");
        }

        foreach (var p in doc.Palaces)
        {
            foreach (var k in p.Kakkyoku)
            {
                AddKakkyoku(rows, seenKakkyoku, k, p.PalaceNameKanji + "（" + p.DirectionName + "）");
            }
        }

        // The seen set is empty only when no pattern formed anywhere, and then a single
        // placeholder row stands in for the section.
        if (seenKakkyoku.Count == 0)
        {
            rows.Add(new KimonPremiumChapterRow(GroupKakkyokuGuide, "成立した格局なし", "―", "この盤で成立している格局はありません。"));
        }

        return rows;
    }

    private static void AddKakkyoku(
        List<KimonPremiumChapterRow> rows, HashSet<string> seen, KimonKakkyokuText k, string place)
    {
        // Patterns are deduplicated by exact name, and a repeat only merges its location into the
        // row already written.
        if (!seen.Add(k.Name))
        {
            var idx = rows.FindIndex(r => r.Group == GroupKakkyokuGuide && r.Label == k.Name);
            // The Contains check stops the same location from being listed twice.
            if (idx >= 0 && !rows[idx].Note.Contains(place, StringComparison.Ordinal))
            {
                var e = rows[idx];
                // Each new location is inserted right after the prefix, so the newest comes first.
                // For example, "成立位置：盤全体。…" becomes "成立位置：坎宮（北）、盤全体。…".
                rows[idx] = e with { Note = e.Note.Replace("成立位置：", "成立位置：" + place + "、") };
            }

            return;
        }

        // Library text is appended only when the pattern name has an entry there; otherwise the
        // row carries just the reading's own meaning.
        var lib = KakkyokuLibrary.Find(k.Name);
        var body = "成立位置：" + place + "。" + k.Meaning;
        if (lib is not null)
        {
            body += lib.Body;
        }

        rows.Add(new KimonPremiumChapterRow(GroupKakkyokuGuide, k.Name, k.Kind, body));
    }

    private static string PlaceLabel(Palace p) => KimonTextKeys.KanjiName(p) + "（" + KimonTextKeys.DirectionName(p) + "）";

    // (見出し, 用神目的, 解釈キー)
    public static readonly IReadOnlyList<(string Label, HoiPurpose Purpose, string TextKey)> Domains =
    [
        ("総合", HoiPurpose.General, "general"),
        ("恋愛", HoiPurpose.Love, "love"),
        ("仕事", HoiPurpose.Negotiation, "work"),
        ("金運", HoiPurpose.Wealth, "money"),
        ("健康", HoiPurpose.Health, "health"),
    ];

    /// <summary>9.鑑定各論行（宮ごとの5領域判定＋フラグ＋汎用象意）。</summary>
    public static IReadOnlyList<KimonPremiumChapterRow> BuildDomainReading(
        KimonReadingDocument doc, KimonTextRepository text)
    {
        var rows = new List<KimonPremiumChapterRow>();
        // Palaces are sorted by their enum value, so the row order does not depend on the order of
        // the document.
        foreach (var s in doc.Palaces.OrderBy(p => (int)p.Palace))
        {
            var placement = s.StarName + "・" + s.DoorName + "・" + s.DeityName;
            var door = text.FindHachimon(KimonTextKeys.ToTextId(s.Door));
            var flags = FlagText(s);
            foreach (var (domain, purpose, textKey) in Domains)
            {
                var hoi = doc.HoiNav.FirstOrDefault(n => n.Purpose == purpose);
                // The score is this palace's entry in the direction list for the matching purpose.
                // It falls back to 0, which reads as 平, when either the purpose or the palace is
                // missing.
                var point = hoi?.AllDirections.FirstOrDefault(d => d.Palace == s.Palace)?.Score ?? 0;
                var note = DomainNote(domain, textKey, door);
                if (flags.Length > 0)
                {
                    note += "（" + flags + "）";
                }

                rows.Add(new KimonPremiumChapterRow(
                    GroupDomain,
                    s.PalaceNameKanji + "（" + s.DirectionName + "）",
                    string.Join(DomainSeparator,
                        [domain, point.ToString(InvariantCulture), LevelOf3(point), placement]),
                    note));
            }
        }

        return rows;
    }

    /// <summary>
    /// With no door text the note is empty. "general" builds a sentence from the door's name, class
    /// and keywords, and the other keys return the matching field from the door's Points.
    /// </summary>
    private static string DomainNote(string domain, string pointsKey, ElementDomainEntry? door)
    {
        if (door is null)
        {
            return "";
        }

        return pointsKey switch
        {
            "general" =>
                door.Name + "は" + door.Classification + "。象意は" + string.Join("・", door.Keywords) + "。",
            "love" => door.Points.Love,
            "work" => door.Points.Work,
            "money" => door.Points.Money,
            "health" => door.Points.Health,
            _ => "",
        };
    }

    /// <summary>
    /// Flags are listed in a fixed order. An empty result makes the caller leave out the
    /// parentheses.
    /// </summary>
    private static string FlagText(KimonPalaceSection s)
    {
        var parts = new List<string>();
        if (s.IsMonpaku)
        {
            parts.Add("門迫");
        }

        if (s.IsGekikei)
        {
            parts.Add("六儀撃刑");
        }

        if (s.IsNyubo)
        {
            parts.Add("三奇入墓");
        }

        if (s.IsKuBo)
        {
            parts.Add("空亡宮");
        }

        return string.Join("・", parts);
    }
}
