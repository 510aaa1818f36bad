/*
 * Builds the yearly direction-score PDF from a prepared KimonMonthlyDeepContent and writes it to
 * the output directory. Export creates one PdfReportContext and shares it with every page. Pages
 * are added in a fixed order: cover, year overview, one page per entry in Months, then a closing
 * page. BizPdf.Save then reports the path, size and page count used in the result. The overview
 * and month pages read the same per-month statistics, using the General statistic for the figures the
 * headings call 総合 (overall). DirectionTable draws any list of labelled rows of direction
 * averages.
 */
using FortuneKit.Pdf;
using QuestPDF.Elements.Table;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using KimonPro.Application.Operations;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text;

namespace KimonPro.Pdf;

public sealed class KimonMonthlyDeepPdfExporter : IKimonMonthlyDeepPdfExporter
{
    public KimonMonthlyDeepPdfResult Export(KimonMonthlyDeepPdfRequest request)
    {
        // Only the directory is validated, and a blank or whitespace-only value throws before any
        // page is laid out.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // One context serves every page, so palette, trial flag and theme stay the same across
        // cover, overview, month and closing pages.
        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var c = request.Content;
        // The order of calls inside this lambda is the page order of the finished document.
        var document = Document.Create(container =>
        {
            AddCover(container, ctx, c);
            AddOverview(container, ctx, c);
            foreach (var m in c.Months)
            {
                AddMonthPage(container, ctx, c, m);
            }

            KimonToolPdf.Closing(container, ctx, "ご利用にあたって",
                "月運深掘りレポートは、各日の日盤（正午）で8方位を採点し、その平均を月ごと・週ごとに並べた資料です。数値は日ごとの採点（凶の方位は負の値）の平均で、月の中での方位どうしの相対的な高低を読むためのものです。月の途中で節入りがある月は、節入りの前後で盤の傾向が切り替わることがあります。行動の判断は鑑定結果とあわせてご覧ください。");
        });

        // A blank name drops both the name and its underscore, giving a file name of the form
        // 月運深掘り_{Year}年_{Stamp}.pdf instead of one with an empty segment.
        var who = string.IsNullOrWhiteSpace(c.CustomerName) ? "" : $"{c.CustomerName}_";
        var (path, size, pages) = BizPdf.Save(document, request.OutputDirectory, $"月運深掘り_{who}{c.Year}年_{BizPdf.Stamp}.pdf");
        // The page figure in the message comes from Save, so it reflects the pages actually
        // produced. The creation time is read locally at the moment of return.
        return new KimonMonthlyDeepPdfResult(path, size, pages, DateTimeOffset.Now, $"月運深掘りレポート（{c.Year}年・12か月・{pages}頁）を作成しました。");
    }

    private static void AddCover(IDocumentContainer container, PdfReportContext ctx, KimonMonthlyDeepContent c)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "月運深掘りレポート", $"{c.Year}年\u3000月ごとの方位スコアの推移");
                column.Item().PaddingTop(24).AlignCenter().Text($"{c.Year}年").FontSize(40).Bold().FontColor(p.Navy);
                // A blank customer name shows a placeholder row rather than an empty value. The
                // creation date is today's local date in Japanese year-month-day form.
                column.Item().PaddingTop(20).Element(e => BizPdf.KeyValueTable(e, ctx,
                [
                    ("お名前", string.IsNullOrWhiteSpace(c.CustomerName) ? "（指定なし）" : $"{c.CustomerName} 様"),
                    ("対象", $"{c.Year}年1月〜12月"),
                    ("使用流派", c.ProfileName),
                    ("集計の方法", "各日の日盤（正午）の8方位スコアを、月・週ごとに平均"),
                    ("目的", string.Join("・", c.PurposeLabels)),
                    ("作成日", DateTime.Now.ToString("yyyy年M月d日"))
                ]));
                BizPdf.Note(column, p, "次ページの年間俯瞰で1年の流れをつかみ、続く月別ページで、7つの目的ごとの方位平均・週ごとの総合の推移・総合の点数が高い日を確認できます。", 14);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddOverview(IDocumentContainer container, PdfReportContext ctx, KimonMonthlyDeepContent c)
    {
        var p = ctx.Palette;
        // Column headers come from the first month's General directions. Months must therefore not be
        // empty, and every month is expected to list its directions in the same order.
        var dirNames = c.Months[0].Stat(HoiPurpose.General).Directions.Select(d => d.DirectionName).ToList();
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "年間俯瞰", "月ごとの総合の方位平均と、目的別の最良方位");
                column.Item().PaddingTop(6).Text("総合の方位平均（月別）").FontSize(10.4f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(3).Table(table =>
                {
                    // There are ten columns: a 34-point month label, eight equal shares for the
                    // directions and a 44-point best-direction column.
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(34);
                        for (var i = 0; i < 8; i++)
                        {
                            cols.RelativeColumn();
                        }

                        cols.ConstantColumn(44);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "月", true, 7.8f);
                        foreach (var name in dirNames)
                        {
                            KimonToolPdf.Header(h.Cell(), p, name, true, 7.8f);
                        }

                        KimonToolPdf.Header(h.Cell(), p, "最良", true, 7.8f);
                    });
                    // Each month must add exactly ten cells. QuestPDF fills cells left to right
                    // and wraps, so a month with other than eight directions would shift every
                    // later row.
                    foreach (var m in c.Months)
                    {
                        var stat = m.Stat(HoiPurpose.General);
                        KimonToolPdf.Body(table.Cell(), p, p.Washi, $"{m.Month}月", 8.2f, true, true, null, 2.4f);
                        foreach (var d in stat.Directions)
                        {
                            // Cells are matched by Palace rather than by object identity. When
                            // palaces are distinct, exactly one cell per row is highlighted.
                            var isBest = d.Palace == stat.Best.Palace;
                            KimonToolPdf.Body(table.Cell(), p, isBest ? p.Washi : "#FFFFFF", KimonMonthAnalyzer.Avg(d.Average), 7.8f, true, isBest, isBest ? p.Enji : null, 2.4f);
                        }

                        KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", stat.Best.DirectionName, 8f, true, true, p.Navy, 2.4f);
                    }
                });
                column.Item().PaddingTop(12).Text("目的別の最良方位（月別）").FontSize(10.4f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(3).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(34);
                        // The column count follows PurposeLabels, so the header and the body stay
                        // the same width.
                        for (var i = 0; i < c.PurposeLabels.Count; i++)
                        {
                            cols.RelativeColumn();
                        }
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "月", true, 7.8f);
                        foreach (var l in c.PurposeLabels)
                        {
                            KimonToolPdf.Header(h.Cell(), p, l, true, 7.8f);
                        }
                    });
                    foreach (var m in c.Months)
                    {
                        KimonToolPdf.Body(table.Cell(), p, p.Washi, $"{m.Month}月", 8.2f, true, true, null, 2.4f);
                        // Cells come from each month's Purposes while headers come from
                        // PurposeLabels. Both must have the same count and order, or names land
                        // under the wrong purpose.
                        foreach (var stat in m.Purposes)
                        {
                            KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", stat.Best.DirectionName, 8.2f, true, false, null, 2.4f);
                        }
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx, KimonMonthlyDeepContent c, KimonMonthAnalysis m)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The overall best direction feeds the page heading, where its average is
                // formatted by the same Avg helper the tables use.
                var best = m.Stat(HoiPurpose.General).Best;
                PdfReportComponents.AddHeading(column, ctx, $"{m.Month}月　方位スコアの推移", $"月初の節気：{m.StartTerm}　総合の最良方位：{best.DirectionName}（平均{KimonMonthAnalyzer.Avg(best.Average)}）");
                // The boundary line is skipped for months with no term change.
                if (m.TermBoundaries.Count > 0)
                {
                    column.Item().PaddingTop(4).Text("この月の節入り：" + string.Join("　", m.TermBoundaries)).FontSize(9).FontColor(p.Enji);
                }

                // Month is 1-based while TrendNotes is 0-based; for example, month 3 reads
                // TrendNotes[2]. A list with fewer than twelve entries fails on the later months.
                column.Item().PaddingTop(4).Text(c.TrendNotes[m.Month - 1]).FontSize(9.4f).LineHeight(1.5f);
                column.Item().PaddingTop(8).Text("目的別の方位平均").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                // Each purpose statistic is projected into DirectionTable's row shape: label,
                // eight averages and the palace to highlight.
                column.Item().PaddingTop(3).Element(e => DirectionTable(e, p, m.Purposes.Select(s => (s.PurposeLabel, s.Directions, s.Best.Palace)).ToList(), "目的"));
                column.Item().PaddingTop(10).Text("週ごとの総合の推移").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                // Week labels join the week number with From and To in M/d form, so partial first
                // or last weeks show their real span.
                column.Item().PaddingTop(3).Element(e => DirectionTable(e, p,
                    m.Weeks.Select(w => ($"第{w.WeekNo}週 {w.From:M/d}〜{w.To:M/d}", w.Directions, w.Best.Palace)).ToList(), "週"));
                column.Item().PaddingTop(10).Text("総合の点数が高い日").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(3).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        // After the fixed 34-point rank column, the date column takes 1.6 of 3.6
                        // shares, about 44% of the remaining width. The board and score columns
                        // take about 28% each.
                        cols.ConstantColumn(34);
                        cols.RelativeColumn(1.6f);
                        cols.RelativeColumn();
                        cols.RelativeColumn();
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "順位", true, 8f);
                        KimonToolPdf.Header(h.Cell(), p, "日付", false, 8f);
                        KimonToolPdf.Header(h.Cell(), p, "日盤", true, 8f);
                        KimonToolPdf.Header(h.Cell(), p, "点数", true, 8f);
                    });
                    // Rows appear in BestDays order, and the Rank value is printed as supplied,
                    // with no sorting or renumbering here.
                    foreach (var d in m.BestDays)
                    {
                        KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", KimonToolPdf.Num(d.Rank), 8.6f, true, false, null, 2.6f);
                        KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", $"{d.Date:M月d日}（{d.Weekday}）", 8.6f, false, false, null, 2.6f);
                        KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", d.DunJu, 8.6f, true, false, null, 2.6f);
                        KimonToolPdf.Body(table.Cell(), p, "#FFFFFF", KimonToolPdf.Num(d.Score), 8.6f, true, true, null, 2.6f);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>行ラベル＋8方位の表（各行の最良方位を強調）。</summary>
    private static void DirectionTable(
        IContainer container,
        PdfPalette p,
        IReadOnlyList<(string RowLabel, IReadOnlyList<KimonDirectionAverage> Directions, Palace Best)> rows,
        string firstHeader)
    {
        // With a 2.2 share for the label and 1 share for each of eight directions, the label
        // column gets 2.2/10.2, about 22% of the width.
        container.Table(table =>
        {
            table.ColumnsDefinition(cols =>
            {
                cols.RelativeColumn(2.2f);
                for (var i = 0; i < 8; i++)
                {
                    cols.RelativeColumn();
                }
            });
            table.Header(h =>
            {
                KimonToolPdf.Header(h.Cell(), p, firstHeader, false, 7.8f);
                // Headers come from the first row only, so rows must not be empty and every row
                // must share that direction order.
                foreach (var dir in rows[0].Directions)
                {
                    KimonToolPdf.Header(h.Cell(), p, dir.DirectionName, true, 7.8f);
                }
            });
            foreach (var (rowLabel, directions, best) in rows)
            {
                KimonToolPdf.Body(table.Cell(), p, p.Washi, rowLabel, 8f, false, true, null, 2.4f);
                foreach (var d in directions)
                {
                    // Only the cell whose palace equals the row's supplied best palace gets the
                    // tinted background and accent colour.
                    var isBest = d.Palace == best;
                    KimonToolPdf.Body(table.Cell(), p, isBest ? p.Washi : "#FFFFFF", KimonMonthAnalyzer.Avg(d.Average), 7.8f, true, isBest, isBest ? p.Enji : null, 2.4f);
                }
            }
        });
    }
}
