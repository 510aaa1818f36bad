/*
 * Builds the annual planner PDF from a prepared KimonTechoContent and writes it to the requested
 * folder. Export creates one shared report context from the request, then adds pages in a fixed
 * order: cover, usage guide, year overview, one page per entry in Months, and the closing memo
 * page. Every page helper follows the same shape: it configures the page from the context, fills a
 * single content column and adds the shared footer. The helpers only lay out values already
 * computed in the content; nothing here calculates directions, days or scores. After generation,
 * the size and page count are read back from the written file.
 */
using System.Globalization;
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

/// <summary>年間開運手帳（月ごとの吉方位・吉日）のPDF出力。本ツール向け独自レイアウト。</summary>
public sealed class KimonTechoPdfExporter : IKimonTechoPdfExporter
{
    const bool IsPremiumBuild = true;

    /// <summary>
    /// Validates the output folder, renders the whole document to a timestamped file and returns a
    /// result built from that file on disk.
    /// </summary>
    public KimonTechoPdfResult Export(KimonTechoPdfRequest request)
    {
        // A null, empty or whitespace-only folder is rejected before anything is created on disk.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        // Does nothing if the folder already exists, so repeated exports into the same folder are
        // fine.
        Directory.CreateDirectory(request.OutputDirectory);

        // One context is shared by every page, so palette, brand, disclaimer and trial state stay
        // consistent across the whole planner.
        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        var c = request.Content;

        // Page order in the output is exactly the order of these calls.
        var doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, c);
            AddUsagePage(container, ctx, c);
            AddYearOverviewPage(container, ctx, c);
            // Months are rendered in list order; an empty list yields no month pages, only the
            // cover, guide, overview and memo pages.
            foreach (var m in c.Months) AddMonthPage(container, ctx, c, m);
            AddMemoPage(container, ctx);
        });

        // The name carries the year and a timestamp to the second, so two exports of the same year
        // in the same second would produce the same path.
        var fileName = PdfReportComponents.MakeSafeFileName($"年間開運手帳_{c.Year}年_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);
        // Size and page count are read from the generated file, so this must run after GeneratePdf
        // has written it.
        return new KimonTechoPdfResult(path, new FileInfo(path).Length, KimonToolPdf.CountPages(path), DateTimeOffset.Now, $"{c.Year}年の年間開運手帳を作成しました。");
    }

    // 表紙
    static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KimonTechoContent c)
    {
        // The cover shows the year, an optional customer name, the profile name and today's date.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "年間開運手帳", $"{c.Year}年　月ごとの吉方位と吉日　{ctx.Profile.BusinessName}");
                column.Item().PaddingTop(30).AlignCenter().Text($"{c.Year}").FontSize(52).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(4).AlignCenter().Text("年の手帳").FontSize(13).FontColor(p.SubInk);

                var who = string.IsNullOrWhiteSpace(c.CustomerName) ? "" : c.CustomerName + "　様";
                if (who.Length > 0)
                    column.Item().PaddingTop(36).AlignCenter().Text(who).FontSize(20).Bold().FontColor(p.Navy);

                column.Item().PaddingTop(30).AlignCenter().Width(220).LineHorizontal(0.8f).LineColor(p.Gold);

                column.Item().PaddingTop(16).AlignCenter().Text($"使用流派　{c.ProfileName}").FontSize(10).FontColor(p.SubInk);
                // The creation date is taken at render time, not from the content.
                column.Item().PaddingTop(4).AlignCenter().Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 扉：使い方
    static void AddUsagePage(IDocumentContainer container, PdfReportContext ctx, KimonTechoContent c)
    {
        // Static guide text only; the content parameter is not read on this page.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "この手帳の使い方", null);
                column.Item().PaddingTop(14).Text(
                    "この手帳は、1年間の「動きやすい方位」と「動きやすい日」を月ごとに一覧にしたものです。" +
                    "各月のページには、7つの目的（総合・求財・恋愛・交渉・健康・学業・旅行）ごとの吉方位と吉日、" +
                    "日ごとの日盤の局数と目的別スコアを記しています。")
                    .FontSize(10.5f).LineHeight(1.7f);
                column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("表記の見方").FontSize(11).SemiBold().FontColor(p.Navy);
                    box.Item().PaddingTop(6).Text("吉方位＝その月の全日の日盤で、方位別スコアの月平均が高い上位2方位（カッコ内は月平均）。").FontSize(9.8f).LineHeight(1.6f);
                    box.Item().PaddingTop(4).Text("吉日＝その月の日盤の8方位の採点合計が高い上位3日（目的別）。日表の「◎」は総合の吉日、「○」は他の目的の吉日です。").FontSize(9.8f).LineHeight(1.6f);
                    box.Item().PaddingTop(4).Text("日盤の表記「陽5」「陰7」は、遁（陽遁・陰遁）と局数です。").FontSize(9.8f).LineHeight(1.6f);
                    box.Item().PaddingTop(4).Text("月ページは暦の月（1日〜末日）で区切っています。奇門遁甲の局は節気（節入り）で切り替わるため、月の途中に節入りがある日は備考欄に節気名と時刻を記しました。節入りの前後で盤の性質が変わります。").FontSize(9.8f).LineHeight(1.6f);
                });
                column.Item().PaddingTop(14).Text(
                    "数値は八門・九星・八神・格局の吉凶と目的別の用神を合算した本ソフトの指標で、行動の向きを選ぶ際の目安です。" +
                    "日盤のスコアは8方位の採点を合計するため、凶の方位も含めて全体に負の値が多くなります。月の中での高い日・低い日の相対比較としてご覧ください。" +
                    "年家・月家・日家の盤は含みません（時家転盤の日盤のみ）。各月ページ下段のメモ欄にご自由にお書きください。")
                    .FontSize(9.8f).FontColor(p.SubInk).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 年トップ：年間概観
    static void AddYearOverviewPage(IDocumentContainer container, PdfReportContext ctx, KimonTechoContent c)
    {
        // One table row per month, followed by every solar-term entry of the year joined into a
        // single paragraph.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{c.Year}年の年間概観", "月ごとの総合・求財・恋愛の吉方位と、月初の節気・年間の節入り");
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(34);
                        cols.ConstantColumn(54);
                        cols.RelativeColumn(1.4f);
                        cols.RelativeColumn(1.4f);
                        cols.RelativeColumn(1.4f);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "月", true, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "月初の節気", true, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "総合の吉方位", false, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "求財の吉方位", false, 8.6f);
                        KimonToolPdf.Header(h.Cell(), p, "恋愛の吉方位", false, 8.6f);
                    });
                    for (int i = 0; i < c.Months.Count; i++)
                    {
                        var m = c.Months[i];
                        // Rows alternate backgrounds: index 0 is white, index 1 Washi, index 2
                        // white, and so on.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        KimonToolPdf.Body(table.Cell(), p, bg, $"{m.Month}月", 9.4f, true, true, p.Navy, 4f);
                        KimonToolPdf.Body(table.Cell(), p, bg, m.StartTerm, 9.0f, true, false, null, 4f);
                        // Columns assume Purposes holds at least three entries in the order
                        // matching the headers (総合, 求財, 恋愛); with fewer, the indexer fails.
                        KimonToolPdf.Body(table.Cell(), p, bg, string.Join("　", m.Purposes[0].BestDirections), 8.6f, false, false, null, 4f);
                        KimonToolPdf.Body(table.Cell(), p, bg, string.Join("　", m.Purposes[1].BestDirections), 8.6f, false, false, null, 4f);
                        KimonToolPdf.Body(table.Cell(), p, bg, string.Join("　", m.Purposes[2].BestDirections), 8.6f, false, false, null, 4f);
                    }
                });
                column.Item().PaddingTop(14).Text("年間の節入り").FontSize(11).SemiBold().FontColor(p.Navy);
                // Boundaries are flattened in month order; if no month has any, the paragraph
                // below renders empty.
                var boundaries = c.Months.SelectMany(m => m.TermBoundaries).ToList();
                column.Item().PaddingTop(4).Text(string.Join("　／　", boundaries)).FontSize(9.0f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 月ページ
    static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx, KimonTechoContent c, KimonTechoMonth m)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // With no term entries in the month, the subheading says so explicitly instead of
                // showing an empty list.
                var sub = m.TermBoundaries.Count == 0
                    ? "月初の節気：" + m.StartTerm + "（この月に節入りなし）"
                    : "月初の節気：" + m.StartTerm + "　月内の節入り：" + string.Join("、", m.TermBoundaries);
                PdfReportComponents.AddHeading(column, ctx, $"{c.Year}年{m.Month}月", sub);

                // 目的別サマリ
                column.Item().PaddingTop(6).DefaultTextStyle(x => x.LineHeight(1.15f)).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(36);
                        cols.RelativeColumn(1.1f);
                        cols.RelativeColumn(2.2f);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "目的", true, 8);
                        KimonToolPdf.Header(h.Cell(), p, "吉方位（月平均）", false, 8);
                        KimonToolPdf.Header(h.Cell(), p, "吉日（日盤スコア）", false, 8);
                    });
                    // One summary row per purpose, listing its best directions and best days.
                    for (int i = 0; i < m.Purposes.Count; i++)
                    {
                        var ps = m.Purposes[i];
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        KimonToolPdf.Body(table.Cell(), p, bg, ps.PurposeLabel, 8.6f, true, true, p.Navy, 2.4f);
                        KimonToolPdf.Body(table.Cell(), p, bg, string.Join("　", ps.BestDirections), 8.2f, false, false, null, 2.4f);
                        // Each best day renders as month/day(weekday)score, e.g. 3 May, "水", score
                        // 12 becomes "5/3(水)12".
                        KimonToolPdf.Body(table.Cell(), p, bg, string.Join("　", ps.BestDays.Select(d => $"{d.Date.Month}/{d.Date.Day}({d.Weekday}){d.Score}")), 8.2f, false, false, null, 2.4f);
                    }
                });

                // 日付表
                column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.1f)).Table(table =>
                {
                    // Column count is 3 + PurposeLabels.Count + 2; with seven labels that is
                    // twelve columns.
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(22);
                        cols.ConstantColumn(18);
                        cols.ConstantColumn(32);
                        // One score column per purpose label; each day's Scores must have exactly
                        // this many entries, because table cells fill left to right and any
                        // mismatch shifts the mark and note cells into the wrong columns.
                        for (int i = 0; i < c.PurposeLabels.Count; i++) cols.ConstantColumn(28);
                        cols.ConstantColumn(18);
                        cols.RelativeColumn(1);
                    });
                    table.Header(h =>
                    {
                        KimonToolPdf.Header(h.Cell(), p, "日", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "曜", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "日盤", true, 7.6f);
                        foreach (var label in c.PurposeLabels) KimonToolPdf.Header(h.Cell(), p, label, true, 7.4f);
                        KimonToolPdf.Header(h.Cell(), p, "印", true, 7.6f);
                        KimonToolPdf.Header(h.Cell(), p, "備考（吉日の目的・節入り）", false, 7.6f);
                    });
                    for (int i = 0; i < m.Days.Count; i++)
                    {
                        var d = m.Days[i];
                        // Background priority is ◎ first, then Sunday, then Saturday, then
                        // alternating rows, so a Sunday marked ◎ gets the ◎ color.
                        var bg = d.Mark == "◎" ? "#FBF3DC" : d.Weekday == "日" ? "#FBEFEF" : d.Weekday == "土" ? "#EEF3FA" : (i % 2 == 1 ? p.Washi : "#FFFFFF");
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Date.Day.ToString(CultureInfo.InvariantCulture), 7.8f, true, true, null, 1.7f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Weekday, 7.6f, true, false, null, 1.7f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.DunJu, 7.8f, true, false, p.Navy, 1.7f);
                        // Scores are written through Num, and negative values are tinted Enji
                        // while zero and positive values keep the default color.
                        foreach (var s in d.Scores)
                            KimonToolPdf.Body(table.Cell(), p, bg, KimonToolPdf.Num(s), 7.6f, true, false, s < 0 ? p.Enji : null, 1.7f);
                        KimonToolPdf.Body(table.Cell(), p, bg, d.Mark, 8.4f, true, true, p.Gold, 1.7f);
                        // Joins the good-for purposes and the term note with "／" when both are
                        // present, uses whichever one is non-empty otherwise, and gives an empty
                        // string when both are empty; both fields must be non-null.
                        var note = d.GoodFor.Length > 0 && d.TermNote.Length > 0 ? d.GoodFor + "／" + d.TermNote : d.GoodFor.Length > 0 ? d.GoodFor : d.TermNote;
                        // The note turns Enji whenever it contains a term entry, even when
                        // purposes are shown alongside it.
                        KimonToolPdf.Body(table.Cell(), p, bg, note, 7.0f, false, false, d.TermNote.Length > 0 ? p.Enji : null, 1.7f);
                    }
                });

                column.Item().PaddingTop(8).Text("メモ").FontSize(9.5f).SemiBold().FontColor(p.Navy);
                // An empty text inside a fixed-height bordered box leaves a blank writing area on
                // every month page.
                column.Item().PaddingTop(3).Border(1).BorderColor(p.Line).Height(44).Padding(5).Text("").FontSize(9.0f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 巻末メモ
    static void AddMemoPage(IDocumentContainer container, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "巻末メモ", null);
                // Same empty-box technique as the month memo, but taller to fill most of the
                // closing page.
                column.Item().PaddingTop(10).Border(1).BorderColor(p.Line).Height(360).Padding(10).Text("").FontSize(10);
                column.Item().PaddingTop(16).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer is followed, on a new line, by a fixed notice asking
                // readers not to copy or republish the contents.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
