// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text;
using FortuneKit.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>鑑定書の共通部品（ページ設定・フッター・見出し・表の行・表紙・本文・結び）。</summary>
public static class PdfReportComponents
{
    public sealed record ClassicCoverContent(string Title, string Subtitle, string Emblem, string Section, string Note);

    private const string InvalidFileNameChars = "\\/:*?\"<>|";

    /// <summary>Windows でも使えないファイル名文字と制御文字を「_」に置き換える（拡張子はそのまま）。</summary>
    public static string MakeSafeFileName(string fileName)
    {
        var sb = new StringBuilder(fileName.Length);
        foreach (var ch in fileName)
            sb.Append(char.IsControl(ch) || InvalidFileNameChars.Contains(ch) ? '_' : ch);
        return sb.ToString();
    }

    /// <summary>A4 縦・余白・既定の書体と本文色。体験版ではページ中央に透かしを重ねる。</summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext ctx)
    {
        page.Size(PageSizes.A4);
        page.MarginHorizontal(42);
        page.MarginVertical(36);
        page.DefaultTextStyle(x => x.FontFamily(ctx.FontName).FontSize(10).FontColor(ctx.Palette.Ink));
        if (ctx.IsTrial)
        {
            page.Foreground().AlignCenter().AlignMiddle().Text(ctx.TrialWatermarkText.Trim())
                .FontSize(34).Bold().FontColor("#33" + ctx.Palette.Enji.TrimStart('#'));
        }
    }

    /// <summary>屋号と頁番号。体験版では帯を添える。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Footer().PaddingTop(6).Column(column =>
        {
            column.Item().LineHorizontal(0.5f).LineColor(p.Line);
            column.Item().PaddingTop(3).Row(row =>
            {
                row.RelativeItem().Text(Brand(ctx.Profile)).FontSize(7.5f).FontColor(p.SubInk);
                if (ctx.IsTrial)
                {
                    row.AutoItem().Background(p.Enji).PaddingHorizontal(6).Text(ctx.TrialSampleBandText).FontSize(7.5f).SemiBold().FontColor(Colors.White);
                    row.ConstantItem(10);
                }
                row.AutoItem().DefaultTextStyle(x => x.FontSize(7.5f).FontColor(p.SubInk)).Text(t =>
                {
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
            });
        });
    }

    public static void AddHeading(ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
    {
        var p = ctx.Palette;
        column.Item().Text(title).FontSize(17).Bold().FontColor(p.Navy);
        if (!string.IsNullOrWhiteSpace(subtitle))
            column.Item().PaddingTop(2).Text(subtitle).FontSize(9.5f).FontColor(p.SubInk);
        column.Item().PaddingTop(5).LineHorizontal(1.2f).LineColor(p.Gold);
    }

    /// <summary>2 列の表に、見出しセル（和紙色）と値セルを 1 行ぶん加える。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        var p = ctx.Palette;
        table.Cell().Background(p.Washi).BorderBottom(0.6f).BorderColor(p.Line).Padding(5).Text(key).FontSize(9.5f).SemiBold().FontColor(p.Navy);
        table.Cell().BorderBottom(0.6f).BorderColor(p.Line).Padding(5).Text(value).FontSize(9.5f).FontColor(p.Ink);
    }

    public static void SectionHeading(IContainer container, PdfReportContext ctx, string heading)
    {
        var p = ctx.Palette;
        container.Row(row =>
        {
            row.ConstantItem(4).Background(p.Gold);
            row.ConstantItem(7);
            row.RelativeItem().Text(heading).FontSize(12).SemiBold().FontColor(p.Navy);
        });
    }

    /// <summary>
    /// 鑑定本文を【見出し】で始まる行ごとに区切り、出てきた順に（見出し, 本文）を返す。見出しは括弧を外した文字列で、
    /// 】の後ろに続く文字は本文の先頭になる。最初の見出しより前の文章は見出し "" の節になる。
    /// </summary>
    public static IReadOnlyList<(string Heading, string Body)> SplitReadingTextOrdered(string readingText)
    {
        var sections = new List<(string, string)>();
        var heading = "";
        var body = new StringBuilder();
        void Flush()
        {
            var text = body.ToString().Trim();
            if (heading.Length > 0 || text.Length > 0) sections.Add((heading, text));
            body.Clear();
        }
        foreach (var line in (readingText ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            var close = line.IndexOf('】');
            if (line.StartsWith('【') && close > 0)
            {
                Flush();
                heading = line[1..close].Trim();
                body.Append(line[(close + 1)..].Trim()).Append('\n');
                continue;
            }
            body.Append(line).Append('\n');
        }
        Flush();
        return sections;
    }

    /// <summary>指定グループの行を「区分・項目・結果・補足」の表にしたページ。該当が無ければその旨の 1 行を置く。</summary>
    public static void AddGroupTablePage(IDocumentContainer container, PdfReportContext ctx, string title, string subtitle,
        IReadOnlyList<ReadingLineDto> lines, IReadOnlyList<string> groups)
    {
        var p = ctx.Palette;
        var rows = lines.Where(l => groups.Contains(l.Group)).ToList();
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(78);
                        c.ConstantColumn(112);
                        c.RelativeColumn(1.2f);
                        c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var text in new[] { "区分", "項目", "結果", "補足" })
                            header.Cell().Background(p.Navy).Padding(4).Text(text).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                    });
                    if (rows.Count == 0)
                    {
                        table.Cell().ColumnSpan(4).BorderBottom(0.6f).BorderColor(p.Line).Padding(6).Text("該当データなし").FontSize(9.5f).FontColor(p.SubInk);
                        return;
                    }
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var background = ctx.PremiumInnerPages && i % 2 == 1 ? p.Washi : "#FFFFFF";
                        var r = rows[i];
                        IContainer Cell() => table.Cell().Background(background).BorderBottom(0.6f).BorderColor(p.Line).Padding(4);
                        Cell().Text(r.Group).FontSize(9).FontColor(p.SubInk);
                        Cell().Text(r.Label).FontSize(9.5f).SemiBold();
                        Cell().Text(r.Value).FontSize(9.5f).LineHeight(1.4f);
                        Cell().Text(r.Note).FontSize(8.8f).LineHeight(1.4f).FontColor(p.SubInk);
                    }
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>鑑定本文を見出しごとに流し込むページ。onlyHeadings があれば、見出しがそのどれかで始まるか含む節だけ。該当が無ければ何も出さない。</summary>
    public static void AddReadingNarrativePages(IDocumentContainer container, PdfReportContext ctx, string readingText,
        string title, string subtitle, IReadOnlyList<string>? onlyHeadings = null)
    {
        var sections = SplitReadingTextOrdered(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => onlyHeadings is null || onlyHeadings.Any(k => Matches(s.Heading, k)))
            .ToList();
        if (sections.Count == 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                foreach (var (heading, body) in sections)
                {
                    if (heading.Length > 0)
                        column.Item().PaddingTop(12).Element(e => SectionHeading(e, ctx, heading));
                    column.Item().PaddingTop(5).Text(body).FontSize(10.2f).LineHeight(1.65f).FontColor(p.Ink);
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>結びのページ：指定見出しの節の本文、免責事項、鑑定者の情報。</summary>
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string readingText, string summaryHeading)
    {
        var p = ctx.Palette;
        var summary = SplitReadingTextOrdered(readingText).FirstOrDefault(s => Matches(s.Heading, summaryHeading) && !string.IsNullOrWhiteSpace(s.Body));
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "結びに", summary.Body is null ? null : summaryHeading);
                if (summary.Body is not null)
                    column.Item().PaddingTop(12).Text(summary.Body).FontSize(10.5f).LineHeight(1.65f).FontColor(p.Ink);
                column.Item().PaddingTop(20).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer).FontSize(9.5f).LineHeight(1.6f);
                column.Item().PaddingTop(24).ShowEntire().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text(Brand(ctx.Profile)).FontSize(12).SemiBold().FontColor(p.Navy);
                    if (!string.IsNullOrWhiteSpace(ctx.Profile.HeaderLine))
                        box.Item().PaddingTop(3).Text(ctx.Profile.HeaderLine).FontSize(9.5f).FontColor(p.SubInk);
                    box.Item().PaddingTop(3).Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(9.5f).FontColor(p.SubInk);
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>表紙：題・副題・紋・区分・お客様名・鑑定の条件・注記。体験版では帯を付ける。</summary>
    public static void AddClassicCoverPage(IDocumentContainer container, PdfReportContext ctx, string customerName, string theme,
        string ruleSetName, ClassicCoverContent content)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.PageColor(ctx.Design.PageBackground);
            page.Content().PaddingTop(40).Column(column =>
            {
                if (!string.IsNullOrWhiteSpace(ctx.Design.CoverOrnament))
                    column.Item().AlignCenter().Text(ctx.Design.CoverOrnament).FontSize(12).FontColor(p.Gold);
                column.Item().PaddingTop(10).AlignCenter().Text(content.Title).FontSize(26).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(8).AlignCenter().Text(content.Subtitle).FontSize(11).FontColor(p.SubInk);
                column.Item().PaddingTop(36).AlignCenter().Width(120).Height(120).Border(2).BorderColor(p.Gold)
                    .AlignCenter().AlignMiddle().Text(content.Emblem).FontSize(64).FontColor(p.Navy);
                column.Item().PaddingTop(30).AlignCenter().Text(content.Section).FontSize(14).SemiBold().FontColor(p.Enji);
                var name = customerName.TrimEnd().EndsWith('様') ? customerName : customerName + "　様";
                column.Item().PaddingTop(22).AlignCenter().Text(name).FontSize(22).SemiBold().FontColor(p.Ink);
                column.Item().PaddingTop(26).PaddingHorizontal(70).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(110);
                        c.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "鑑定テーマ", theme);
                    AddKeyValueRow(table, ctx, "流派・計算条件", ruleSetName);
                    AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                    AddKeyValueRow(table, ctx, "鑑定", Brand(ctx.Profile));
                });
                column.Item().PaddingTop(24).AlignCenter().Text(content.Note).FontSize(9).FontColor(p.SubInk);
                if (ctx.IsTrial)
                {
                    column.Item().PaddingTop(20).Background(p.Enji).Padding(6).AlignCenter()
                        .Text(ctx.TrialSampleBandText).FontSize(13).Bold().FontColor(Colors.White);
                }
            });
        });
    }

    private static bool Matches(string heading, string key) => heading.Contains(key, StringComparison.Ordinal);

    private static string Brand(PractitionerProfile profile) =>
        string.IsNullOrWhiteSpace(profile.ProfessionalName) ? profile.BusinessName : $"{profile.BusinessName}　{profile.ProfessionalName}";
}
