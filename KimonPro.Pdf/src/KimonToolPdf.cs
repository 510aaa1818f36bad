/*
 * Shared helpers for KimonPro PDFs. CreateContext registers the bundled Mincho font and builds the
 * report context from which the page builders read their palette, profile and trial marks. Header
 * and Body style the table cells, and Closing adds a text page ending with the disclaimer.
 * CountPages reads a finished file back to report how many pages it has.
 */
namespace KimonPro.Pdf;

using System.Globalization;
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

// 共有 FortuneKit.Pdf のレポートコンポーネントを使った、KimonPro（奇門暦など）のPDF生成。
internal static class KimonToolPdf
{
    public const string FontName = "KimonMincho";

    public static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];

    public static readonly PractitionerProfile DefaultProfile = new(
        "奇門遁甲プロ鑑定",
        "",
        "",
        "#1F2A30",
        "遁",
        "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    static readonly Regex PageObjectPattern = new("/Type\\s*/Page\\b", RegexOptions.Compiled);

    public static PdfReportContext CreateContext(PractitionerProfile? profile, bool isTrial, string? designThemeId)
    {
        // Fonts must be registered before any page uses FontName, so this runs before the context
        // is built. The files are looked up under resources/fonts beside the application.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A null profile falls back to DefaultProfile, and the two trial strings are handed to the
        // context together with the resolved theme.
        return new PdfReportContext(profile ?? DefaultProfile, isTrial, FontName,
            KimonPremiumDesignThemes.Resolve(designThemeId), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
    }

    public static int CountPages(string pdfPath)
    {
        // Latin1 maps every byte to exactly one character, so the binary file can be searched as
        // text without decoding errors.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        // The word boundary after Page stops the page-tree entries "/Type /Pages" from being
        // counted, so only single page objects match.
        var count = PageObjectPattern.Matches(text).Count;
        // Returns 1 rather than 0 when nothing matches.
        return count > 0 ? count : 1;
    }

    // 表のヘッダーセル
    public static void Header(IContainer cell, PdfPalette p, string text, bool center = false, float size = 8.6f)
    {
        var box = cell.Background(p.Navy).Padding(3.5f);
        (center ? box.AlignCenter() : box).Text(text).FontColor(Colors.White).FontSize(size).SemiBold();
    }

    public static void Body(IContainer cell, PdfPalette p, string background, string text, float size = 8.4f, bool center = false, bool bold = false, string? color = null, float pad = 3f)
    {
        var box = cell.Background(background).BorderBottom(0.6f).BorderColor(p.Line).Padding(pad);
        TextBlockDescriptor t = (center ? box.AlignCenter() : box).Text(text).FontSize(size);
        if (color is not null) t = t.FontColor(color);
        if (bold) t.Bold();
    }

    // 結びのページ（本文と免責事項）
    public static void Closing(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title);
                column.Item().PaddingTop(12f).Text(body).FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18f).Text("免責事項").FontSize(11f).FontColor(p.Enji).SemiBold();
                // Appends a fixed notice against copying, on its own line, after the profile's
                // disclaimer.
                column.Item().PaddingTop(4f).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    public static string Num(int v) => v.ToString(CultureInfo.InvariantCulture);
}
