// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using FortuneKit.Application.Operations;
using QuestPDF.Layout;
using SkiaSharp;

namespace FortuneKit.Pdf;

/// <summary>帳票の配色（濃色・金・差し色・罫線・和紙色・本文色・補助文字色）。色はすべて #RRGGBB。</summary>
public sealed record PdfPalette(string Navy, string Gold, string Enji, string Line, string Washi, string Ink, string SubInk);

/// <summary>帳票デザイン。CoverOrnament は表紙の題の上に置く飾り文字（空なら無し）、PageBackground は表紙の地色。</summary>
public sealed record ReportDesignTheme(string Id, string DisplayName, PdfPalette Palette, string CoverOrnament, string PageBackground, bool IsPremium = false);

/// <summary>共有の標準デザイン。</summary>
public static class ReportDesignThemes
{
    public static ReportDesignTheme Classic { get; } = new(
        "classic",
        "標準",
        new PdfPalette("#0C2236", "#A8894A", "#8E2F2F", "#CBD3DA", "#F1F3F5", "#1B1B1B", "#55606A"),
        "",
        "#FFFFFF");

    /// <summary>未知・空の ID は標準デザインになる。</summary>
    public static ReportDesignTheme Resolve(string? id) => Classic;
}

/// <summary>帳票の描画に使う文脈（鑑定者・体験版表示・書体・デザイン）。</summary>
public sealed record PdfReportContext(
    PractitionerProfile Profile,
    bool IsTrial,
    string FontName,
    ReportDesignTheme Design,
    string TrialSampleBandText,
    string TrialWatermarkText)
{
    public PdfPalette Palette => Design.Palette;

    /// <summary>プレミアムデザインでは本文ページの表を一行おきに色分けする。</summary>
    public bool PremiumInnerPages => Design.IsPremium;
}

/// <summary>同梱書体の登録。ファイルが無ければ何も登録せず、描画側が導入済みの明朝体で代替する。</summary>
public static class PdfFonts
{
    private static readonly HashSet<string> Registered = new(StringComparer.Ordinal);

    public static void EnsureRegistered(string familyName, string directory, IReadOnlyList<string> fileNames)
    {
        lock (Registered)
        {
            foreach (var fileName in fileNames)
            {
                var path = Path.Combine(directory, fileName);
                if (!File.Exists(path) || !Registered.Add(familyName + "|" + Path.GetFullPath(path))) continue;
                FontStore.Register(familyName, SKTypeface.FromFile(path) ?? throw new ArgumentException("使える書体ではありません: " + path));
            }
        }
    }
}
