/*
 * Builds the ruleset comparison PDF: one chart moment read under the standard profile and every
 * variant profile. Pages: a cover with the moment and counts, a landscape table of each profile's
 * board (局・直符・直使 and how many palaces and best directions differ from the standard), a
 * landscape table of the best direction per purpose, the palace differences (a table that flows
 * over pages), and a closing page. Saved through BizPdf.Save like the family exporter.
 */
namespace KimonPro.Pdf;

using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

/// <summary>流派比較を PDF にする。</summary>
public sealed class KimonRulesetComparisonPdfExporter : IKimonRulesetComparisonPdfExporter
{
    public KimonRulesetPdfResult Export(KimonRulesetPdfRequest request)
    {
        // A blank or whitespace-only directory throws before any context is created or any page is
        // laid out.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // One context is shared by every page builder and the closing page, so the palette, trial
        // flag and theme stay the same across the whole document.
        PdfReportContext ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        KimonRulesetComparisonContent c = request.Content;
        (string path, long bytes, int pages) = BizPdf.Save(Document.Create(container =>
        {
            // The order of calls inside this lambda is the page order of the saved PDF: cover,
            // board table, best-direction table, palace differences, then the closing page.
            AddCover(container, ctx, c);
            AddBoardTable(container, ctx, c);
            AddBestTable(container, ctx, c);
            AddPalaceDiffs(container, ctx, c);
            KimonToolPdf.Closing(container, ctx, "ご利用にあたって", "流派比較は、同じ日時の盤を、日の切替え・直使の起点・八門の回し方の違う流派で立て直し、日本標準との違いを並べた資料です。どの流派が正しいかを決めるものではありません。鑑定で用いる流派を選ぶときの目安としてお使いください。");
        }), request.OutputDirectory, $"流派比較_{c.Moment:yyyyMMdd_HHmm}_{KimonPdfReportExporter.KindLabel(c.Kind)}_{BizPdf.Stamp}.pdf");
        // Only non-standard columns are counted, so the standard column never adds to this figure.
        // For example, with one standard and four variants where two variants have a palace or
        // best-direction difference, differing is 2.
        int differing = c.Columns.Count(x => !x.IsStandard && (x.DiffPalaceCount > 0 || x.DifferentBestCount > 0));
        return new KimonRulesetPdfResult(path, bytes, pages, DateTimeOffset.Now,
            $"流派比較PDF（{c.Columns.Count}流派・標準と違う流派{differing}・{pages}頁）を作成しました。");
    }

    private static void AddCover(IDocumentContainer container, PdfReportContext ctx, KimonRulesetComparisonContent c)
    {
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "流派比較", "同じ日時の盤を流派ごとに立て直した違い");
                // Unlike the count in Export, the two difference counts on this cover have no
                // IsStandard filter, so they include any column whose counts are positive.
                column.Item().PaddingTop(20).Element(e => BizPdf.KeyValueTable(e, ctx,
                [
                    ("基準の日時", $"{c.Moment:yyyy年M月d日 H時mm分}"),
                    ("盤の種類", KimonPdfReportExporter.KindLabel(c.Kind)),
                    ("比較した流派", $"{c.Columns.Count}流派（先頭が日本標準）"),
                    ("宮の配置が違う流派", $"{c.Columns.Count(x => x.DiffPalaceCount > 0)}流派（違い {c.PalaceDiffs.Count}件）"),
                    ("最良方位が違う流派", $"{c.Columns.Count(x => x.DifferentBestCount > 0)}流派"),
                    ("作成日", DateTime.Now.ToString("yyyy年M月d日"))
                ]));
                BizPdf.Note(column, p, "次ページ以降で、流派ごとの局・直符・直使、目的別の最良方位、日本標準と配置が違う宮を確認できます。", 14);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddBoardTable(IDocumentContainer container, PdfReportContext ctx, KimonRulesetComparisonContent c)
    {
        PdfPalette p = ctx.Palette;
        // There are six columns: fixed widths of 60, 64 and 74 points, and three relative columns
        // in a 2.6 : 1.6 : 1.6 ratio sharing the rest. Each row must emit exactly six cells.
        LandscapeTablePage(container, ctx, "流派ごとの盤", "局数・直符・直使と、日本標準との違いの数", table =>
        {
            table.ColumnsDefinition(cols =>
            {
                cols.RelativeColumn(2.6f);
                cols.ConstantColumn(60);
                cols.RelativeColumn(1.6f);
                cols.RelativeColumn(1.6f);
                cols.ConstantColumn(64);
                cols.ConstantColumn(74);
            });
            table.Header(h =>
            {
                KimonToolPdf.Header(h.Cell(), p, "流派");
                KimonToolPdf.Header(h.Cell(), p, "局", true);
                KimonToolPdf.Header(h.Cell(), p, "直符");
                KimonToolPdf.Header(h.Cell(), p, "直使");
                KimonToolPdf.Header(h.Cell(), p, "違う宮", true);
                KimonToolPdf.Header(h.Cell(), p, "違う最良方位", true);
            });
            // The loop index, not the column itself, drives the grey and white striping, so rows
            // keep their alternation in Columns order.
            for (int i = 0; i < c.Columns.Count; i++)
            {
                KimonRulesetColumn col = c.Columns[i];
                string bg = RowBackground(p, col, i);
                KimonToolPdf.Body(table.Cell(), p, bg, col.Label, 8.8f, bold: col.IsStandard, color: col.IsStandard ? p.Navy : null);
                KimonToolPdf.Body(table.Cell(), p, bg, col.DunJu, 8.8f, true);
                KimonToolPdf.Body(table.Cell(), p, bg, col.ZhiFu, 8.6f);
                KimonToolPdf.Body(table.Cell(), p, bg, col.ZhiShi, 8.6f);
                // The standard row prints 基準 in place of a count. A positive count is made bold
                // and coloured enji, so differing variants stand out.
                KimonToolPdf.Body(table.Cell(), p, bg, col.IsStandard ? "基準" : $"{col.DiffPalaceCount}宮", 8.8f, true, col.DiffPalaceCount > 0, col.DiffPalaceCount > 0 ? p.Enji : null);
                KimonToolPdf.Body(table.Cell(), p, bg, col.IsStandard ? "基準" : $"{col.DifferentBestCount}件", 8.8f, true, col.DifferentBestCount > 0, col.DifferentBestCount > 0 ? p.Enji : null);
            }
        });
    }

    private static void AddBestTable(IDocumentContainer container, PdfReportContext ctx, KimonRulesetComparisonContent c)
    {
        PdfPalette p = ctx.Palette;
        // The first column flagged IsStandard supplies the reference list. If no column is
        // flagged, the list is empty and no cell in the table is marked as changed.
        IReadOnlyList<string> standardBest = c.Columns.FirstOrDefault(x => x.IsStandard)?.BestByPurpose ?? [];
        LandscapeTablePage(container, ctx, "目的別の最良方位", "日本標準と違う欄は色を変えています", table =>
        {
            // One label column and one column per purpose; every row must emit exactly
            // PurposeLabels.Count + 1 cells.
            table.ColumnsDefinition(cols =>
            {
                cols.RelativeColumn(2.2f);
                // The loop variable is unused; it only adds one equal-share column per purpose
                // label.
                foreach (string _ in c.PurposeLabels)
                    cols.RelativeColumn(1);
            });
            table.Header(h =>
            {
                KimonToolPdf.Header(h.Cell(), p, "流派");
                foreach (string label in c.PurposeLabels)
                    KimonToolPdf.Header(h.Cell(), p, label, true);
            });
            for (int i = 0; i < c.Columns.Count; i++)
            {
                KimonRulesetColumn col = c.Columns[i];
                string bg = RowBackground(p, col, i);
                KimonToolPdf.Body(table.Cell(), p, bg, col.Label, 8.2f, bold: col.IsStandard, color: col.IsStandard ? p.Navy : null);
                for (int k = 0; k < c.PurposeLabels.Count; k++)
                {
                    // A BestByPurpose shorter than PurposeLabels is padded with a dash so the row
                    // still emits its full cell count. For example, 7 labels and 5 entries show ―
                    // in the last two cells.
                    string best = k < col.BestByPurpose.Count ? col.BestByPurpose[k] : "―";
                    // The comparison is by position k. The standard row is never marked. A variant
                    // showing ― where the standard has a direction name counts as changed.
                    bool changed = !col.IsStandard && k < standardBest.Count && best != standardBest[k];
                    KimonToolPdf.Body(table.Cell(), p, bg, best, 8f, true, changed, changed ? p.Enji : null);
                }
            }
        });
    }

    /// <summary>A landscape page holding a heading and one table, with the footer.</summary>
    private static void LandscapeTablePage(IDocumentContainer container, PdfReportContext ctx, string title, string subtitle, Action<TableDescriptor> table)
    {
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            // The landscape A4 size is applied after ConfigurePage, so both the board and
            // best-direction tables get the wider page.
            page.Size(PageSizes.A4.Landscape());
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                // The caller's table action is passed straight to QuestPDF, so it must define
                // columns, header and cells itself.
                column.Item().PaddingTop(8).Table(table);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // The standard column is washi-coloured; the others alternate grey and white.
    private static string RowBackground(PdfPalette p, KimonRulesetColumn col, int i) =>
        col.IsStandard ? p.Washi : i % 2 == 0 ? "#F7F7F5" : "#FFFFFF";

    /// <summary>
    /// Differences are printed in PalaceDiffs order, with no grouping or sorting by profile or
    /// palace.
    /// </summary>
    private static void AddPalaceDiffs(IDocumentContainer container, PdfReportContext ctx, KimonRulesetComparisonContent c)
    {
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "宮の配置の違い", "九星・八門・八神の並びが日本標準と違う宮");
                // With no differences, a note replaces the table entirely.
                if (c.PalaceDiffs.Count == 0)
                {
                    BizPdf.Note(column, p, "この日時では、どの流派でも宮の配置は日本標準と同じでした。", 14);
                    // This return leaves only the column lambda, so the footer below is still
                    // added to the page.
                    return;
                }

                // The table sits on one logical page, and QuestPDF continues it onto further
                // physical pages as the rows need, repeating the header.
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.RelativeColumn(2.2f);
                        cols.RelativeColumn(1.2f);
                        cols.RelativeColumn(1.8f);
                        cols.RelativeColumn(1.8f);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "流派");
                        KimonToolPdf.Header(h.Cell(), p, "宮");
                        KimonToolPdf.Header(h.Cell(), p, "日本標準");
                        KimonToolPdf.Header(h.Cell(), p, "この流派");
                    });
                    for (int i = 0; i < c.PalaceDiffs.Count; i++)
                    {
                        KimonRulesetPalaceDiff d = c.PalaceDiffs[i];
                        // Striping here starts with white at index 0 and washi on odd rows. It is
                        // independent of RowBackground, since these rows are differences, not
                        // profile columns.
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        KimonToolPdf.Body(table.Cell(), p, bg, d.ProfileLabel, 8.2f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.PalaceLabel, 8.6f, bold: true, color: p.Navy);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Standard, 8.6f);
                        // The variant's value is printed in enji, while the standard value beside
                        // it keeps the default colour, so the changed side reads at a glance.
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Other, 8.6f, color: p.Enji);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
