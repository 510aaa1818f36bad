/*
 * Turns precomputed day scores for each purpose into a multi-page PDF and saves it under a
 * timestamped name in the requested folder. Export creates the folder and gets a shared rendering
 * context. It then has QuestPDF lay out, in this order, a cover page, one page per purpose block,
 * the full day-by-day table and a closing page. Every page builder only reads the request content
 * and the context palette, and none of them computes a score. Once the file is written, Export
 * reads it back to get its size and page count for the result.
 */
using System.Globalization;
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using KimonPro.Core;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
namespace KimonPro.Pdf;

public sealed class KimonTakujitsuReportPdfExporter : IKimonTakujitsuReportPdfExporter
{
    private const bool IsPremiumBuild = true;

    /// <summary>
    /// A blank or whitespace-only output directory is rejected before anything is created.
    /// CreateDirectory returns normally when the folder already exists. Size and page count come
    /// from the file on disk, so they can only be read after GeneratePdf has finished.
    /// </summary>
    public KimonTakujitsuPdfResult Export(KimonTakujitsuPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        Directory.CreateDirectory(request.OutputDirectory);
        // The context carries the palette, profile, trial flag and theme, and is passed unchanged
        // to every page builder and to the footer.
        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var c = request.Content;
        // Pages appear in the PDF in the order they are added inside this lambda.
        var doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, c);
            // Purpose pages follow the order of Blocks, and an empty Blocks list gives no purpose
            // pages while the cover and table still render.
            foreach (var b in c.Blocks) AddPurposePage(container, ctx, c, b);
            AddMatrixPages(container, ctx, c);
            KimonToolPdf.Closing(container, ctx, "ご利用にあたって",
                "本レポートは、日盤（各日の正午の盤）の8方位の採点合計を7つの目的ごとに並べた、"
                + "日取りをお考えいただく際の参考資料です。採点は奇門遁甲の八門・九星・八神・格局と"
                + "目的別の用神を合算した本ソフトの指標であり、結果を保証するものではありません。"
                + "実際の日取りは、ご自身のご都合や関係者との調整を優先してお決めください。");
        });
        // The name combines the start date, the day count and the local time to the second, and
        // the whole string goes through MakeSafeFileName before it is joined to the folder.
        var fileName = PdfReportComponents.MakeSafeFileName($"目的別択日レポート_{c.From:yyyyMMdd}_{c.Days}日_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);
        // The completion timestamp is taken after writing, so it can differ slightly from the time
        // embedded in the file name.
        return new KimonTakujitsuPdfResult(path, new FileInfo(path).Length, KimonToolPdf.CountPages(path), DateTimeOffset.Now,
            $"目的別択日レポート（{c.From:yyyy/M/d}〜{c.To:yyyy/M/d}・{c.Days}日間・7目的）を作成しました。");
    }

    /// <summary>
    /// Builds the cover: a key/value summary of the period, then one row per block showing minimum,
    /// average, maximum and the first listed top day.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KimonTakujitsuReportContent c)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "目的別\u3000択日レポート", "総合・求財・恋愛・交渉・健康・学業・旅行の7目的で日盤を走査");
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(cols => { cols.ConstantColumn(130); cols.RelativeColumn(); });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象期間", $"{c.From:yyyy年M月d日} 〜 {c.To:yyyy年M月d日}（{c.Days}日間）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", c.ProfileName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "走査方法", "日盤（各日の正午）を作盤し、8方位の採点を合計");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "目的", string.Join("・", c.PurposeLabels));
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(16).Text("目的ごとの期間内スコアの幅").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(cols => { cols.RelativeColumn(1.2f); cols.RelativeColumn(1f); cols.RelativeColumn(1f); cols.RelativeColumn(1f); cols.RelativeColumn(1.6f); });
                    table.Header(h => { KimonToolPdf.Header(h.Cell(), p, "目的", false, 8.6f); KimonToolPdf.Header(h.Cell(), p, "最低", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "平均", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "最高", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "最高の日", false, 8.6f); });
                    for (var i = 0; i < c.Blocks.Count; i++)
                    {
                        var b = c.Blocks[i];
                        // Rows with an odd index get the palette's washi shade and rows with an
                        // even index stay white, so the first row is always white.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        // The best day is taken from Top[0], which relies on Top being ordered
                        // best-first. An empty Top list shows a dash instead of throwing.
                        var bestDay = b.Top.Count > 0 ? $"{b.Top[0].Date:M/d}（{b.Top[0].Weekday}）" : "―";
                        KimonToolPdf.Body(table.Cell(), p, bg, b.PurposeLabel, 9f, bold: true, color: p.Navy, pad: 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(b.Min), 9f, true, pad: 3f);
                        // The invariant culture keeps the decimal point as a dot whatever the OS
                        // locale, so an average of -12.34 prints as -12.3.
                        KimonToolPdf.Body(table.Cell(), p, bg, b.Average.ToString("0.0", CultureInfo.InvariantCulture), 9f, true, pad: 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(b.Max), 9f, true, true, pad: 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, bestDay, 9f, pad: 3f);
                    }
                });
                column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(
                    "各目的のページには、期間内でスコアの高い上位10日と低い下位5日を掲載しています。巻末の一覧は全日の7目的のスコアで、上位10日にあたる日を太字で示しています。"
                    + "日取りの判定基準は、鑑定実行・択日画面の「候補日を検索」と同じ日盤走査です。"
                    + "スコアは日盤の8方位の採点合計で、凶の方位も含めて合算するため全体に負の値が多くなります。日ごとの相対比較としてご覧ください。").FontSize(9.8f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds one page for a block, with a heading that states the score range and average,
    /// followed by its high-score and low-score day tables.
    /// </summary>
    private static void AddPurposePage(IDocumentContainer container, PdfReportContext ctx, KimonTakujitsuReportContent c, KimonTakujitsuPurposeBlock b)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{b.PurposeLabel}\u3000択日",
                    $"{c.From:yyyy/M/d}〜{c.To:yyyy/M/d}\u3000スコアの幅 {b.Min}〜{b.Max}（平均 {b.Average.ToString("0.0", CultureInfo.InvariantCulture)}）");
                // The heading count comes from the list itself, so a short date range with only 7
                // top days is labelled with 7 rather than a fixed 10.
                column.Item().PaddingTop(10).Text($"スコアの高い日（上位{b.Top.Count}日）").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).Element(e => DayTable(e, p, b.Top, true));
                column.Item().PaddingTop(16).Text($"スコアの低い日（下位{b.Bottom.Count}日）").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4).Element(e => DayTable(e, p, b.Bottom, false));
                column.Item().PaddingTop(12).Text("※ スコアは、その日の日盤の8方位を「" + b.PurposeLabel + "」の目的で採点した合計です。凶の方位も含めて合算するため、全体に負の値が多くなります（日ごとの相対比較としてご覧ください）。高い日が必ず良い結果を保証するものではなく、行動の向きを選ぶ際の目安です。").FontSize(8.8f).FontColor(p.SubInk).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Renders ranked day lines with the same alternating stripes as the cover. The top flag only
    /// chooses the score colour: navy for the high list and enji for the low list.
    /// </summary>
    private static void DayTable(IContainer container, PdfPalette p, IReadOnlyList<KimonTakujitsuDayLine> lines, bool top)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(cols => { cols.ConstantColumn(34); cols.RelativeColumn(1.6f); cols.ConstantColumn(44); cols.ConstantColumn(60); cols.ConstantColumn(60); });
            table.Header(h => { KimonToolPdf.Header(h.Cell(), p, "順位", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "日付", false, 8.6f); KimonToolPdf.Header(h.Cell(), p, "曜日", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "日盤", true, 8.6f); KimonToolPdf.Header(h.Cell(), p, "スコア", true, 8.6f); });
            for (var i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(l.Rank), 9.4f, true, pad: 4f);
                KimonToolPdf.Body(table.Cell(), p, bg, l.Date.ToString("yyyy年M月d日", CultureInfo.InvariantCulture), 9.4f, pad: 4f);
                KimonToolPdf.Body(table.Cell(), p, bg, l.Weekday, 9.4f, true, pad: 4f);
                KimonToolPdf.Body(table.Cell(), p, bg, l.DunJu, 9.4f, true, pad: 4f);
                KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(l.Score), 9.8f, true, true, top ? p.Navy : p.Enji, pad: 4f);
            }
        });
    }

    /// <summary>
    /// Defines a single page whose table flows across as many physical pages as the rows need.
    /// There are three fixed columns plus one relative column for each purpose label.
    /// </summary>
    private static void AddMatrixPages(IDocumentContainer container, PdfReportContext ctx, KimonTakujitsuReportContent c)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "全日一覧", "日ごとの7目的スコア（太字＝その目的の上位10日）");
                // The reduced line height keeps the dense rows compact so that more days fit on
                // each page.
                column.Item().PaddingTop(6).DefaultTextStyle(x => x.LineHeight(1.1f)).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(58);
                        cols.ConstantColumn(24);
                        cols.ConstantColumn(36);
                        for (var k = 0; k < c.PurposeLabels.Count; k++) cols.RelativeColumn();
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "日付", false, 8f); KimonToolPdf.Header(h.Cell(), p, "曜", true, 8f); KimonToolPdf.Header(h.Cell(), p, "日盤", true, 8f);
                        foreach (var label in c.PurposeLabels) KimonToolPdf.Header(h.Cell(), p, label, true, 8f);
                    });
                    for (var i = 0; i < c.Matrix.Count; i++)
                    {
                        var row = c.Matrix[i];
                        // Sunday rows get a red tint and Saturday rows a blue tint. These are
                        // checked before the stripe, so weekend colouring always replaces the
                        // alternation.
                        var bg = row.Weekday == "日" ? "#FBEFEF" : row.Weekday == "土" ? "#EEF3FA" : i % 2 == 1 ? p.Washi : "#FFFFFF";
                        KimonToolPdf.Body(table.Cell(), p, bg, row.Date.ToString("yyyy/M/d", CultureInfo.InvariantCulture), 8f, pad: 2f);
                        KimonToolPdf.Body(table.Cell(), p, bg, row.Weekday, 8f, true, pad: 2f);
                        KimonToolPdf.Body(table.Cell(), p, bg, row.DunJu, 8f, true, pad: 2f);
                        // Cells are placed in sequence, so Scores must have exactly as many
                        // entries as PurposeLabels to keep the grid aligned, and IsTop must be at
                        // least as long as Scores. A top-10 score is shown bold in navy. A score
                        // outside the top 10 is shown in enji when negative, for example -4, and
                        // otherwise gets no colour.
                        for (var k = 0; k < row.Scores.Count; k++)
                            KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(row.Scores[k]), 8.4f, true, row.IsTop[k], row.IsTop[k] ? p.Navy : row.Scores[k] < 0 ? p.Enji : null, pad: 2f);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
