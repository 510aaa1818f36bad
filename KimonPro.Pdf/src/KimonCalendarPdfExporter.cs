/*
 * Builds a two-page monthly calendar PDF from precomputed month content and writes it into the
 * requested folder. Export checks the folder and prepares the shared report context (profile,
 * trial flag, theme). It then lays out a cover page with the month summary and a reading guide,
 * followed by a landscape table with one row per day. After writing, it reads the file back for
 * its size and page count and returns these with the path and a completion message.
 */
namespace KimonPro.Pdf;

using System.Globalization;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

// KimonPro の「奇門暦」PDF出力。月間データを、FortuneKit.Pdf の共有レポートコンポーネントでPDF化する。
public sealed class KimonCalendarPdfExporter : IKimonCalendarPdfExporter
{
    private const bool IsPremiumBuild = true;

    public KimonCalendarPdfResult Export(KimonCalendarPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        // Creates the folder and any missing parents, and leaves an existing folder as it is.
        Directory.CreateDirectory(request.OutputDirectory);
        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var c = request.Content;

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, c);
            AddTablePage(container, ctx, c);
        });

        // The name carries the year, the month and a local timestamp to the second, so repeated
        // exports of the same month get distinct names unless they fall within the same second.
        // The result goes through MakeSafeFileName before it is joined to the folder.
        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName($"奇門暦_{c.Year}年{c.Month}月_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));
        document.GeneratePdf(path);

        // Size and page count are taken from the written file, so they reflect what GeneratePdf
        // actually produced.
        return new KimonCalendarPdfResult(path, new FileInfo(path).Length, KimonToolPdf.CountPages(path), DateTimeOffset.Now,
            $"奇門暦（{c.Year}年{c.Month}月）を作成しました。");
    }

    // P1: 表紙・対象月・流派・見方
    static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KimonCalendarContent c)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "奇門暦", $"{c.Year}年{c.Month}月　日盤の局数と十二時辰の時盤の局数");
                column.Item().PaddingTop(24f).AlignCenter().Text($"{c.Year}年{c.Month}月").FontSize(40f).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(20f).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(130f);
                        cols.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象月", $"{c.Year}年{c.Month}月（{c.Days.Count}日間）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", c.ProfileName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "日盤の代表時刻", "各日の正午");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "時盤の代表時刻", "十二時辰の中心時刻（子=0時・丑=2時・寅=4時 … 亥=22時）");
                    // Keeps only days that have a term note, each written as month/day plus the
                    // note. A note on the 5th of March becomes "3/5" followed by the note, and
                    // several notes are joined with full-width spaces.
                    var terms = c.Days.Where(d => d.TermNote.Length > 0).Select(d => $"{d.Date.Month}/{d.Date.Day} {d.TermNote}").ToList();
                    // When the month has no term change, this row names the solar term in effect
                    // on the first day instead. If Days is empty, ?. yields null and the
                    // concatenation leaves that slot blank.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "この月の節入り", terms.Count == 0 ? "なし（月初は" + c.Days.FirstOrDefault()?.SolarTerm + "の期間）" : string.Join("　", terms));
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20f).Background(p.Washi).Border(1f).BorderColor(p.Line).Padding(12f).Column(box =>
                {
                    box.Item().Text("この暦の見方").FontSize(11f).SemiBold().FontColor(p.Navy);
                    box.Item().PaddingTop(6f).Text("「陽5」「陰7」のような表記は、遁（陽遁・陰遁）と局数です。奇門遁甲の盤は節気と三元（上元・中元・下元）で局数が決まり、日盤は日ごと、時盤は2時間（十二時辰）ごとに盤が切り替わります。次ページの一覧は、各日の日盤と十二時辰の時盤の局数を並べたものです。").FontSize(9.8f).LineHeight(1.6f);
                    box.Item().PaddingTop(6f).Text("時盤の表記の末尾の「伏」は全局伏吟（六甲時）、「不」は五不遇時にあたる時辰です（いずれも盤の既存の判定フラグ）。").FontSize(9.8f).LineHeight(1.6f);
                    box.Item().PaddingTop(6f).Text("備考欄は、その日に節入りがある場合の節気名と節入り時刻です。節入りの前後で局数が切り替わる場合があります。").FontSize(9.8f).LineHeight(1.6f);
                });
                column.Item().PaddingTop(14f).Text("※ 本暦は時家転盤（時盤・日盤）の局数のみを一覧にしたものです。年家・月家・日家の盤は含みません。吉凶の採点は含まず、行動の判断は鑑定結果とあわせてご覧ください。").FontSize(9f).FontColor(p.SubInk).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // P2: 日盤（12:00）＋時盤（十二時辰）の一覧表（A4横）
    static void AddTablePage(IDocumentContainer container, PdfReportContext ctx, KimonCalendarContent c)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            // Set after ConfigurePage so that the landscape A4 size replaces whatever size that
            // call applied.
            page.Size(PageSizes.A4.Landscape());
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{c.Year}年{c.Month}月　奇門暦一覧", "日盤の局数（正午）と、十二時辰ごとの時盤の局数");
                column.Item().PaddingTop(6f).DefaultTextStyle(x => x.LineHeight(1.1f)).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        // The five fixed columns take 142pt and the twelve hour columns 480pt,
                        // 622pt in all. The last, relative column for notes gets whatever width is
                        // left.
                        cols.ConstantColumn(22f);
                        cols.ConstantColumn(20f);
                        cols.ConstantColumn(32f);
                        cols.ConstantColumn(34f);
                        cols.ConstantColumn(34f);
                        for (var i = 0; i < 12; i++) cols.ConstantColumn(40f);
                        cols.RelativeColumn();
                    });
                    // Cells fill left to right and wrap by column count, so HourLabels and every
                    // day's HourCells must each hold exactly twelve entries, or later cells slide
                    // into the wrong columns and rows.
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "日", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "曜", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "日柱", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "日盤", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "三元", true, 7.6f);
                        foreach (var label in c.HourLabels)
                            KimonToolPdf.Header(h.Cell(), p, label, true, 7.0f);
                        KimonToolPdf.Header(h.Cell(), p, "備考", false, 7.6f);
                    });
                    for (var i = 0; i < c.Days.Count; i++)
                    {
                        var d = c.Days[i];
                        // Sundays and Saturdays get their own fixed tints whatever their position.
                        // Other days alternate by index, odd on the washi colour, so index 1 is
                        // washi and index 2 is white.
                        var bg = d.Weekday == "日" ? "#FBEFEF" : d.Weekday == "土" ? "#EEF3FA" : (i % 2 == 1 ? p.Washi : "#FFFFFF");
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Date.Day.ToString(CultureInfo.InvariantCulture), 7.8f, true, true, pad: 1.8f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Weekday, 7.6f, true, pad: 1.8f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.DayPillar, 7.6f, true, pad: 1.8f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.DunJu, 7.8f, true, true, p.Navy, 1.8f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Yuan, 7.2f, true, pad: 1.8f);
                        foreach (var hourCell in d.HourCells)
                            KimonToolPdf.Body(table.Cell(), p, bg, hourCell, 7.4f, true, color: hourCell.Contains('伏') || hourCell.Contains('不') ? p.Enji : null, pad: 1.8f);
                        // Notes are left-aligned and always in Enji. An empty note still emits a
                        // cell, so the row stays complete.
                        KimonToolPdf.Body(table.Cell(), p, bg, d.TermNote, 7.0f, color: p.Enji, pad: 1.8f);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
