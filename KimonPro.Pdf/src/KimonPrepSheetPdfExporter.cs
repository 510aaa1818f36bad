/*
 * Renders a date's consultation appointments into one PDF and saves it to the requested directory.
 * A shared context and palette are built once from the request, and every page reuses them for
 * layout, heading, footer and colours. Appointments are ordered by scheduled time and each gets
 * its own page definition. A page holds the appointment chart with best directions per purpose,
 * the client history block and an empty notes box. An empty appointment list instead yields a
 * single page explaining how to register bookings.
 */
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

/// <summary>
/// 日付単位の鑑定準備シート。予約1件につき1ページ。
/// </summary>
public sealed class KimonPrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// Checks the output directory, builds the document, saves it through BizPdf.Save and wraps the
    /// returned path, size and page count in a result with a summary message.
    /// </summary>
    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // Whitespace-only directories are rejected too, so nothing is rendered or written when
        // this check fails.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // The context and palette are created once and captured by every page lambda below, so all
        // pages share one profile, trial flag and theme.
        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var p = ctx.Palette;

        // The page count comes back from the saved file, not from the appointment count, so it can
        // differ from the number of appointments.
        var (path, byteLength, pageCount) = BizPdf.Save(
            Document.Create(container =>
            {
                // With no appointments, the document gets one explanatory page. The return keeps
                // the loop below from running.
                if (request.Appointments.Count == 0)
                {
                    container.Page(page =>
                    {
                        PdfReportComponents.ConfigurePage(page, ctx);
                        page.Content().Column(column =>
                        {
                            PdfReportComponents.AddHeading(
                                column,
                                ctx,
                                "鑑定準備シート",
                                $"{request.TargetDate:yyyy年M月d日}（{KimonToolLabels.Weekday(request.TargetDate)}）");
                            BizPdf.Note(column, p,
                                "この日の予約はありません。予約・売上画面で予約を登録すると、鑑定の前に盤の要点と顧客の情報をまとめた準備シートを作成できます。");
                        });
                        PdfReportComponents.AddFooter(page, ctx);
                    });
                    // This return only leaves the document-building lambda, and Save still runs
                    // and writes the one-page file.
                    return;
                }

                // OrderBy is a stable sort, so two appointments at the same ScheduledAt keep their
                // order from the request.
                foreach (var appointment in request.Appointments.OrderBy(x => x.ScheduledAt))
                {
                    container.Page(page =>
                    {
                        PdfReportComponents.ConfigurePage(page, ctx);
                        page.Content().Column(column =>
                        {
                            PdfReportComponents.AddHeading(
                                column,
                                ctx,
                                $"{appointment.CustomerName} 様　鑑定準備シート",
                                $"{appointment.ScheduledAt.LocalDateTime:yyyy年M月d日 H:mm}　{appointment.Theme}　{appointment.Status}");

                            // The memo line is added only when the memo has visible text, and
                            // blank memos leave no gap.
                            if (!String.IsNullOrWhiteSpace(appointment.Memo))
                            {
                                column.Item().PaddingTop(8).Text($"予約メモ　{appointment.Memo}")
                                    .FontSize(9.6f).LineHeight(1.5f);
                            }

                            column.Item().PaddingTop(14).Text("予約時刻の盤（コックピットの要約）")
                                .FontSize(11f).SemiBold().FontColor(p.Navy);

                            var snapshot = appointment.Snapshot;
                            // Without a snapshot, the four summary lines and the directions table
                            // are replaced by a single fallback sentence.
                            if (snapshot is not null)
                            {
                                column.Item().PaddingTop(4).Text(snapshot.SubjectLine)
                                    .FontSize(10.2f).SemiBold();
                                column.Item().PaddingTop(3).Text(snapshot.BoardLine)
                                    .FontSize(9.6f);
                                column.Item().PaddingTop(2).Text(snapshot.ZhiLine)
                                    .FontSize(9.4f).FontColor(p.SubInk);
                                column.Item().PaddingTop(2).Text(snapshot.FlagsLine)
                                    .FontSize(9.2f).FontColor(p.SubInk);

                                column.Item().PaddingTop(8).Table(table =>
                                {
                                    table.ColumnsDefinition(cols =>
                                    {
                                        // A fixed 70-point column holds the purpose label, and the
                                        // direction text takes the remaining width.
                                        cols.ConstantColumn(70);
                                        cols.RelativeColumn();
                                    });
                                    table.Header(h =>
                                    {
                                        KimonToolPdf.Header(h.Cell(), p, "目的", false, 8.6f);
                                        KimonToolPdf.Header(h.Cell(), p, "最良方位", false, 8.6f);
                                    });
                                    for (var i = 0; i < snapshot.BestByPurpose.Count; i++)
                                    {
                                        // Rows alternate backgrounds: index 0 is white, index 1
                                        // uses Washi, index 2 white again, and so on.
                                        var back = i % 2 == 1 ? p.Washi : "#FFFFFF";
                                        KimonToolPdf.Body(table.Cell(), p, back, snapshot.BestByPurpose[i].PurposeLabel, 9f, false, true, p.Navy);
                                        KimonToolPdf.Body(table.Cell(), p, back, snapshot.BestByPurpose[i].Text, 9f, false, false);
                                    }
                                });
                            }
                            else
                            {
                                column.Item().PaddingTop(4)
                                    .Text("この日時の盤を作成できませんでした。")
                                    .FontSize(9.6f).FontColor(p.SubInk);
                            }

                            column.Item().PaddingTop(14).Text("顧客の情報")
                                .FontSize(11f).SemiBold().FontColor(p.Navy);

                            // Client info has three exclusive cases: an unmatched reason takes
                            // precedence, then a first-visit message when all history is absent,
                            // else the history block.
                            if (appointment.UnmatchedReason is not null)
                            {
                                column.Item().PaddingTop(4).Text(appointment.UnmatchedReason)
                                    .FontSize(9.4f).FontColor(p.Enji).LineHeight(1.5f);
                            }
                            else if (appointment.LastReadingSummary is null
                                && appointment.LastCockpitNoteSummary is null
                                && appointment.RecentChanges.Count == 0)
                            {
                                column.Item().PaddingTop(4)
                                    .Text("顧客DBに該当する登録がありません（または前回の鑑定履歴・メモがありません）。初回の鑑定として、下のメモ欄をお使いください。")
                                    .FontSize(9.4f).FontColor(p.SubInk).LineHeight(1.5f);
                            }
                            else
                            {
                                // Either summary may still be null here, since only one of the
                                // three history sources has to be present, so each gets its own
                                // fallback text.
                                column.Item().PaddingTop(4)
                                    .Text($"前回の鑑定　{appointment.LastReadingSummary ?? "履歴なし"}")
                                    .FontSize(9.6f);
                                column.Item().PaddingTop(3)
                                    .Text($"前回の鑑定メモ　{appointment.LastCockpitNoteSummary ?? "なし"}")
                                    .FontSize(9.4f).LineHeight(1.5f);

                                column.Item().PaddingTop(8).Text("直近の転機")
                                    .FontSize(10f).SemiBold().FontColor(p.Navy);
                                // When RecentChanges is empty, this placeholder stands in and the
                                // loop below adds nothing.
                                if (appointment.RecentChanges.Count == 0)
                                {
                                    column.Item().PaddingTop(2)
                                        .Text("今後3か月に拾える転機はありません。")
                                        .FontSize(9.4f).FontColor(p.SubInk);
                                }
                                foreach (var ev in appointment.RecentChanges)
                                {
                                    column.Item().PaddingTop(2).Text($"・{ev.Date:M月d日}　{ev.Title}")
                                        .FontSize(9.4f);
                                }
                            }

                            column.Item().PaddingTop(14).Text("当日のメモ")
                                .FontSize(11f).SemiBold().FontColor(p.Navy);
                            // The 120-point bordered item has no content. It is an empty box to be
                            // written in by hand.
                            column.Item().PaddingTop(4).Height(120).Border(1f).BorderColor(p.Line);
                        });
                        // Each appointment page gets the same footer as the empty-day page.
                        PdfReportComponents.AddFooter(page, ctx);
                    });
                }
            }),
            request.OutputDirectory,
            $"鑑定準備シート_{request.TargetDate:yyyyMMdd}_{BizPdf.Stamp}.pdf");

        // The timestamp is taken after saving, and the message reports both the appointment count
        // and the page count from the saved file.
        return new PrepSheetPdfResult(
            path,
            byteLength,
            pageCount,
            DateTimeOffset.Now,
            $"鑑定準備シートPDF（{request.TargetDate:yyyy/M/d}・予約{request.Appointments.Count}件・{pageCount}頁）を作成しました。");
    }
}
