/*
 * Pairs ids with Japanese display names for two premium-only design themes, and adds a note
 * telling users that choosing them lasts only until the app closes.
 */
namespace KimonPro.Application.Operations;

public static class KimonPremiumDesignThemeCatalog
{
    public const string SumiAiId = "kimon-sumi-ai";
    public const string SumiAiDisplayName = "墨藍（遁甲・プレミアム限定）";

    public const string KinariKinId = "kimon-kinari-kin";
    public const string KinariKinDisplayName = "生成り金（遁甲・プレミアム限定）";

    public const string SessionOnlyNote = "※ プレミアム限定テーマの選択は、アプリを終了すると既定に戻ります（このセッションのみ有効）。";
}
