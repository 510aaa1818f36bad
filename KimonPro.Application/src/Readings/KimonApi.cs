/*
 * Defines the records that describe a reading's subject and request, plus static helpers that turn
 * chart enums, purposes, themes and rationale keys into text ids or Japanese labels. The enum
 * helpers are extension methods built on exhaustive switches or fixed tables, so an unlisted value
 * throws instead of yielding a blank id. Rationale keys are resolved by their prefix and fall back
 * to the raw key, and ResolveAll joins the resolved labels with hyphens. ReadingTextSections works
 * on its own, cutting reading text into titled sections at heading lines. All tables are built
 * once and only read.
 */
using System.Text;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using KimonPro.Text;

namespace KimonPro.Application.Readings;

/// <summary>読み物の対象者。</summary>
public sealed record KimonSubject(
    string DisplayName,
    string? CustomerId,
    DateTime MomentJst,
    BanKind Kind,
    string? ProfileId,
    HoiPurpose PrimaryPurpose)
{
    /// <summary>対象者を識別する鍵。</summary>
    public string SubjectKey =>
        $"{CustomerId ?? "-"}|{DisplayName}|{MomentJst:O}|{Kind}|{ProfileId}|{PrimaryPurpose}";
}

/// <summary>読み物生成リクエスト。</summary>
public sealed record KimonReadingRequest(
    string DisplayName,
    string? CustomerId,
    DateTime MomentJst,
    BanKind Kind,
    KimonProfile Profile,
    HoiPurpose PrimaryPurpose = HoiPurpose.General,
    DateOnly? TakujitsuFrom = null,
    DateOnly? TakujitsuTo = null);

/// <summary>奇門の enum を KimonPro.Text のテキスト ID へ解決する補助。</summary>
internal static class KimonTextKeys
{
    /// <summary>
    /// Maps each Star to its lowercase text id. A value outside the listed members, such as an
    /// integer cast to Star, throws ArgumentOutOfRangeException rather than producing an unknown
    /// id.
    /// </summary>
    public static string ToTextId(this Star star) => star switch
    {
        Star.Tenpo => "tempou",
        Star.Tenzei => "tenzei",
        Star.Tensho => "tenchu",
        Star.Tenpu => "tenho",
        Star.Tenkin => "tenkin",
        Star.Tenshin => "tenshin",
        Star.Tenchu => "tenchu2",
        Star.Tennin => "tennin",
        Star.Tenei => "tenei",
        _ => throw new ArgumentOutOfRangeException(nameof(star)),
    };

    /// <summary>
    /// Follows the same rule as the Star overload: eight listed doors, and any other value throws.
    /// </summary>
    public static string ToTextId(this Door door) => door switch
    {
        Door.Kyu => "kyu",
        Door.Sei => "sei",
        Door.Sho => "sho",
        Door.To => "to",
        Door.Kei => "kei",
        Door.Shi => "shi",
        Door.Kyo => "kyo",
        Door.Kai => "kai",
        _ => throw new ArgumentOutOfRangeException(nameof(door)),
    };

    /// <summary>
    /// Any Deity value not listed here throws ArgumentOutOfRangeException, so adding an enum member
    /// requires adding an arm.
    /// </summary>
    public static string ToTextId(this Deity deity) => deity switch
    {
        Deity.Chifu => "chokufu",
        Deity.Tota => "tousha",
        Deity.Taion => "taiin",
        Deity.Rikugo => "rikugo",
        Deity.Byakko => "byakko",
        Deity.Genbu => "genbu",
        Deity.Kyuchi => "kyuchi",
        Deity.Kyuten => "kyuten",
        _ => throw new ArgumentOutOfRangeException(nameof(deity)),
    };

    /// <summary>
    /// The purpose ids are the lowercase member names, for example HoiPurpose.Negotiation gives
    /// "negotiation". The Label method below must stay in step with this one, because each throws
    /// for any value it lacks.
    /// </summary>
    public static string ToTextId(this HoiPurpose purpose) => purpose switch
    {
        HoiPurpose.General => "general",
        HoiPurpose.Wealth => "wealth",
        HoiPurpose.Love => "love",
        HoiPurpose.Negotiation => "negotiation",
        HoiPurpose.Health => "health",
        HoiPurpose.Study => "study",
        HoiPurpose.Travel => "travel",
        _ => throw new ArgumentOutOfRangeException(nameof(purpose)),
    };

    /// <summary>目的の日本語ラベル（見出し表示用）。</summary>
    public static string Label(this HoiPurpose purpose) => purpose switch
    {
        HoiPurpose.General => "総合",
        HoiPurpose.Wealth => "求財",
        HoiPurpose.Love => "恋愛",
        HoiPurpose.Negotiation => "交渉",
        HoiPurpose.Health => "健康",
        HoiPurpose.Study => "学業",
        HoiPurpose.Travel => "旅行",
        _ => throw new ArgumentOutOfRangeException(nameof(purpose)),
    };

    /// <summary>
    /// Holds one entry per palace, with the palace number embedded in the kanji name, from 坎一宮 to
    /// 離九宮.
    /// </summary>
    private static readonly IReadOnlyDictionary<Palace, string> PalaceKanjiNames =
        new Dictionary<Palace, string>
        {
            [Palace.Kan1] = "坎一宮",
            [Palace.Kon2] = "坤二宮",
            [Palace.Shin3] = "震三宮",
            [Palace.Son4] = "巽四宮",
            [Palace.Chu5] = "中五宮",
            [Palace.Ken6] = "乾六宮",
            [Palace.Da7] = "兌七宮",
            [Palace.Gon8] = "艮八宮",
            [Palace.Ri9] = "離九宮",
        };

    /// <summary>
    /// Is keyed by the same nine palaces as the kanji table, so the two lookups accept exactly the
    /// same inputs.
    /// </summary>
    private static readonly IReadOnlyDictionary<Palace, string> PalaceDirectionNames =
        new Dictionary<Palace, string>
        {
            [Palace.Kan1] = "北",
            [Palace.Kon2] = "南西",
            [Palace.Shin3] = "東",
            [Palace.Son4] = "南東",
            [Palace.Chu5] = "中央",
            [Palace.Ken6] = "北西",
            [Palace.Da7] = "西",
            [Palace.Gon8] = "北東",
            [Palace.Ri9] = "南",
        };

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a palace missing from the table;
    /// there is no fallback label.
    /// </summary>
    public static string KanjiName(this Palace palace) => PalaceKanjiNames[palace];

    public static string DirectionName(this Palace palace) => PalaceDirectionNames[palace];
}

/// <summary>読み物テキストのテーマ識別子。</summary>
internal static class KimonThemeIds
{
    /// <summary>
    /// Theme ids are plain strings, so callers may pass ids that are not among these constants.
    /// </summary>
    public const string General = "general";
    public const string Work = "work";
    public const string Money = "money";
    public const string Love = "love";
    public const string Health = "health";
    public const string Relationship = "relationship";
    public const string Travel = "travel";

    /// <summary>
    /// Lists the themes in display order. The theme Label method returns an unknown id unchanged
    /// instead of throwing.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [General, Work, Money, Love, Health, Relationship, Travel];

    /// <summary>テーマの日本語ラベル（見出し表示用）。</summary>
    public static string Label(string themeId) => themeId switch
    {
        General => "総合",
        Work => "仕事",
        Money => "金運",
        Love => "恋愛",
        Health => "健康",
        Relationship => "対人",
        Travel => "移動",
        _ => themeId,
    };
}

/// <summary>
/// 根拠シンボル（RationaleId）の表示ラベル。
/// <remarks>
/// 奇門の根拠キー（"door:kyumon" など）を日本語名へ解決する。
/// </remarks>
/// </summary>
public static class RationaleLabels
{
    private static readonly IReadOnlyDictionary<string, string> Doors =
        new Dictionary<string, string>
        {
            ["kyumon"] = "休門", ["seimon"] = "生門", ["shomon"] = "傷門", ["tomon"] = "杜門",
            ["keimon"] = "景門", ["shimon"] = "死門", ["kyomon"] = "驚門", ["kaimon"] = "開門",
        };

    private static readonly IReadOnlyDictionary<string, string> Stars =
        new Dictionary<string, string>
        {
            ["tenpo"] = "天蓬星", ["tenzei"] = "天芮星", ["tensho"] = "天冲星",
            ["tenpu"] = "天輔星", ["tenkin"] = "天禽星", ["tenshin"] = "天心星",
            ["tenchu"] = "天柱星", ["tennin"] = "天任星", ["tenei"] = "天英星",
        };

    private static readonly IReadOnlyDictionary<string, string> Deities =
        new Dictionary<string, string>
        {
            ["chifu"] = "直符", ["tota"] = "騰蛇", ["taion"] = "太陰", ["rikugo"] = "六合",
            ["byakko"] = "白虎", ["genbu"] = "玄武", ["kyuchi"] = "九地", ["kyuten"] = "九天",
        };

    private static readonly IReadOnlyDictionary<string, string> Kakkyoku =
        new Dictionary<string, string>
        {
            ["seiryu_henshu"] = "青龍返首", ["hicho_tekketsu"] = "飛鳥跌穴",
            ["gyokujo_shumon"] = "玉女守門", ["sanki_tokushi"] = "三奇得使",
            ["shinsa"] = "真詐", ["jusa"] = "重詐", ["kyusa"] = "休詐",
            ["tenka"] = "天仮", ["chika"] = "地仮", ["jinka"] = "人仮", ["shinka"] = "神仮", ["kika"] = "鬼仮",
            ["seiryu_toso"] = "青龍逃走", ["byakko_shokyo"] = "白虎猖狂",
            ["suzaku_toko"] = "朱雀投江", ["toda_yokyo"] = "騰蛇妖矯",
            ["fukugin_zenkyoku"] = "全局伏吟", ["fukugin_kan"] = "干伏吟",
            ["fukugin_mon"] = "門伏吟", ["fukugin_sei"] = "星伏吟",
            ["hangin_kan"] = "干反吟", ["hangin_mon"] = "門反吟", ["hangin_sei"] = "星反吟",
            ["rokugi_gekikei"] = "六儀撃刑", ["sanki_nyubo"] = "三奇入墓",
            ["monpaku"] = "門迫", ["gofuguji"] = "五不遇時",
        };

    /// <summary>プレフィックスを持たないシンボル ID の直接表。</summary>
    private static readonly IReadOnlyDictionary<string, string> Standalone =
        new Dictionary<string, string>
        {
            ["monpaku"] = "門迫", ["rokugi_gekikei"] = "六儀撃刑",
            ["sanki_nyubo"] = "三奇入墓", ["mastar"] = "駅馬", ["kubo_half"] = "空亡（減点）",
        };

    /// <summary>根拠キーを表示ラベルへ解決する。未知のキーは原文（プレフィックス付きならキー部分）を返す。</summary>
    public static string Resolve(string rationaleId)
    {
        // Blank input yields an empty string. ResolveAll relies on this to drop blank ids from the
        // joined output.
        if (string.IsNullOrWhiteSpace(rationaleId)) return "";
        // Only the first colon splits the id, so "door:a:b" gives the key "a:b".
        var idx = rationaleId.IndexOf(':');
        // Unprefixed ids fall back to the id itself. Some kakkyoku names, such as monpaku, also
        // appear in Standalone, so they resolve with or without a prefix.
        if (idx < 0) return Standalone.TryGetValue(rationaleId, out var alone) ? alone : rationaleId;
        var prefix = rationaleId[..idx];
        var key = rationaleId[(idx + 1)..];
        // A known prefix with an unknown key returns just the key part: "door:kaimon" gives 開門,
        // while "door:xyz" gives "xyz". An unknown prefix returns the whole id, so "foo:bar" stays
        // "foo:bar". For yojin, any key other than primary or secondary becomes the plain 用神.
        return prefix switch
        {
            "door" => Doors.TryGetValue(key, out var d) ? d : key,
            "star" => Stars.TryGetValue(key, out var s) ? s : key,
            "deity" => Deities.TryGetValue(key, out var dt) ? dt : key,
            "kakkyoku" => Kakkyoku.TryGetValue(key, out var k) ? k : key,
            "yojin" => key switch { "primary" => "用神（主）", "secondary" => "用神（副）", _ => "用神" },
            _ => rationaleId,
        };
    }

    /// <summary>根拠キー列を表示用の連結文字列へ解決する。</summary>
    public static string ResolveAll(IEnumerable<string> rationaleIds) =>
        string.Join("-", rationaleIds.Select(Resolve).Where(s => s.Length > 0));
}

/// <summary>
/// 読み物テキストを【見出し】単位へ分割するヘルパ。
/// </summary>
public static class ReadingTextSections
{
    /// <summary>全角括弧の角括弧見出し（【◯◯】…）で始まる行を区切りに本文を分割する。</summary>
    public static IEnumerable<(string Title, string Body)> Split(string text)
    {
        // Converts CRLF to LF before splitting. A lone CR is not treated as a line break.
        var lines = text.Replace("\r\n", "\n").Split('\n');
        // Stays null until the first heading. The body gathered before that point is cleared at
        // the first heading without being yielded, so any preamble is dropped, and text with no
        // heading yields nothing.
        string? title = null;
        var body = new StringBuilder();
        foreach (var line in lines)
        {
            // A heading must start at column zero with 【 and contain 】 somewhere. Leading spaces
            // stop a line from being treated as a heading.
            if (line.StartsWith('【') && line.Contains('】'))
            {
                // Emits the previous section only when the next heading arrives. The method is an
                // iterator, so no work happens, not even the null check on text, until the result
                // is enumerated.
                if (title is not null) yield return (title, body.ToString().Trim());
                // The title keeps its brackets and any text after 】, so the line "【運勢】今日" becomes
                // the title "【運勢】今日".
                title = line.Trim();
                body.Clear();
                continue;
            }
            // AppendLine adds the platform newline, so body lines are joined with
            // Environment.NewLine rather than the original breaks.
            body.AppendLine(line);
        }
        // Emits the last section, which no following heading closes. For "前文\n【運勢】\n良い\n\n【注意】\n"
        // the result is (【運勢】, 良い) followed by (【注意】, ""), because Trim removes the blank lines
        // around each body.
        if (title is not null) yield return (title, body.ToString().Trim());
    }
}
