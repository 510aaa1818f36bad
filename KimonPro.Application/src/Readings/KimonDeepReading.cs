/*
 * Builds the deep-reading chapters from an already computed reading, single-direction result or
 * compatibility result, without recomputing the chart. Each selector fills one item list per
 * category. AddItem drops missing entries and repeats, and Groups turns the non-empty lists into
 * headed groups in the fixed AllHeadings order. The public For* entry points return nothing while
 * the library switch is off, but the Select* methods ignore that switch. AppendTo and ToPlainText
 * render groups as 【heading】 blocks with ■title lines, and HeadingsOf and StripDeepReadings parse
 * such text back, recognising deep chapters only by the shared heading suffix.
 */
using System.Text;
using KimonPro.Application.Compatibility;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text.Library;

namespace KimonPro.Application.Readings;

/// <summary>
/// 深読み — 「占的 × 各要素」の専用文（PremiumLibraryKeys）を、読みの中へ【 】の
/// 別見出しで展開する層。キー（＝条件）が成立した例にだけ添える。
///
/// 既計算済みの KimonReadingDocument / KimonCompatibilityDocument から
/// 宮・格局・神を拾うので、計算ロジックはいっさい変わらない。
/// </summary>
public static class KimonDeepReading
{
    /// <summary>
    /// Every heading here ends with HeadingSuffix; IsDeepHeading and StripDeepReadings rely on that
    /// ending, so a new heading without it would never be stripped.
    /// </summary>
    public const string DoorHeading = "八門の深読み";
    public const string StarHeading = "九星の深読み";
    public const string DeityHeading = "八神の深読み";
    public const string JikkanHeading = "十干剋応の深読み";
    public const string KakkyokuHeading = "格局の深読み";
    public const string DirectionHeading = "方位と目的の深読み";
    public const string YojinHeading = "用神別の深読み";

    /// <summary>深読み章の見出しに共通する末尾。</summary>
    public const string HeadingSuffix = "の深読み";

    /// <summary>深読み層のスイッチ（PremiumReadingLibrary.Enabled に従う）。</summary>
    private static bool Enabled => PremiumReadingLibrary.Enabled;

    /// <summary>その見出しが深読み章かどうか。</summary>
    public static bool IsDeepHeading(string heading) =>
        heading.EndsWith(HeadingSuffix, StringComparison.Ordinal);

    // ── 算盤から（鑑定テキストへ挿入） ───────────────────────────────

    /// <summary>
    /// 算盤の宮セクションから項目群を組み立てる（順：
    /// 八門→九星→八神→十干剋応→格局→方位と目的→用神）。
    /// </summary>
    /// <param name="full">true = 算盤タブ（九宮すべて） / false = 鑑定テキスト（該当宮のみ）。</param>
    public static IReadOnlyList<KimonDeepReadingGroup> ForReading(KimonReadingDocument doc, bool full)
        => Enabled ? SelectForReading(doc, full) : [];

    /// <summary>生成時フラグに依存しない選択本体（テスト・検証用）。</summary>
    public static IReadOnlyList<KimonDeepReadingGroup> SelectForReading(KimonReadingDocument doc, bool full)
    {
        var purpose = doc.Subject.PrimaryPurpose;
        var purposeKey = PremiumLibraryKeys.PurposeKey(purpose);
        // ToDictionary throws on a repeated palace, so doc.Palaces must hold each palace at most
        // once; the full branch below therefore yields unique palaces.
        var byPalace = doc.Palaces.ToDictionary(p => p.Palace);

        // 対象の宮：図では全9宮、テキストでは値使・値符の落宮と主目的の最良方位
        IEnumerable<Palace> palaces = full
            ? doc.Palaces.Select(p => p.Palace).OrderBy(p => (int)p)
            : doc.HoiNav.FirstOrDefault(n => n.Purpose == purpose)?.BestPalace is { } best
                ? [doc.Chart.ZhiShi.Item2, doc.Chart.ZhiFu.Item2, best]
                : [doc.Chart.ZhiShi.Item2, doc.Chart.ZhiFu.Item2];
        // The value-door palace, the value-star palace and the best palace can coincide; for
        // example, if all three are the same palace, that palace is read once instead of three
        // times.
        if (!full) palaces = palaces.Distinct();

        var doors = new List<KimonDeepReadingItem>();
        var stars = new List<KimonDeepReadingItem>();
        var deities = new List<KimonDeepReadingItem>();
        var jikkan = new List<KimonDeepReadingItem>();
        var kakkyoku = new List<KimonDeepReadingItem>();

        foreach (var palace in palaces)
        {
            // A target palace with no section in the document is skipped silently.
            if (!byPalace.TryGetValue(palace, out var s)) continue;
            var where = s.PalaceNameKanji + "・" + s.DirectionName;

            // Library lookups return null when no passage exists for a key pair, and AddItem
            // ignores null, so only conditions that are met produce items.
            AddItem(doors, HachimonPurposeLibrary.Find(PremiumLibraryKeys.DoorKey(s.Door), purposeKey), where);
            AddItem(stars, KyuseiPalaceLibrary.Find(PremiumLibraryKeys.StarKey(s.Star), PremiumLibraryKeys.PalaceKey(palace)), where);
            // 寄宮では中宮の五黄も重ねて読む
            if (palace == doc.Chart.ChinYadorePalace)
                AddItem(stars, KyuseiPalaceLibrary.Find(PremiumLibraryKeys.StarKey(Star.Tenkin),
                    PremiumLibraryKeys.PalaceKey(palace)), where + "・寄宮");

            AddItem(deities, HasshinPurposeLibrary.Find(PremiumLibraryKeys.DeityKey(s.Deity), purposeKey), where);

            // Stem fields may hold several stems joined by '/'; every heaven stem is paired with
            // every earth stem, so "甲/乙" over "丙" tries 甲丙 and 乙丙.
            foreach (var heaven in s.HeavenStemKanji.Split('/'))
                foreach (var earth in s.EarthStemKanji.Split('/'))
                    AddItem(jikkan, JikkanKokuoLibrary.Find(heaven, earth), where);

            // Palace patterns and the global patterns below share one list; since AddItem keeps
            // the first occurrence, a pattern already found in a palace keeps that palace as its
            // place and the 盤全体 pass adds nothing for it.
            foreach (var k in s.Kakkyoku)
                AddItem(kakkyoku, KakkyokuLibrary.Find(k.Name), where);
        }

        // 全局（盤全体）の格局
        foreach (var k in doc.GlobalKakkyoku)
            AddItem(kakkyoku, KakkyokuLibrary.Find(k.Name), "盤全体");

        var directions = new List<KimonDeepReadingItem>();
        var yojin = new List<KimonDeepReadingItem>();

        // 目的と方位の結び：図では全目的、テキストでは鑑定の主目的のみ
        IReadOnlyList<KimonHoiNavSection> nav = full
            ? doc.HoiNav
            : doc.HoiNav.Where(n => n.Purpose == purpose).ToList();

        // 用神別の深読み：最良方位の級と、その方位での用神の役割を結ぶ。
        var roleBuckets = new Dictionary<string, List<string>>();
        // In full mode this covers every purpose section, and otherwise only the primary purpose's
        // section, so level and role items follow the same scope as the direction items.
        foreach (var n in nav)
        {
            var place = n.PurposeLabel + "の最良方位・" + n.BestPalaceName;

            AddItem(directions, DirectionPurposeLibrary.Find(n.BestDirectionName, n.PurposeLabel), place);
            // The level reading's place names only the purpose, not the palace, so two purposes
            // with the same level entry collapse into one item labelled with the first purpose.
            AddItem(yojin, YojinLevelLibrary.FindLevel(n.PurposeLabel, n.Level), n.PurposeLabel + "の最良方位");

            // 最良方位そのもののスコアから役割を読む
            var rolePick = n.AllDirections.FirstOrDefault(d => d.Palace == n.BestPalace);
            // If no direction score matches the best palace, rolePick is null and the purpose
            // falls into the 用神なし bucket.
            AddToRoleBucket(roleBuckets, RoleKeyOf(rolePick), n.PurposeLabel);
        }
        // Role items are added after all level items, so the 用神 group lists levels first and then
        // roles in main, secondary, none order.
        AddRoleItems(yojin, roleBuckets);

        return Groups(doors, stars, deities, jikkan, kakkyoku, directions, yojin);
    }

    // ── 方位名から（単一方位の鑑定） ───────────────────────────────
    // 指定宮の八門・八神・方位を引き、best がその宮なら用神の級と役割も添える。
    public static IReadOnlyList<KimonDeepReadingGroup> ForHoi(
        KimonChart chart, HoiPurpose purpose, Palace bestPalace,
        HoiDirectionScore? best = null)
    {
        // This check covers the door lookup only; the deity lookup below indexes chart.Deities
        // with the same palace.
        if (!Enabled || !chart.Doors.ContainsKey(bestPalace)) return [];
        var place = KimonTextKeys.KanjiName(bestPalace) + "・" + KimonTextKeys.DirectionName(bestPalace);
        var purposeKey = PremiumLibraryKeys.PurposeKey(purpose);

        var doors = new List<KimonDeepReadingItem>();
        var deities = new List<KimonDeepReadingItem>();
        var directions = new List<KimonDeepReadingItem>();
        var yojin = new List<KimonDeepReadingItem>();
        AddItem(doors, HachimonPurposeLibrary.Find(PremiumLibraryKeys.DoorKey(chart.Doors[bestPalace]), purposeKey), place);
        AddItem(deities, HasshinPurposeLibrary.Find(PremiumLibraryKeys.DeityKey(chart.Deities[bestPalace]), purposeKey), place);
        // Unlike the reading path, the direction passage is looked up with the purpose key rather
        // than a purpose label.
        AddItem(directions, DirectionPurposeLibrary.Find(KimonTextKeys.DirectionName(bestPalace), purposeKey), place);

        // 用神の読み（級＋役割）：best が指定宮のときだけ
        if (best is not null && best.Palace == bestPalace)
        {
            // This string serves only as the place text shown after the level item's title.
            var levelPlace = purposeKey + "の最良方位";
            // The score is mapped to three levels, so 5 gives 吉, -4 gives 凶 and 3 gives 平.
            AddItem(yojin, YojinLevelLibrary.FindLevel(purposeKey, LevelOf3(best.Score)), levelPlace);
            var buckets = new Dictionary<string, List<string>>();
            AddToRoleBucket(buckets, RoleKeyOf(best), purposeKey);
            AddRoleItems(yojin, buckets);
        }
        return Groups(doors, [], deities, [], [], directions, yojin);
    }

    // ── 相性から ────────────────────────────────────────────────────

    public static IReadOnlyList<KimonDeepReadingGroup> ForCompatibility(KimonCompatibilityDocument doc)
        => Enabled ? SelectForCompatibility(doc) : [];

    public static IReadOnlyList<KimonDeepReadingGroup> SelectForCompatibility(KimonCompatibilityDocument doc)
    {
        var chart = doc.SharedChart;
        var doors = new List<KimonDeepReadingItem>();
        var deities = new List<KimonDeepReadingItem>();

        // Compatibility reads only three fixed combinations on the shared chart: the Kai door for
        // love, Byakko for love and Rikugo for negotiation. Each is placed at the palace it occupies
        // and is skipped if absent.
        AddDoorAt(doors, chart, Door.Kai, HoiPurpose.Love);
        AddDeityAt(deities, chart, Deity.Byakko, HoiPurpose.Love);
        AddDeityAt(deities, chart, Deity.Rikugo, HoiPurpose.Negotiation);

        return Groups(doors, [], deities, [], [], [], []);
    }

    // ── 見出しの整形と取り出し ───────────────────────────────────────

    /// <summary>深読みの見出し（出力順）。</summary>
    public static readonly string[] AllHeadings =
    [
        DoorHeading, StarHeading, DeityHeading, JikkanHeading, KakkyokuHeading, DirectionHeading, YojinHeading,
    ];

    // ── 出力 ────────────────────────────────────────────────────────

    public static void AppendTo(StringBuilder sb, IReadOnlyList<KimonDeepReadingGroup> groups, bool leadingBlank = true)
    {
        // An empty list writes nothing, not even the leading blank line.
        if (groups.Count is 0) return;
        if (leadingBlank) sb.AppendLine();
        for (var i = 0; i < groups.Count; i++)
        {
            var g = groups[i];
            sb.AppendLine($"【{g.Heading}】");
            foreach (var item in g.Items)
            {
                sb.AppendLine($"■{item.Title}");
                sb.AppendLine(item.Body);
            }
            // Blank lines go only between groups, so the caller decides the spacing after the last
            // group.
            if (i < groups.Count - 1) sb.AppendLine();
        }
    }

    public static string ToPlainText(IReadOnlyList<KimonDeepReadingGroup> groups)
    {
        var sb = new StringBuilder();
        foreach (var g in groups)
        {
            sb.AppendLine($"【{g.Heading}】");
            foreach (var item in g.Items)
            {
                sb.AppendLine($"■{item.Title}");
                sb.AppendLine(item.Body);
            }
        }
        // Unlike AppendTo, groups are not separated by blank lines, and TrimEnd removes the final
        // newline.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// 本文の【 】見出しの文字列だけを取り出す。
    /// </summary>
    public static IReadOnlyList<string> HeadingsOf(string? text)
    {
        var list = new List<string>();
        foreach (var raw in (text ?? "").Split('\n'))
        {
            var line = raw.TrimEnd();
            // A trimmed line counts as a heading when it starts with 【 and contains 】; for
            // example, "【八門の深読み】 補足" yields "八門の深読み". Headings of every kind are returned, not
            // only deep ones.
            if (line.StartsWith('【') && line.Contains('】'))
                list.Add(line[1..line.IndexOf('】')]);
        }
        return list;
    }

    // 本文から深読みの章だけを除いて返す。
    // それ以外の本文の改行は残す。
    public static string StripDeepReadings(string text)
    {
        // Null or empty input is returned as it is.
        if (string.IsNullOrEmpty(text)) return text;
        var lines = new List<string>();
        var skipping = false;
        var removed = false;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.TrimEnd();
            if (line.StartsWith('【') && line.Contains('】'))
            {
                // Every heading line resets skipping: a deep heading starts it, and any other
                // heading ends it and is kept. A deep chapter therefore runs until the next
                // heading of any kind or the end of the text.
                skipping = IsDeepHeading(line[1..line.IndexOf('】')]);
                if (skipping)
                {
                    removed = true;
                    continue;
                }
            }
            // The untrimmed line is kept, so a carriage return left by "\r\n" text survives.
            if (!skipping) lines.Add(raw);
        }
        // 深読みの章で終わったときは、残った末尾の空行を詰める
        if (skipping && lines.Count > 0 && string.IsNullOrWhiteSpace(lines[^1]))
            lines.RemoveAt(lines.Count - 1);
        var result = string.Join('\n', lines);
        // Splitting text that ends in '\n' leaves an empty last element, and that element is lost
        // when it falls inside a skipped chapter. For example, "A\n【八門の深読み】\nx\n" joins to "A",
        // and this step restores "A\n". Nothing is added when nothing was removed.
        if (removed && text.EndsWith('\n') && !result.EndsWith('\n')) result += "\n";
        return result;
    }

    // ── 内部：項目の組み立て ─────────────────────────────────────────

    /// <summary>
    /// 項目を足す：同じカテゴリ・キーの本文は一度だけ出す。
    /// </summary>
    private static void AddItem(List<KimonDeepReadingItem> list,
        PremiumReadingEntry? entry, string place)
    {
        if (entry is null) return;
        // Items are unique by category and key, and the first place seen wins; a linear scan is
        // used because the lists are short.
        if (list.Any(i => i.Key == entry.Key && i.Category == entry.Category)) return;
        list.Add(new KimonDeepReadingItem(entry.Title + "（" + place + "）",
            entry.Body, entry.Category, entry.Key));
    }

    private static void AddDoorAt(List<KimonDeepReadingItem> list, KimonChart chart,
        Door door, HoiPurpose purpose)
    {
        // The cast to Palace? makes FirstOrDefault return null instead of the enum's default
        // value, which would look like a real palace. If several palaces hold the door, the first
        // one in dictionary order is used.
        var palace = chart.Doors.Where(kv => kv.Value == door).Select(kv => (Palace?)kv.Key).FirstOrDefault();
        if (palace is null) return;
        AddItem(list, HachimonPurposeLibrary.Find(PremiumLibraryKeys.DoorKey(door),
            PremiumLibraryKeys.PurposeKey(purpose)),
            KimonTextKeys.KanjiName(palace.Value) + "・" + KimonTextKeys.DirectionName(palace.Value));
    }

    private static void AddDeityAt(List<KimonDeepReadingItem> list, KimonChart chart,
        Deity deity, HoiPurpose purpose)
    {
        var palace = chart.Deities.Where(kv => kv.Value == deity).Select(kv => (Palace?)kv.Key).FirstOrDefault();
        if (palace is null) return;
        AddItem(list, HasshinPurposeLibrary.Find(PremiumLibraryKeys.DeityKey(deity),
            PremiumLibraryKeys.PurposeKey(purpose)),
            KimonTextKeys.KanjiName(palace.Value) + "・" + KimonTextKeys.DirectionName(palace.Value));
    }

    /// <summary>
    /// Both thresholds are inclusive: 4 and above is 吉, -4 and below is 凶, and everything between
    /// is 平.
    /// </summary>
    private static string LevelOf3(int score) => score >= 4 ? "吉" : score <= -4 ? "凶" : "平";

    // 最良方位のスコアの根拠から用神の役割キーを決める
    private static string RoleKeyOf(HoiDirectionScore? best)
    {
        if (best is null) return "用神なし|最良方位";
        // Primary is checked first, so a score carrying both rationale ids counts as main.
        if (best.RationaleIds.Contains("yojin:primary")) return "用神の主|最良方位";
        if (best.RationaleIds.Contains("yojin:secondary")) return "用神の副|最良方位";
        return "用神なし|最良方位";
    }

    /// <summary>役割キーごとに占的名を束ねる。</summary>
    private static void AddToRoleBucket(Dictionary<string, List<string>> buckets, string roleKey, string purposeLabel)
    {
        // Each bucket's list is created on first use, and labels keep their insertion order.
        if (!buckets.TryGetValue(roleKey, out var labels))
            buckets[roleKey] = labels = [];
        labels.Add(purposeLabel);
    }

    /// <summary>役割ごとに1項目を追加する（束ねた占的名を場所として連ねる）。</summary>
    private static void AddRoleItems(List<KimonDeepReadingItem> list, Dictionary<string, List<string>> buckets)
    {
        // Buckets are emitted in this fixed order; these are the only keys RoleKeyOf returns.
        foreach (var roleKey in new[] { "用神の主|最良方位", "用神の副|最良方位", "用神なし|最良方位" })
        {
            if (!buckets.TryGetValue(roleKey, out var labels)) continue;
            // Purposes sharing a role are joined into one place, so labels A and B give
            // "A・Bの最良方位".
            var place = string.Join("・", labels) + "の最良方位";
            AddItem(list, YojinLevelLibrary.FindRole(roleKey), place);
        }
    }

    private static IReadOnlyList<KimonDeepReadingGroup> Groups(
        List<KimonDeepReadingItem> doors, List<KimonDeepReadingItem> stars,
        List<KimonDeepReadingItem> deities, List<KimonDeepReadingItem> jikkan,
        List<KimonDeepReadingItem> kakkyoku, List<KimonDeepReadingItem> directions,
        List<KimonDeepReadingItem> yojin)
    {
        // Empty categories are left out, so callers get only headings that have items, always in
        // AllHeadings order.
        var groups = new List<KimonDeepReadingGroup>();
        if (doors.Count > 0) groups.Add(new KimonDeepReadingGroup(DoorHeading, doors));
        if (stars.Count > 0) groups.Add(new KimonDeepReadingGroup(StarHeading, stars));
        if (deities.Count > 0) groups.Add(new KimonDeepReadingGroup(DeityHeading, deities));
        if (jikkan.Count > 0) groups.Add(new KimonDeepReadingGroup(JikkanHeading, jikkan));
        if (kakkyoku.Count > 0) groups.Add(new KimonDeepReadingGroup(KakkyokuHeading, kakkyoku));
        if (directions.Count > 0) groups.Add(new KimonDeepReadingGroup(DirectionHeading, directions));
        if (yojin.Count > 0) groups.Add(new KimonDeepReadingGroup(YojinHeading, yojin));
        return groups;
    }
}
