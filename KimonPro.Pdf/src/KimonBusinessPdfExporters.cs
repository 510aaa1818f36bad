/*
 * Builds two kinds of PDF report from request data prepared elsewhere, and saves each through
 * BizPdf.Save, which returns the path, byte size and page count used in the result objects. The
 * family exporter always writes a cover page and a closing page; only when at least two members
 * exist does it add a landscape pairing grid and a page of notes for each pair between them. Every
 * page of one document shares a single PdfReportContext for page setup, palette and footer. The
 * mail exporter lays out one flowing page of greeting, body, closing and disclaimer. Both reject a
 * blank output directory before any layout work starts.
 */
namespace KimonPro.Pdf;

using System;
using System.Linq;

using FortuneKit.Pdf;

using KimonPro.Application.Operations;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

/// <summary>家族相性マトリクスを PDF にする。</summary>
public sealed class KimonFamilyMatrixPdfExporter : IKimonFamilyMatrixPdfExporter
{
    /// <summary>
    /// Validates the directory, builds the shared context, composes the pages, saves, and then
    /// wraps the saved file's figures in a result whose message depends on how many members there
    /// are.
    /// </summary>
    public KimonFamilyPdfResult Export(KimonFamilyPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        PdfReportContext ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        KimonFamilyMatrixContent content = request.Content;
        (string path, long bytes, int pages) = BizPdf.Save(Document.Create(container =>
        {
            AddCover(container, ctx, content);
            // With fewer than two members there is nothing to pair, so the document is just the
            // cover, which shows its own guidance note, and the closing page; this gate must stay
            // in step with the same check in AddCover.
            if (content.Members.Count >= 2)
            {
                AddMatrix(container, ctx, content);
                AddPairDetails(container, ctx, content);
            }

            KimonToolPdf.Closing(container, ctx, "ご利用にあたって", "家族相性マトリクスは、ご家族それぞれの生年月日の日柱（日干支）をもとに、同じ基準日時の盤の上で、日干どうしの十干剋応と日支の六合を並べた資料です。良し悪しを決めつけるものではなく、お互いの関わり方のヒントとしてお使いください。");
        }), request.OutputDirectory, $"家族相性マトリクス_{content.Moment:yyyyMMdd}_{BizPdf.Stamp}.pdf");
        // Pairs.Count is reported as given even when the guidance-only branch was taken. For 3
        // members and 3 pairs the message reads (3名・3組・N頁), where N is the page count from Save.
        return new KimonFamilyPdfResult(path, bytes, pages, content.Pairs.Count, DateTimeOffset.Now,
            content.Members.Count < 2 ? "家族相性マトリクスには2名以上の登録が必要です（案内のみのPDFを作成しました）。" : $"家族相性マトリクスPDF（{content.Members.Count}名・{content.Pairs.Count}組・{pages}頁）を作成しました。");
    }

    private static void AddCover(IDocumentContainer container, PdfReportContext ctx, KimonFamilyMatrixContent c)
    {
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族相性マトリクス", "ご家族おひとりずつの組合せを一覧にしました");
                // Returning here leaves the cover with only the heading and the note, so the
                // summary table and the member table are never drawn without pairs.
                if (c.Members.Count < 2)
                {
                    BizPdf.Note(column, p, "家族相性マトリクスには、生年月日が登録された顧客が2名以上必要です。顧客管理でご家族を登録してから、もう一度作成してください。", 20);
                    return;
                }

                column.Item().PaddingTop(20).Element(e => BizPdf.KeyValueTable(e, ctx,
                [
                    ("対象", $"{c.Members.Count}名（{c.Pairs.Count}組）"),
                    ("基準の盤", c.SharedBoardLine),
                    ("使用流派", c.ProfileName),
                    ("作成日", DateTime.Now.ToString("yyyy年M月d日"))
                ]));
                column.Item().PaddingTop(16).Text("ご家族の日柱").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(30);
                        cols.RelativeColumn(2);
                        cols.RelativeColumn(1);
                        cols.RelativeColumn(1);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "№", true, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "お名前", false, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "生年月日", true, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "日柱", true, 8.6f);
                    });
                    for (int i = 0; i < c.Members.Count; i++)
                    {
                        KimonFamilyMember m = c.Members[i];
                        // A member's day pillar is read from the first pair that names their
                        // index, taking the A or B side to match. For example, index 2 found in
                        // pair (0,2) yields DayPillarB. A member who appears in no pair shows "―".
                        string pillar = c.Pairs.Select(x => x.IndexA == i ? x.DayPillarA : x.IndexB == i ? x.DayPillarB : null).FirstOrDefault(x => x != null) ?? "―";
                        // Shading alternates by index: the second, fourth and later even-numbered
                        // rows get the Washi colour, and the rest are white.
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        KimonToolPdf.Body(table.Cell(), p, bg, (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), 9f, true, false, null, 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, m.DisplayName, 9.4f, false, true, null, 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, $"{m.BirthDate:yyyy/M/d}", 9f, true, false, null, 3f);
                        KimonToolPdf.Body(table.Cell(), p, bg, pillar, 9.4f, true, true, p.Navy, 3f);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMatrix(IDocumentContainer container, PdfReportContext ctx, KimonFamilyMatrixContent c)
    {
        PdfPalette p = ctx.Palette;
        int n = c.Members.Count;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            // The size is set after the shared setup, so the grid page gets the wider landscape
            // sheet while the other pages keep the setup's size.
            page.Size(QuestPDF.Helpers.PageSizes.A4.Landscape());
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性マトリクス", "行の方の日干を天盤、列の方の日干を地盤として読んだ十干剋応（日支が六合ならその旨）");
                column.Item().PaddingTop(8).Table(table =>
                {
                    // One label column with weight 1.4 is followed by one equal column per member.
                    // With 4 members, the label takes 1.4/5.4 of the width.
                    table.ColumnsDefinition(cols =>
                    {
                        cols.RelativeColumn(1.4f);
                        for (int i = 0; i < n; i++)
                        {
                            cols.RelativeColumn(1);
                        }
                    });
                    // Cells fill the table left to right, so the header and every row must each
                    // emit exactly n+1 cells, or later cells shift into the wrong columns.
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "天盤＼地盤", false, 8.6f);
                        foreach (KimonFamilyMember m in c.Members)
                        {
                            KimonToolPdf.Header(h.Cell(), p, m.DisplayName, true, 8.6f);
                        }
                    });
                    for (int row = 0; row < n; row++)
                    {
                        KimonToolPdf.Body(table.Cell(), p, p.Washi, c.Members[row].DisplayName, 9f, false, true, p.Navy, 6f);
                        for (int col = 0; col < n; col++)
                        {
                            // A member is never paired with themselves, so the diagonal gets a
                            // grey placeholder, which still fills the cell slot.
                            if (row == col)
                            {
                                KimonToolPdf.Body(table.Cell(), p, "#F3F3F1", "―", 9f, true, false, null, 6f);
                                continue;
                            }

                            // Each unordered pair is stored once with IndexA as the smaller index,
                            // so cells (1,3) and (3,1) both look up pair (1,3). First throws if
                            // Pairs lacks a combination, so Pairs must cover every pair of
                            // members.
                            KimonFamilyPair pair = c.Pairs.First(x => x.IndexA == Math.Min(row, col) && x.IndexB == Math.Max(row, col));
                            // Above the diagonal the row member is A, which reads as the forward
                            // relation; below it the row member is B, which reads as the reverse
                            // relation. For row 3, column 1 the reverse fields are used. The 六合
                            // mark is added on both sides.
                            string cell = row < col
                                ? pair.RelationName + "\n" + pair.RelationRank + (pair.IsLiuHe ? "・六合" : "")
                                : pair.ReverseRelationName + "\n" + pair.ReverseRelationRank + (pair.IsLiuHe ? "・六合" : "");
                            KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", cell, 8.6f, true, false, null, 6f);
                        }
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddPairDetails(IDocumentContainer container, PdfReportContext ctx, KimonFamilyMatrixContent c)
    {
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "組ごとの読み", "二人の日柱と、日干・日支から読める傾向");
                foreach (KimonFamilyPair pair in c.Pairs)
                {
                    // ShowEntire keeps each pair's block together: a block that does not fit the
                    // remaining space moves whole to the next page.
                    column.Item().PaddingTop(10).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"{pair.NameA} ＆ {pair.NameB}　（日柱 {pair.DayPillarA} ／ {pair.DayPillarB}）").FontSize(10.6f).SemiBold().FontColor(p.Navy);
                        block.Item().PaddingTop(2).Text($"{pair.NameA}を天盤とした場合：{pair.RelationName}（{pair.RelationRank}）　{pair.NameB}を天盤とした場合：{pair.ReverseRelationName}（{pair.ReverseRelationRank}）").FontSize(9.4f).FontColor(p.Enji);
                        // A pair with no notes still shows its name line and its relation line.
                        foreach (string note in pair.Notes)
                        {
                            block.Item().PaddingTop(2).Text(note).FontSize(9.2f).LineHeight(1.5f);
                        }
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}

/// <summary>メール鑑定パックを PDF にする。</summary>
public sealed class KimonMailReadingPdfExporter : IMailReadingPdfExporter
{
    /// <summary>
    /// Everything goes on one page definition, so long body text flows onto further pages, each of
    /// which repeats the footer.
    /// </summary>
    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // No design theme id is passed here, unlike the family report.
        PdfReportContext ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, null);
        PdfPalette p = ctx.Palette;
        (string path, long bytes, int pages) = BizPdf.Save(Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    // The customer name and category label are joined as given, so empty values
                    // leave bare affixes in the heading.
                    PdfReportComponents.AddHeading(column, ctx, request.CustomerName + " 様　メール鑑定", "テーマ：" + request.CategoryLabel);
                    column.Item().PaddingTop(12).Text(request.Greeting).FontSize(10.2f).LineHeight(1.65f);
                    column.Item().PaddingTop(14).Text(request.DraftBody).FontSize(10).LineHeight(1.65f);
                    column.Item().PaddingTop(14).Text(request.Closing).FontSize(10.2f).LineHeight(1.65f);
                    column.Item().PaddingTop(14).Text(request.Disclaimer).FontSize(8.8f).FontColor(p.SubInk).LineHeight(1.5f);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }), request.OutputDirectory, $"メール鑑定_{request.CustomerName}_{request.CategoryLabel}_{BizPdf.Stamp}.pdf");
        // DraftBody.Length counts UTF-16 code units, and this count is reported as the character
        // count both in the result and in the message.
        return new MailReadingPdfResult(path, bytes, pages, request.DraftBody.Length, DateTimeOffset.Now,
            $"メール鑑定パックPDF（{request.CategoryLabel}・本文{request.DraftBody.Length}字・{pages}頁）を作成しました。");
    }
}
