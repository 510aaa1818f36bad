/*
 * Builds a PDF comparing a returning client's previous board with the current one, writes it to
 * disk and reports on it. Export first validates the request. It then builds one shared context
 * from the profile, trial flag and design theme. Pages are added in a fixed order: cover,
 * board-wide changes, palace and pattern changes, then best directions per purpose. The two middle
 * pages appear only when a prior reading exists; without one, the cover explains why and the
 * purpose table shows current values only. Every page gets its setup, palette, heading style and
 * footer from the same context.
 */
using System;
using System.IO;
using KimonPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

    /// <summary>
    /// Holds no state the methods read: every page builder is static and receives the context and
    /// content as arguments.
    /// </summary>
    public sealed class KimonDiffReportPdfExporter : IKimonDiffReportPdfExporter
    {
        private const bool IsPremiumBuild = true;

        /// <summary>
        /// Validates, renders, writes the file, then measures it. The returned size and page count
        /// are read back from the written file. A null Content fails with NullReferenceException at
        /// the second check.
        /// </summary>
        public KimonDiffPdfResult Export(KimonDiffPdfRequest request)
        {
            // Both checks run before anything touches the disk, so a rejected request leaves no
            // directory behind.
            if (string.IsNullOrWhiteSpace(request.OutputDirectory))
                throw new ArgumentException("Output directory is required.", nameof(request));
            if (string.IsNullOrWhiteSpace(request.Content.CustomerName))
                throw new ArgumentException("Customer name is required.", nameof(request));

            // Also creates missing parent folders and does nothing when the folder already exists,
            // so the write below has a target.
            System.IO.Directory.CreateDirectory(request.OutputDirectory);

            // Built once and passed to every page, so palette, page settings and the profile
            // (whose Disclaimer ends the last page) stay consistent across the document.
            var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
            var c = request.Content;

            // Pages appear in the order they are added. With a prior reading that gives four
            // pages; without one, only the cover and the purpose page.
            var doc = Document.Create(container =>
            {
                AddCoverPage(container, ctx, c);
                if (c.HasPriorReading)
                {
                    AddBoardPage(container, ctx, c);
                    AddPalacePage(container, ctx, c);
                }
                AddPurposePage(container, ctx, c);
            });

            // The name is the customer name, a timestamp down to the second and a fixed suffix,
            // cleaned by MakeSafeFileName. Two exports for one client land in different files
            // unless they run within the same second.
            var fileName = PdfReportComponents.MakeSafeFileName(
                $"{c.CustomerName}_{System.DateTime.Now:yyyyMMdd_HHmmss}_差分レポート.pdf");
            var filePath = System.IO.Path.Combine(request.OutputDirectory, fileName);
            // The file must exist before its size and page count are read below.
            doc.GeneratePdf(filePath);

            // The count sums all three change lists; for example, 2 board items, 3 palaces and 1
            // pattern give 6. Without a prior reading no count is given, since those lists are
            // never rendered.
            string summary = c.HasPriorReading
                ? $"差分レポートを作成しました（切替わり {c.BoardChanges.Count + c.PalaceChanges.Count + c.KakkyokuChanges.Count} 件）。"
                : "差分レポートを作成しました（前回の鑑定が特定できないため、今回の盤のみ）。";
            // Length is taken after writing, so it is the final byte size. The timestamp is taken
            // now, after the file is written, not when the name was built.
            return new KimonDiffPdfResult(filePath, new System.IO.FileInfo(filePath).Length,
                KimonToolPdf.CountPages(filePath), System.DateTimeOffset.Now, summary);
        }

        /// <summary>
        /// Always the first page. Its table gains two rows, with changed and unchanged counts, only
        /// when a prior reading exists. The boxed note below switches between explaining the
        /// missing comparison and describing what the report covers.
        /// </summary>
        private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KimonDiffContent c)
        {
            var p = ctx.Palette;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "リピーター差分レポート", "前回の鑑定の盤と今回の盤の切替わり");

                    column.Item().PaddingTop(20).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            // Labels get a fixed 130-point column and values take the remaining
                            // width.
                            cols.ConstantColumn(130);
                            cols.RelativeColumn();
                        });
                        PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", c.CustomerName + " 様");
                        // Without a prior reading, BeforeSummary is not shown; a fixed "not
                        // identified" text appears instead.
                        PdfReportComponents.AddKeyValueRow(table, ctx, "前回の盤", c.HasPriorReading ? c.BeforeSummary : "特定できず");
                        PdfReportComponents.AddKeyValueRow(table, ctx, "今回の盤", c.AfterSummary);
                        PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", c.ProfileName);
                        if (c.HasPriorReading)
                        {
                            // Units differ per list: board changes count items, palace changes
                            // count palaces and pattern changes count cases.
                            PdfReportComponents.AddKeyValueRow(table, ctx, "切替わった項目",
                                $"盤全体 {c.BoardChanges.Count} 項目／宮の配置 {c.PalaceChanges.Count} 宮／格局 {c.KakkyokuChanges.Count} 件");
                            // Unchanged totals come precomputed on the content, and patterns have
                            // no unchanged figure.
                            PdfReportComponents.AddKeyValueRow(table, ctx, "同じだった項目",
                                $"盤全体 {c.UnchangedBoardItems} 項目／宮の配置 {c.UnchangedPalaceCount} 宮");
                        }
                        // Uses the local clock at render time, in Japanese year-month-day form
                        // without zero padding.
                        PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", System.DateTime.Now.ToString("yyyy年M月d日"));
                    });

                    if (!c.HasPriorReading)
                    {
                        // Points the reader to the --from option or the client's reading history
                        // as ways to enable a comparison next time.
                        column.Item().PaddingTop(18).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                            .Text("前回の鑑定日を特定できなかったため、比較する前回の盤がありません。今回の盤の目的別の最良方位のみを掲載しています。前回の鑑定日時を --from で指定するか、顧客の鑑定履歴に記録を残すと、次回から盤の切替わりを比較できます。")
                            .FontSize(10).LineHeight(1.6f);
                    }
                    else
                    {
                        column.Item().PaddingTop(18).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                            .Text("本レポートは、前回と今回の盤を並べ、局数・値符値使・各宮の九星/八門/八神/天地盤干・格局・目的別の最良方位のうち、切り替わった項目だけを抜き出したものです。吉凶を新たに判定するものではなく、次回の鑑定でお話しする話題の目印としてご活用ください。")
                            .FontSize(9.8f).LineHeight(1.6f);
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }

        /// <summary>
        /// Rendered only with a prior reading. It shows one row per board-wide change, or a notice
        /// box when the list is empty. The unchanged count line appears in both cases.
        /// </summary>
        private static void AddBoardPage(IDocumentContainer container, PdfReportContext ctx, KimonDiffContent c)
        {
            var p = ctx.Palette;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "盤全体の切替わり", "局数・値符値使・節気など、盤全体にかかる項目");
                    if (c.BoardChanges.Count == 0)
                    {
                        column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                            .Text("盤全体の項目に切替わりはありませんでした。").FontSize(10).LineHeight(1.6f);
                    }
                    else
                    {
                        column.Item().PaddingTop(10).Table(table =>
                        {
                            table.ColumnsDefinition(cols =>
                            {
                                // Category and item get narrow fixed columns; before and after
                                // split the rest evenly.
                                cols.ConstantColumn(70);
                                cols.ConstantColumn(80);
                                cols.RelativeColumn();
                                cols.RelativeColumn();
                            });
                            table.Header(h =>
                            {
                                KimonToolPdf.Header(h.Cell(), p, "区分", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "項目", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "前回", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "今回", false, 8.6f);
                            });
                            for (var i = 0; i < c.BoardChanges.Count; i++)
                            {
                                var row = c.BoardChanges[i];
                                // Zebra striping: rows 0, 2, … are white and rows 1, 3, … use the
                                // palette's washi tint. Every table here follows the same rule.
                                var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Category, 8.8f, pad: 4f, color: p.SubInk);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Item, 9f, bold: true, color: p.Navy, pad: 4f);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Before, 8.8f, pad: 4f);
                                // The current value is bold and in the accent color so the new
                                // state stands out against the plain prior value.
                                KimonToolPdf.Body(table.Cell(), p, bg, row.After, 8.8f, bold: true, color: p.Enji, pad: 4f);
                            }
                        });
                    }
                    column.Item().PaddingTop(10).Text(
                        $"切り替わらなかった項目：{c.UnchangedBoardItems} 項目").FontSize(9.4f).FontColor(p.SubInk);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }

        /// <summary>
        /// Rendered only with a prior reading. It lists the changed palaces and always prints the
        /// unchanged palace count. A pattern-formation table follows only when at least one pattern
        /// changed, so an empty pattern list adds nothing.
        /// </summary>
        private static void AddPalacePage(IDocumentContainer container, PdfReportContext ctx, KimonDiffContent c)
        {
            var p = ctx.Palette;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "宮ごとの配置の切替わり", "九星・八門・八神・天地盤干が前回から切り替わった宮");
                    if (c.PalaceChanges.Count == 0)
                    {
                        column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                            .Text("八宮の配置に切替わりはありませんでした。").FontSize(10).LineHeight(1.6f);
                    }
                    else
                    {
                        column.Item().PaddingTop(10).Table(table =>
                        {
                            table.ColumnsDefinition(cols =>
                            {
                                cols.ConstantColumn(66);
                                // After the fixed 66-point label column, widths of 1.3 : 1.3 : 0.8
                                // give the before and after layouts most of the remaining space.
                                cols.RelativeColumn(1.3f);
                                cols.RelativeColumn(1.3f);
                                cols.RelativeColumn(0.8f);
                            });
                            table.Header(h =>
                            {
                                KimonToolPdf.Header(h.Cell(), p, "宮（方位）", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "前回の配置", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "今回の配置", false, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "切替わった要素", false, 8.6f);
                            });
                            for (var i = 0; i < c.PalaceChanges.Count; i++)
                            {
                                var row = c.PalaceChanges[i];
                                var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                                KimonToolPdf.Body(table.Cell(), p, bg, row.PalaceLabel, 8.8f, bold: true, color: p.Navy, pad: 4f);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Before, 8.4f, pad: 4f);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.After, 8.4f, bold: true, pad: 4f);
                                // Changed element names are joined with a middle dot, so elements
                                // X and Y show as X・Y; an empty list gives an empty cell.
                                KimonToolPdf.Body(table.Cell(), p, bg, string.Join("・", row.ChangedItems), 8.4f, color: p.Enji, pad: 4f);
                            }
                        });
                    }
                    column.Item().PaddingTop(10).Text(
                        $"切り替わらなかった宮：{c.UnchangedPalaceCount} 宮").FontSize(9.4f).FontColor(p.SubInk);

                    if (c.KakkyokuChanges.Count > 0)
                    {
                        column.Item().PaddingTop(16).Text("格局の成立の変化").FontSize(11).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(4).Table(table =>
                        {
                            table.ColumnsDefinition(cols =>
                            {
                                cols.RelativeColumn(2);
                                cols.RelativeColumn();
                                cols.RelativeColumn();
                            });
                            table.Header(h =>
                            {
                                KimonToolPdf.Header(h.Cell(), p, "格局（成立位置）", false, 8.6f);
                                // The before and after headers pass true where the label header
                                // passes false, matching the centered cells below.
                                KimonToolPdf.Header(h.Cell(), p, "前回", true, 8.6f);
                                KimonToolPdf.Header(h.Cell(), p, "今回", true, 8.6f);
                            });
                            for (var i = 0; i < c.KakkyokuChanges.Count; i++)
                            {
                                var row = c.KakkyokuChanges[i];
                                var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Item, 9f, bold: true, color: p.Navy, pad: 3f);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.Before, 9f, center: true, pad: 3f);
                                KimonToolPdf.Body(table.Cell(), p, bg, row.After, 9f, center: true, bold: true, color: p.Enji, pad: 3f);
                            }
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }

        /// <summary>
        /// Always the last page and always present. It lists every purpose row, whether or not it
        /// changed. Without a prior reading the subtitle switches and the change column shows a
        /// dash. Bold and color still follow row.Changed in both cases.
        /// </summary>
        private static void AddPurposePage(IDocumentContainer container, PdfReportContext ctx, KimonDiffContent c)
        {
            var p = ctx.Palette;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx,
                        "目的別の最良方位",
                        c.HasPriorReading ? "前回と今回で、目的ごとの最良方位がどう変わったか" : "今回の盤の目的別の最良方位");

                    column.Item().PaddingTop(10).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            // Purpose and change mark get fixed 50- and 44-point columns; before
                            // and after share the rest equally.
                            cols.ConstantColumn(50);
                            cols.RelativeColumn();
                            cols.RelativeColumn();
                            cols.ConstantColumn(44);
                        });
                        table.Header(h =>
                        {
                            KimonToolPdf.Header(h.Cell(), p, "目的", false, 8.6f);
                            KimonToolPdf.Header(h.Cell(), p, "前回の最良方位", false, 8.6f);
                            KimonToolPdf.Header(h.Cell(), p, "今回の最良方位", false, 8.6f);
                            KimonToolPdf.Header(h.Cell(), p, "変化", true, 8.6f);
                        });
                        for (var i = 0; i < c.Purposes.Count; i++)
                        {
                            var row = c.Purposes[i];
                            var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                            KimonToolPdf.Body(table.Cell(), p, bg, row.PurposeLabel, 9.2f, bold: true, color: p.Navy, pad: 4f);
                            KimonToolPdf.Body(table.Cell(), p, bg, row.Before, 8.8f, pad: 4f);
                            KimonToolPdf.Body(table.Cell(), p, bg, row.After, 8.8f, bold: row.Changed, pad: 4f);
                            // Three-way mark: 移動 when the best direction moved, 同じ when it stayed,
                            // and ― when there is no prior reading to compare.
                            KimonToolPdf.Body(table.Cell(), p, bg,
                                c.HasPriorReading ? (row.Changed ? "移動" : "同じ") : "―",
                                8.8f, center: true, bold: row.Changed, color: row.Changed ? p.Enji : null, pad: 4f);
                        }
                    });

                    column.Item().PaddingTop(16).Text("ご利用にあたって").FontSize(11).SemiBold().FontColor(p.Enji);
                    // Inserts the customer name with an honorific, then the profile's own
                    // disclaimer after a line break, so each school profile can append its
                    // wording.
                    column.Item().PaddingTop(4)
                        .Text("本レポートは、" + c.CustomerName + " 様の前回と今回の盤を、既存の盤計算の結果のままで機械的に並べたものです。" +
                            "奇門遁甲の枠内での目安であり、結果を保証するものではありません。次回の鑑定・ご相談の参考としてご活用ください。\n" + ctx.Profile.Disclaimer)
                        .FontSize(9.6f).LineHeight(1.6f);
                });
                // Same footer on every page, drawn from the shared context.
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }
