/*
 * Picks the colour theme for KimonPro reports. The two premium-only themes are checked first by
 * ID, ignoring case. Any other ID goes to the shared ReportDesignThemes resolver, so callers get a
 * theme from one call.
 */
namespace KimonPro.Pdf;

using FortuneKit.Pdf;

/// <summary>
/// 奇門遁甲プロ鑑定（KimonPro）専用デザインテーマ。
/// KimonPro 固有のプレミアムテーマIDを解決し、未知のIDはすべて共有の
/// ReportDesignThemes にフォールバックします。
/// </summary>
public static class KimonPremiumDesignThemes
{
    private const bool IsPremiumBuild = true;

    // 遁甲プロ専用デザインのIDならそれを返し、それ以外は共有標準へフォールバックする。
    public static ReportDesignTheme Resolve(string id)
    {
        // A null id matches nothing here, because string.Equals returns false for it, so it falls
        // through to the shared resolver.
        var premium = PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        if (premium is not null)
            return premium;

        return ReportDesignThemes.Resolve(id);
    }

    public static ReportDesignTheme SumiAi { get; } = new(
        "kimon-sumi-ai",
        "墨藍（遁甲・プレミアム限定）",
        new PdfPalette("#1F2A30", "#8C7A4B", "#3B4C57", "#C9D0D4", "#EAEEF0", "#12181C", "#3C4A53"),
        "",
        "#F4F6F7",
        IsPremium: true);

    public static ReportDesignTheme KinariKin { get; } = new(
        "kimon-kinari-kin",
        "生成り金（遁甲・プレミアム限定）",
        new PdfPalette("#5E4A1C", "#B08534", "#86672A", "#E3D6B8", "#FBF7EE", "#2A2013", "#5C4E36"),
        "",
        "#FCF7EC",
        IsPremium: true);

    /// <summary>
    /// Static property initializers run in textual order, so this list must stay below SumiAi and
    /// KinariKin or it would capture nulls.
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } = [SumiAi, KinariKin];
}
