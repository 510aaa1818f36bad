/*
 * Turns a follow-up request into one PDF: a cover page with the period, customer counts and
 * skipped customers, then one page for each letter with a greeting, an event table, a closing and
 * a disclaimer. One context from KimonToolPdf.CreateContext supplies page setup, palette and
 * footer to every page, so all pages share the same look. The total event count is computed once
 * and reused on the cover and in the result. BizPdf.Save writes the file, and the path, size and
 * page count it returns go into the result and its summary message.
 */
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using KimonPro.Core;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

/// <summary>フォローセンターの一括PDF（表紙＋顧客ごとに1ページ）を作成します。</summary>
public sealed class KimonFollowUpCenterPdfExporter : IFollowUpCenterPdfExporter
{
    public FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request)
    {
        // Only the output directory is checked, and whitespace alone counts as missing, so this
        // throws before any document is built.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var p = ctx.Palette;
        // Summed once so the cover and the returned result show the same figure; for example,
        // letters with 2 and 3 events give 5.
        var eventCount = request.Letters.Sum(l => l.Events.Count);

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "フォローセンター", "最良方位の切替わりと誕生日から、連絡のきっかけを拾い出しました");
                    // The period starts the day after Today, so a Today of March 31 prints April 1
                    // through ToDate, while Months is printed as given and not derived from those
                    // dates.
                    column.Item().PaddingTop(18).Element(e => BizPdf.KeyValueTable(e, ctx,
                    [
                        ("対象期間", $"{request.Today.AddDays(1):yyyy年M月d日} 〜 {request.ToDate:yyyy年M月d日}（{request.Months}か月）"),
                        ("登録顧客数", $"{request.TotalCustomerCount}名"),
                        ("フォロー対象", $"{request.Letters.Count}名（転機 {eventCount}件）"),
                        ("拾う転機", "月ごとの最良方位の切替わり（顧客の最終鑑定の目的）／お誕生日"),
                        ("作成日", DateTime.Now.ToString("yyyy年M月d日"))
                    ]));
                    // With no letters, the cover gets this note and the document ends up with only
                    // the cover page.
                    if (request.Letters.Count == 0)
                    {
                        BizPdf.Note(column, p, "この期間に連絡のきっかけとなる転機は見つかりませんでした。次回は期間を長めに指定してお試しください。", 18);
                    }
                    // Skipped names are joined with the Japanese comma, and the line is left out
                    // entirely when the list is empty.
                    if (request.SkippedCustomerNames.Count > 0)
                    {
                        column.Item().PaddingTop(12).Text("対象外にした顧客：" + string.Join("、", request.SkippedCustomerNames))
                            .FontSize(9).FontColor(p.SubInk);
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });

            // 1名＝1ページ。
            foreach (var letter in request.Letters)
            {
                container.Page(page =>
                {
                    PdfReportComponents.ConfigurePage(page, ctx);
                    page.Content().Column(column =>
                    {
                        PdfReportComponents.AddHeading(column, ctx, letter.CustomerName + " 様へのフォロー", "最終鑑定の目的：" + letter.PurposeLabel);
                        column.Item().PaddingTop(12).Text(letter.Greeting).FontSize(10.2f).LineHeight(1.65f);
                        column.Item().PaddingTop(12).Table(table =>
                        {
                            table.ColumnsDefinition(cols =>
                            {
                                // The date and kind columns have fixed widths, and the content
                                // column takes the remaining width.
                                cols.ConstantColumn(70);
                                cols.ConstantColumn(95);
                                cols.RelativeColumn();
                            });
                            table.Header(h =>
                            {
                                KimonToolPdf.Header(h.Cell(), p, "日付");
                                KimonToolPdf.Header(h.Cell(), p, "区分");
                                KimonToolPdf.Header(h.Cell(), p, "内容");
                            });
                            for (var i = 0; i < letter.Events.Count; i++)
                            {
                                var ev = letter.Events[i];
                                // Rows with odd indexes (the second, fourth and so on) get the
                                // washi fill, so the stripes start with a white row.
                                var fill = i % 2 == 1 ? p.Washi : "#FFFFFF";
                                KimonToolPdf.Body(table.Cell(), p, fill, $"{ev.Date:M月d日}", 9.2f, false, true);
                                KimonToolPdf.Body(table.Cell(), p, fill, ev.Kind, 8.6f, color: p.Enji);
                                // Detail goes on a second line only when it is not blank, so a
                                // title without detail keeps the cell to one line.
                                KimonToolPdf.Body(table.Cell(), p, fill, ev.Title + (string.IsNullOrWhiteSpace(ev.Detail) ? "" : "\n" + ev.Detail), 8.8f);
                            }
                        });
                        column.Item().PaddingTop(14).Text(letter.Closing).FontSize(10.2f).LineHeight(1.65f);
                        column.Item().PaddingTop(12).Text(request.Disclaimer).FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
                    });
                    PdfReportComponents.AddFooter(page, ctx);
                });
            }
        });

        // The file name combines Today in yyyyMMdd form with BizPdf.Stamp, and the returned
        // page count is reported in the message.
        var (path, size, pages) = BizPdf.Save(document, request.OutputDirectory, $"フォローセンター_{request.Today:yyyyMMdd}_{BizPdf.Stamp}.pdf");
        return new FollowUpCenterPdfResult(
            path,
            size,
            pages,
            request.Letters.Count,
            eventCount,
            DateTimeOffset.Now,
            $"フォローセンターPDF（対象{request.Letters.Count}名・転機{eventCount}件・{pages}頁）を作成しました。");
    }
}
