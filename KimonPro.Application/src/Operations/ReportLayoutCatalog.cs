/*
 * Holds the fixed chapter catalogs for the standard and complete printed reports, each entry
 * pairing a stable key with a display name and description for the layout dialog. CreateDefault
 * turns these catalogs into a settings object that includes every chapter in catalog order. Some
 * keys, such as basic-info, direction-wheel, domain-reading and complete-guide, appear in both
 * lists, so a key identifies a chapter only within one list.
 */
namespace KimonPro.Application.Operations;

/// <summary>構成ダイアログに並べる章の候補と既定値。</summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>
/// List order is the default chapter order. Keys are what settings store, so renaming a key would
/// stop saved settings from matching it.
/// </summary>
public static class ReportLayoutCatalog
{
    /// <summary>標準構成に並べる章（選択・順序ともに設定できる）。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new ReportChapterInfo("basic-info", "基本情報と計算条件", "お名前・鑑定テーマ・使用流派・作成日"),
        new ReportChapterInfo("chart", "遁甲盤", "3×3九宮の盤面と方位スコア・択日カレンダー図"),
        new ReportChapterInfo("overview", "盤の概要", "鑑定基準日時・局数・値符・値使・特記事項"),
        new ReportChapterInfo("palaces", "宮別の読み", "8宮それぞれの九星・八門・八神・天地盤干と読み"),
        new ReportChapterInfo("themes", "全局格とテーマ別鑑定", "盤に成立する格局と、目的別（総合・仕事・金運等）の吉凶"),
        new ReportChapterInfo("hoi-nav", "方位ナビ", "目的別の吉方位一覧（総合・求財・恋愛・交渉・健康・学業・旅行）"),
        new ReportChapterInfo("direction-wheel", "方位ホイール", "8方位×7目的の方位採点を放射状に重ねた図と数値表（プロプレミアム限定の看板図版）"),
        new ReportChapterInfo("narrative", "鑑定本文", "盤の読み解きと総合鑑定（全セクション）"),
        new ReportChapterInfo("domain-reading", "八宮×人生領域", "八宮ごとに総合・恋愛・仕事・金運・健康の5領域を点数と一言で読む"),
        new ReportChapterInfo("complete-guide", "八門・九星・八神の完全ガイド", "八門8・九星9・八神8の全件ガイドと、この盤で成立した格局の深掘り"),
    ];

    /// <summary>展開PDF（完全版）の章。</summary>
    public static IReadOnlyList<ReportChapterInfo> CompleteChapters { get; } =
    [
        new ReportChapterInfo("basic-info", "基本情報と計算条件", "お名前・鑑定テーマ・使用流派・作成日"),
        new ReportChapterInfo("board", "遁甲盤", "3×3九宮の盤面と総合の方位スコア図"),
        new ReportChapterInfo("nine-palaces", "九宮全展開", "九宮ごとの九星・八門・八神・天盤干/地盤干・十干剋応・格局と、盤全体の全局格"),
        new ReportChapterInfo("palace-reading", "宮別の読み", "8宮それぞれの全文の読み"),
        new ReportChapterInfo("ju-basis", "値符・値使と局数の根拠", "節気・三元・符頭・旬首から局数と値符・値使が定まる道すじ"),
        new ReportChapterInfo("hoi-score-table", "八方位×目的7の採点表", "8方位を総合・求財・恋愛・交渉・健康・学業・旅行の7目的で採点した一覧"),
        new ReportChapterInfo("direction-wheel", "方位ホイール", "8方位×7目的の方位採点を放射状に重ねた図と数値表（プロプレミアム限定の看板図版）"),
        new ReportChapterInfo("today-slots", "当日の吉時間帯", "鑑定基準日の2時間刻みの最良方位"),
        new ReportChapterInfo("takujitsu-60", "今後60日の択日スコア", "鑑定基準日から60日間の日盤スコアと上位日"),
        new ReportChapterInfo("yojin-reading", "用神別の読み", "目的ごとの用神の門がどの方位に入っているか"),
        new ReportChapterInfo("deep-reading", "八門・九星・八神の深読み", "解説文庫による八宮すべての八門・九星・八神の深読み"),
        new ReportChapterInfo("domain-reading", "八宮×人生領域", "八宮ごとに総合・恋愛・仕事・金運・健康の5領域を点数と一言で読む"),
        new ReportChapterInfo("complete-guide", "八門・九星・八神の完全ガイド", "八門8・九星9・八神8の全件ガイドと、この盤で成立した格局の深掘り"),
    ];

    /// <summary>
    /// Builds fresh lists on every call, each catalog key paired with true, following catalog
    /// order, with empty custom title and body. For example, the standard list gets ten entries
    /// starting with basic-info.
    /// </summary>
    public static ReportLayoutSettings CreateDefault() => new(
        StandardChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        CompleteChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        "", "");
}
