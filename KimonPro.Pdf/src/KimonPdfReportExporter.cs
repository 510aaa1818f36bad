/*
 * Turns a finished Qimen reading or compatibility result into a paged QuestPDF document, written
 * either to one PDF file or to one PNG image per page. Both entry points validate the request,
 * register the bundled font family and build a PdfReportContext, then let BuildDocument pick the
 * page sequence for the report kind. Each report is assembled from small page builders that read
 * the request's Reading or Compatibility document and the optional SVG figures in ChartSvgs. Slot
 * 0 holds the result chart, slot 1 the eight-direction score figure and slot 2 the date-selection
 * figure. Validate must run first, because every builder dereferences its source document with the
 * null-forgiving operator.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

/// <summary>
/// 奇門遁甲PDF鑑定書エンジン。要約版・標準版・方位択日鑑定書・相性鑑定書の4種を生成する。
/// 表紙・本文・図版・用語解説・奥付の流れは FortuneKit.Pdf 共通部品（<see cref="PdfReportComponents"/>）で統一し、
/// 奇門遁甲固有の情報のみをここに置く。
/// </summary>
public sealed class KimonPdfReportExporter
{
    /// <summary>
    /// The three weights of one mincho face are registered under the single family name FontName.
    /// Text styled with that family can then resolve to the medium, semi-bold or bold file. The
    /// file names must match files present in the resources/fonts folder next to the application
    /// binaries.
    /// </summary>
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };

    /// <summary>
    /// This is the family name passed both to PdfFonts.EnsureRegistered and to PdfReportContext.
    /// The registered fonts and the text styling are tied together only through this string, so
    /// both uses must stay identical.
    /// </summary>
    private const string FontName = "KimonMincho";
    /// <summary>
    /// This string is printed verbatim in the colophon's engine-version row and appears nowhere
    /// else in the output.
    /// </summary>
    private const string EngineVersion = "KimonPro Engine v1.0（Wave2b）";

    // ═════════ 出力入口 ═════════
    public Task<ReportExportResultDto> ExportAsync(KimonPdfExportRequest request, CancellationToken cancellationToken = default)
    {
        // Validation runs before any directory, font or file work, so a malformed request fails
        // without touching the file system.
        Validate(request);
        // The token is checked only here, once, before font registration and layout begin.
        cancellationToken.ThrowIfCancellationRequested();
        // CreateDirectory does nothing if the folder already exists, so repeated exports into one
        // folder need no existence check.
        Directory.CreateDirectory(request.OutputDirectory);

        string kindLabel = LabelOf(request.Kind);
        string fileName = PdfReportComponents.MakeSafeFileName($"{SafeFileNamePart(request.DisplayName)}_{DateTime.Now:yyyyMMdd_HHmmss}_{kindLabel}.pdf");
        string filePath = Path.Combine(request.OutputDirectory, fileName);
        // Fonts are registered on every export, before BuildDocument runs. The page builders style
        // text with FontName, so registration must come first.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // The context carries the profile, the trial flag, the font family, the resolved design
        // theme and two trial-marking strings. Every page builder reads this single context for
        // palette, fonts and trial marking.
        var ctx = new PdfReportContext(request.Profile, request.IsTrial, FontName, KimonPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版\u3000SAMPLE", "【体験版・SAMPLE】 ");
        Document document = BuildDocument(request, ctx);
        // GeneratePdf lays out and writes the whole document at once. The file exists only after
        // this call returns.
        document.GeneratePdf(filePath);

        // The size reported in the result is read back from the written file, not estimated from
        // the document.
        var info = new FileInfo(filePath);
        // The method works synchronously and wraps its result in a completed task. Callers
        // awaiting it gain no asynchrony from the call itself.
        return Task.FromResult(new ReportExportResultDto(filePath, info.Length, DateTimeOffset.Now, $"{kindLabel}（PDF）を作成しました。"));
    }

    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(KimonPdfExportRequest request, CancellationToken cancellationToken = default)
    {
        // Image rendering writes no file, so OutputDirectory is not required here. SubjectKey,
        // DisplayName and the kind-specific document are still enforced.
        Validate(request, requireOutputDirectory: false);
        cancellationToken.ThrowIfCancellationRequested();
        // The font and context setup mirrors ExportAsync, so a preview image and the exported PDF
        // use the same fonts, theme and trial marking.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        var ctx = new PdfReportContext(request.Profile, request.IsTrial, FontName, KimonPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版\u3000SAMPLE", "【体験版・SAMPLE】 ");
        Document document = BuildDocument(request, ctx);
        // At 150 DPI each PDF point becomes about 2.08 pixels, so a 72-point-wide area renders
        // roughly 150 pixels wide. PNG output keeps the text lossless.
        var settings = new ImageGenerationSettings { RasterDpi = 150, ImageFormat = ImageFormat.Png, ImageCompressionQuality = ImageCompressionQuality.High };
        // ToList forces every page to render now. The result holds one PNG byte array per page, in
        // page order.
        IReadOnlyList<byte[]> pages = document.GenerateImages(settings).ToList();
        return Task.FromResult(pages);
    }

    /// <summary>
    /// The kind decides which source document must be present. Compatibility needs Compatibility,
    /// and every other kind, including unrecognised enum values that fall to the standard report,
    /// needs Reading. The other document may be null.
    /// </summary>
    private static void Validate(KimonPdfExportRequest request, bool requireOutputDirectory = true)
    {
        // Whitespace-only values count as missing, so "  " fails the same way as null or an empty
        // string.
        if (string.IsNullOrWhiteSpace(request.SubjectKey)) throw new ArgumentException("SubjectKey is required (person-mixup guard).", nameof(request));
        if (string.IsNullOrWhiteSpace(request.DisplayName)) throw new ArgumentException("DisplayName is required.", nameof(request));
        if (requireOutputDirectory && string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("OutputDirectory is required.", nameof(request));
        if (request.Kind == KimonPdfReportKind.Compatibility)
        {
            if (request.Compatibility is null) throw new ArgumentException("Compatibility document is required for Compatibility kind.", nameof(request));
        }
        else if (request.Reading is null)
        {
            throw new ArgumentException($"Reading document is required for {request.Kind} kind.", nameof(request));
        }
    }

    /// <summary>
    /// The default arm covers the standard report and any unlisted kind. BuildDocument uses the
    /// same fallback, so the label and the page layout stay consistent for unknown values.
    /// </summary>
    private static string LabelOf(KimonPdfReportKind kind) => kind switch
    {
        KimonPdfReportKind.Summary => "要約版鑑定書",
        KimonPdfReportKind.Houi => "方位択日鑑定書",
        KimonPdfReportKind.Compatibility => "相性鑑定書",
        _ => "標準版鑑定書"
    };

    /// <summary>
    /// Every full-width space, ASCII space and honorific 様 character is removed, wherever it sits
    /// in the name. Both ampersand forms become underscores, so "田中＆鈴木" becomes "田中_鈴木".
    /// </summary>
    private static string SafeFileNamePart(string displayName)
        => displayName.Replace("\u3000", "").Replace(" ", "").Replace("様", "").Replace("＆", "_").Replace("&", "_");

    // ═════════ ドキュメント構築分岐 ═════════
    private static Document BuildDocument(KimonPdfExportRequest request, PdfReportContext ctx) => request.Kind switch
    {
        KimonPdfReportKind.Summary => BuildSummary(request, ctx),
        KimonPdfReportKind.Houi => BuildHoui(request, ctx),
        KimonPdfReportKind.Compatibility => BuildCompatibility(request, ctx),
        _ => BuildStandard(request, ctx)
    };

    // ═════════ 奇門遁甲固有ラベル ═════════
    private static string DunLabel(Dun dun) => dun == Dun.Yang ? "陽遁" : "陰遁";
    /// <summary>
    /// Any value other than Upper or Middle prints as the lower yuan label.
    /// </summary>
    private static string YuanLabel(Yuan yuan) => yuan switch
    {
        Yuan.Upper => "上元",
        Yuan.Middle => "中元",
        _ => "下元"
    };
    /// <summary>
    /// Every BanKind other than Toki prints as the day-chart label.
    /// </summary>
    internal static string KindLabel(BanKind kind) => kind == BanKind.Toki ? "時盤" : "日盤";
    /// <summary>
    /// Known profile IDs map to readable names. Any other ID is printed as it stands, so a new
    /// profile ID shows its raw identifier until an arm is added here.
    /// </summary>
    private static string ProfileDisplayNameOf(string profileId) => profileId switch
    {
        "JP_STANDARD_JIKA_TENBAN" => "日本標準（時家転盤・拆補法）",
        "USER_DEFINED" => "ユーザー定義",
        _ => profileId
    };
    private static string WithHonorific(string name) => name.TrimEnd().EndsWith('様') ? name : name + "　様";

    /// <summary>要約版・テーマ要約の判定色（大吉/吉=Navy、凶/大凶=Enji、それ以外=Gold）。</summary>
    private static string LevelColor(string level, PdfPalette p) => level switch
    {
        "大吉" or "吉" => p.Navy,
        "凶" or "大凶" => p.Enji,
        _ => p.Gold
    };

    /// <summary>方位ナビ等の3段階判定色（吉=Navy、凶=Enji、それ以外=SubInk）。</summary>
    private static string LevelColorFor3(string level, PdfPalette p) => level switch
    {
        "吉" => p.Navy,
        "凶" => p.Enji,
        _ => p.SubInk
    };

    /// <summary>
    /// Badges are returned in a fixed order regardless of which flags are set. With only monpaku
    /// and kubo set, the result is ["門迫", "空亡宮"]. An empty list tells the palace page to omit the
    /// note line.
    /// </summary>
    private static List<string> BuildFlagBadges(bool monpaku, bool gekikei, bool nyubo, bool kubo)
    {
        var list = new List<string>();
        if (monpaku) list.Add("門迫");
        if (gekikei) list.Add("六儀撃刑");
        if (nyubo) list.Add("三奇入墓");
        if (kubo) list.Add("空亡宮");
        return list;
    }

    // ═════════ 共通ページ骨組み ═════════
    private static void ConfigureContentPage(PageDescriptor page, PdfReportContext ctx, string displayName)
    {
        // The shared page setup runs first. The header set up below then sits on top of whatever
        // margins and background it establishes.
        PdfReportComponents.ConfigurePage(page, ctx);
        page.Header().PaddingBottom(6).Row(row =>
        {
            // The header repeats on every content page, showing the honorific name on the left and
            // the creation date on the right.
            row.RelativeItem().Text(WithHonorific(displayName) + "　の鑑定書").FontSize(8.3f).FontColor(ctx.Palette.SubInk);
            // The creation date is taken from the local clock each time a page is configured.
            row.RelativeItem().AlignRight().Text($"作成 {DateTime.Now:yyyy/MM/dd}").FontSize(8.3f).FontColor(ctx.Palette.SubInk);
        });
    }

    /// <summary>奇門遁甲用の表紙ページ。</summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, string displayName, string ruleSetName, string subtitle)
        => PdfReportComponents.AddClassicCoverPage(container, ctx, displayName, "奇門遁甲鑑定", ruleSetName,
            new PdfReportComponents.ClassicCoverContent("奇　門　遁　甲　鑑　定　書", "―　時と方位が織りなす、いまを活かす一手　―", "遁", subtitle,
                "本書は奇門遁甲に基づく鑑定の参考資料です。"));

    // ═════════ 標準版 ═════════
    private static Document BuildStandard(KimonPdfExportRequest request, PdfReportContext ctx)
    {
        // Validate has already guaranteed that Reading is non-null for this kind.
        KimonReadingDocument document = request.Reading!;
        return Document.Create(container =>
        {
            // The standard report runs cover, overview without chart, chart page, one page per
            // palace, global patterns, themes, direction summary, glossary and colophon. Each
            // builder adds its own pages in call order, so this sequence is the page order.
            AddCoverPage(container, ctx, request.DisplayName, document.ProfileDisplayName, "標準版　総合鑑定");
            // includeChart is false here because the standard report gives the chart its own page
            // on the next line.
            AddOverviewPage(container, request, ctx, includeChart: false);
            // AddChartPage adds no page when slot 0 holds no SVG. In that case the palace pages
            // follow the overview directly.
            AddChartPage(container, request, ctx, "遁甲盤（結果盤）", "九宮の配置と値符・値使の落宮");
            AddPalacePages(container, request, ctx);
            AddGlobalKakkyokuPage(container, request, ctx);
            AddThemeSectionsPage(container, request, ctx);
            AddHoiNavOverviewPage(container, request, ctx);
            AddGlossaryPage(container, request, ctx);
            AddColophonPage(container, request, ctx);
        });
    }

    private static void AddOverviewPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx, bool includeChart)
    {
        // The overview reads both the summary fields and the raw chart. The pillars, void branches
        // and horse star come from the chart, and the rest comes from the overview section.
        KimonReadingDocument document = request.Reading!;
        KimonOverviewSection overview = document.Overview;
        KimonChart chart = document.Chart;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "盤の概要", "作盤条件と値符・値使・特記事項");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(130); columns.RelativeColumn(); });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", WithHonorific(request.DisplayName));
                    // The moment is printed with a JST label as stored in MomentJst. The chart
                    // kind label is added in brackets.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定日時", $"{overview.MomentJst:yyyy年M月d日 HH:mm}（{KindLabel(overview.Kind)}・JST）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", document.ProfileDisplayName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "節気", overview.SolarTermName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "局・元", $"{DunLabel(overview.Dun)}{overview.JuNumber}局・{YuanLabel(overview.Yuan)}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "四柱", $"年柱={KanjiText.ToKanji(chart.Pillars.Year)}　月柱={KanjiText.ToKanji(chart.Pillars.Month)}　日柱={KanjiText.ToKanji(chart.Pillars.Day)}　時柱={KanjiText.ToKanji(chart.Pillars.Hour)}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "符頭・旬首の儀", overview.FuTouKanji + "　／　" + overview.XunshuGiKanji);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "値符", overview.ZhiFuText);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "値使", overview.ZhiShiText);
                    // All void-branch entries are converted to kanji and joined with a middle dot,
                    // followed by the horse star. An empty KongWang list leaves nothing after the
                    // equals sign.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "空亡・駅馬", "空亡＝" + string.Join("・", chart.KongWang.Select(b => KanjiText.ToKanji(b))) + "　駅馬＝" + KanjiText.ToKanji(chart.MaStar));
                    // This creation date uses the local clock at build time, separately from the
                    // reading moment shown above.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(18).Text("特記事項").FontSize(11).SemiBold().FontColor(p.Navy);
                // An empty flag list prints a "none applicable" line, so the section heading never
                // stands alone.
                if (overview.SpecialFlagTexts.Count == 0)
                {
                    column.Item().PaddingTop(6).Text("この盤に該当する特記事項はありません。").FontSize(10).FontColor(p.SubInk);
                }
                else
                {
                    foreach (string text in overview.SpecialFlagTexts)
                    {
                        column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text(text).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                    }
                }
                column.Item().PaddingTop(18).Text("奇門遁甲は、生まれ持った命ではなく「いま」の時と方位を読む運命学です。局・元・値符・値使を基準に、9つの宮に配された星・門・神の組み合わせから、その時々の吉凶の傾向を読み解きます。").FontSize(10).FontColor(p.Ink).LineHeight(1.6f);
                var svgs = request.ChartSvgs;
                // The chart is embedded only when the caller asks for it and slot 0 holds
                // non-blank SVG text. Otherwise the page ends with the explanatory paragraph.
                if (includeChart && svgs is { Count: > 0 } && !string.IsNullOrWhiteSpace(svgs[0]))
                {
                    // ShowEntire keeps the chart caption and figure together. If they do not fit
                    // in the space left on this page, QuestPDF moves the whole block to the next
                    // page instead of splitting it.
                    column.Item().PaddingTop(18).ShowEntire().Column(inner =>
                    {
                        inner.Item().Text("遁甲盤（結果盤）").FontSize(11).SemiBold().FontColor(p.Navy);
                        inner.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                            .AlignCenter().Width(360)
                            .Svg(svgs[0]);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddChartPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx, string heading, string subtitle)
    {
        var svgs = request.ChartSvgs;
        // Without a usable SVG in slot 0, no page is added at all. Report builders calling this
        // must not assume a fixed page count.
        if (svgs is not { Count: > 0 } || string.IsNullOrWhiteSpace(svgs[0])) return;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, heading, subtitle);
                // The figure is scaled to a 420-point width and centred, slightly larger than the
                // 360-point embeds on the overview and compatibility pages.
                column.Item().PaddingTop(10).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .AlignCenter().Width(420)
                    .Svg(svgs[0]);
                column.Item().PaddingTop(10).Text("※ 図は九宮（洛書の並び）に沿って、天盤・地盤の干、九星、八門、八神を配置したものです。").FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>各宮の解説ページ（1宮／1ページ）。九星・八門・八神・天盤干／地盤干、十干剋応、成立している格局、特記、宮の読みを掲載する。</summary>
    private static void AddPalacePages(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        // Each palace section yields exactly one page, in list order. Nine sections give nine
        // pages headed 1/9 to 9/9.
        var palaces = document.Palaces;
        for (int index = 0; index < palaces.Count; index++)
        {
            KimonPalaceSection section = palaces[index];
            container.Page(page =>
            {
                ConfigureContentPage(page, ctx, request.DisplayName);
                page.Content().Column(column =>
                {
                    // The index is read while the page is being described, giving a running "n of
                    // total" counter in the heading.
                    PdfReportComponents.AddHeading(column, ctx, $"宮別の読み　（{index + 1}／{palaces.Count}）", section.PalaceNameKanji + "（" + section.DirectionName + "）");
                    column.Item().PaddingTop(10).Table(table =>
                    {
                        // Four columns hold two label and value pairs per row, so the eight cells
                        // below lay out as two rows: star with door, then deity with heaven and
                        // earth stems.
                        table.ColumnsDefinition(columns => { columns.ConstantColumn(90); columns.RelativeColumn(); columns.ConstantColumn(90); columns.RelativeColumn(); });
                        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("九星").FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(6).Text(section.StarName).FontSize(9.8f);
                        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("八門").FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(6).Text(section.DoorName).FontSize(9.8f);
                        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("八神").FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(6).Text(section.DeityName).FontSize(9.8f);
                        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("天盤干／地盤干").FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(6).Text(section.HeavenStemKanji + "／" + section.EarthStemKanji).FontSize(9.8f);
                    });
                    // The stem-interaction block appears only when a name is present. The meaning
                    // is printed on the line after the name inside the same box.
                    if (section.JikkanKokuoName is not null)
                    {
                        column.Item().PaddingTop(14).Text("十干剋応").FontSize(11).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text(section.JikkanKokuoName + "\n" + section.JikkanKokuoMeaning).FontSize(9.8f).LineHeight(1.6f).FontColor(p.Ink);
                    }
                    if (section.Kakkyoku.Count > 0)
                    {
                        column.Item().PaddingTop(14).Text("成立している格局").FontSize(11).SemiBold().FontColor(p.Navy);
                        foreach (KimonKakkyokuText kakkyoku in section.Kakkyoku)
                        {
                            column.Item().PaddingTop(5).Row(row =>
                            {
                                row.ConstantItem(110).Text(kakkyoku.Name + "（" + kakkyoku.Kind + "）").FontSize(9.5f).SemiBold().FontColor(p.Enji);
                                row.RelativeItem().Text(kakkyoku.Meaning).FontSize(9.3f).LineHeight(1.5f).FontColor(p.Ink);
                            });
                        }
                    }
                    var flags = BuildFlagBadges(section.IsMonpaku, section.IsGekikei, section.IsNyubo, section.IsKuBo);
                    // The note line is printed only when at least one flag is set, with the badges
                    // separated by full-width spaces.
                    if (flags.Count > 0)
                    {
                        column.Item().PaddingTop(12).Text("特記：" + string.Join("　", flags)).FontSize(9.3f).FontColor(p.Enji);
                    }
                    column.Item().PaddingTop(14).Text("この宮の読み").FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(5).Text(section.ReadingText).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.7f);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddGlobalKakkyokuPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "成立している全局格", "盤全体にかかる伏吟・反吟・五不遇時等の特別な型");
                // With no global patterns, a single "none" line is shown. The return leaves only
                // the column callback, so the footer below is still added.
                if (document.GlobalKakkyoku.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("この盤で成立している全局格はありません。").FontSize(10).FontColor(p.SubInk);
                    return;
                }
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(120); columns.ConstantColumn(70); columns.RelativeColumn(); });
                    table.Header(header =>
                    {
                        foreach (string label in new[] { "格局", "分類", "意味" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    int rowIndex = 0;
                    foreach (KimonKakkyokuText kakkyoku in document.GlobalKakkyoku)
                    {
                        // Zebra striping here depends on PremiumInnerPages. Without it every row
                        // is white, while the summary and direction tables always stripe odd rows.
                        string rowBg = ctx.PremiumInnerPages && rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(kakkyoku.Name).FontSize(9.7f).SemiBold();
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(kakkyoku.Kind).FontSize(9.3f).FontColor(p.Enji);
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(kakkyoku.Meaning).FontSize(9.3f);
                        rowIndex++;
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddThemeSectionsPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "テーマ別鑑定", "総合・仕事・金運・恋愛・健康・対人・移動の7テーマ");
                // The themes print in the order the reading document lists them. The heading names
                // seven themes, but the count actually shown is whatever the list holds.
                foreach (KimonThemeSection theme in document.Themes)
                {
                    column.Item().PaddingTop(16).Row(row =>
                    {
                        // A 5-point colour bar marks the verdict. For example, a level of 吉 paints
                        // it Navy, 大凶 paints it Enji, and any unlisted level falls back to Gold.
                        // The 10-point empty item after it is a spacer.
                        row.ConstantItem(5).Background(LevelColor(theme.Level, p));
                        row.ConstantItem(10);
                        row.RelativeItem().Text(theme.ThemeLabel + "　｜　" + theme.Level).FontSize(12.5f).Bold().FontColor(p.Navy);
                    });
                    column.Item().PaddingTop(6).Text(theme.LeadText).FontSize(9.8f).FontColor(p.SubInk).LineHeight(1.6f);
                    column.Item().PaddingTop(5).Text(theme.ConclusionText).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.7f);
                    column.Item().PaddingTop(8).LineHorizontal(0.6f).LineColor(p.Line);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddHoiNavOverviewPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "方位ナビ（今すぐ吉方位・吉時間ナビ）", "目的別の最良方位と傾向の要約。詳しくは「方位・択日鑑定書」で");
                // Each purpose row shows its label, the best palace and direction, and a level
                // coloured by the three-step scale. The free navigation text follows underneath.
                foreach (KimonHoiNavSection nav in document.HoiNav)
                {
                    column.Item().PaddingTop(14).Row(row =>
                    {
                        row.ConstantItem(56).Text(nav.PurposeLabel).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        row.RelativeItem().Text($"最良方位　{nav.BestPalaceName}（{nav.BestDirectionName}）").FontSize(10).FontColor(p.Ink);
                        // This verdict uses LevelColorFor3, so only 吉 and 凶 get accent colours. A
                        // level such as 大吉 would print in SubInk here.
                        row.ConstantItem(40).AlignRight().Text(nav.Level).FontSize(10).SemiBold().FontColor(LevelColorFor3(nav.Level, p));
                    });
                    column.Item().PaddingTop(4).Text(nav.NavText).FontSize(9.6f).FontColor(p.Ink).LineHeight(1.6f);
                }
                column.Item().PaddingTop(14).Text("※ 距離・滞在時間の目安は実務上の目安であり、成果を保証するものではありません。").FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddGlossaryPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "用語解説", "本書で使われる奇門遁甲の基本用語");
                // The glossary comes from a static list and ignores the reading's contents, so
                // every report that includes this page prints the same entries.
                foreach (KimonPdfGlossary.Entry entry in KimonPdfGlossary.Entries)
                {
                    column.Item().PaddingTop(12).Text(entry.Term).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(3).Text(entry.Meaning).FontSize(9.5f).FontColor(p.Ink).LineHeight(1.6f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddColophonPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "奥付・ご利用にあたって");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(150); columns.RelativeColumn(); });
                    // The profile ID and the subject key come from the document's Subject. They
                    // tie the printed report to the exact ruleset and subject the reading was
                    // computed for.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "流派ID（ruleset_id）", document.Subject.ProfileId);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "流派名", document.ProfileDisplayName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "エンジンバージョン", EngineVersion);
                    // The generation time is written with its UTC offset, unlike the date-only
                    // stamps elsewhere, which use the local clock without an offset.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "生成日時", DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz"));
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定基準キー", document.Subject.SubjectKey);
                });
                column.Item().PaddingTop(20).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's own disclaimer comes first, followed by two fixed notes on copying
                // and on the reading not replacing professional advice.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。\n・本書は奇門遁甲に基づく傾向の整理であり、結果を保証するものではありません。医療・法律・投資など専門的な判断の代替にはなりません。").FontSize(9.3f).LineHeight(1.6f);
                column.Item().PaddingTop(20).Text("鑑定士メモ").FontSize(11).SemiBold().FontColor(p.Navy);
                // A blank bordered box of fixed 110-point height is left for a handwritten note by
                // the reader. The empty text only keeps the container non-empty.
                column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(110).Padding(8).Text("").FontSize(10);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ═════════ 要約版 ═════════
    private static Document BuildSummary(KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        return Document.Create(container =>
        {
            // The summary runs cover, overview with the chart embedded, the theme table and the
            // direction table. It has no palace, glossary or colophon pages.
            AddCoverPage(container, ctx, request.DisplayName, document.ProfileDisplayName, "要約版　鑑定書");
            // includeChart is true because the summary has no separate chart page. The chart
            // appears inside the overview instead, when slot 0 holds an SVG.
            AddOverviewPage(container, request, ctx, includeChart: true);
            AddThemeBriefPage(container, request, ctx);
            AddHoiNavBriefPage(container, request, ctx);
        });
    }

    private static void AddThemeBriefPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "テーマ別の要点", "総合・仕事・金運・恋愛・健康・対人・移動");
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(60); columns.ConstantColumn(46); columns.RelativeColumn(); });
                    table.Header(header =>
                    {
                        foreach (string label in new[] { "テーマ", "判定", "要点" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    int rowIndex = 0;
                    foreach (KimonThemeSection theme in document.Themes)
                    {
                        // Odd rows get the Washi background and even rows stay white, so rows 0,
                        // 2, 4 are white and rows 1, 3, 5 are shaded.
                        string rowBg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(theme.ThemeLabel).FontSize(9.5f).SemiBold();
                        // The verdict cell uses the five-step colour scale, the same one as the
                        // theme bars on the standard report.
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(theme.Level).FontSize(9.5f).FontColor(LevelColor(theme.Level, p));
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(theme.ConclusionText).FontSize(9.2f);
                        rowIndex++;
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddHoiNavBriefPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "方位ナビの要点", "目的別・最良方位の一覧");
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(60); columns.RelativeColumn(); columns.ConstantColumn(40); });
                    table.Header(header =>
                    {
                        foreach (string label in new[] { "目的", "最良方位", "判定" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    int rowIndex = 0;
                    foreach (KimonHoiNavSection nav in document.HoiNav)
                    {
                        string rowBg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(nav.PurposeLabel).FontSize(9.5f).SemiBold();
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(nav.BestPalaceName + "（" + nav.BestDirectionName + "）").FontSize(9.5f);
                        // Direction verdicts use the three-step colour scale, matching the
                        // direction summary page in the standard report.
                        table.Cell().Background(rowBg).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(nav.Level).FontSize(9.5f).FontColor(LevelColorFor3(nav.Level, p));
                        rowIndex++;
                    }
                });
                column.Item().PaddingTop(12).Text("※ 詳しい根拠・時間帯は「方位・択日鑑定書」でご確認いただけます。").FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ═════════ 方位・択日鑑定書 ═════════
    private static Document BuildHoui(KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        return Document.Create(container =>
        {
            // The direction report runs cover, chart page, one detail page per purpose and the
            // date-selection page.
            AddCoverPage(container, ctx, request.DisplayName, document.ProfileDisplayName, "方位・択日鑑定書");
            AddChartPage(container, request, ctx, "遁甲盤（結果盤）", "九宮の配置と値符・値使の落宮");
            AddHoiNavDetailPages(container, request, ctx);
            AddTakujitsuPage(container, request, ctx);
        });
    }

    private static void AddHoiNavDetailPages(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        // ToDictionary throws if two palace sections share the same Palace, so the reading must
        // list each palace at most once.
        Dictionary<Palace, KimonPalaceSection> palaceLookup = document.Palaces.ToDictionary(s => s.Palace);
        var navs = document.HoiNav;
        // One page is added per purpose, in HoiNav order.
        for (int index = 0; index < navs.Count; index++)
        {
            KimonHoiNavSection nav = navs[index];
            container.Page(page =>
            {
                ConfigureContentPage(page, ctx, request.DisplayName);
                page.Content().Column(column =>
                {
                    // The subtitle packs the best palace, direction, level and raw best score into
                    // one line, separated by full-width spaces.
                    PdfReportComponents.AddHeading(column, ctx, "目的別方位ナビ\u3000" + nav.PurposeLabel,
                        $"最良方位\u3000{nav.BestPalaceName}（{nav.BestDirectionName}）\u3000判定＝{nav.Level}\u3000スコア＝{nav.BestScore}");
                    // 8方位スコア図は最初の目的のページにのみ載せる。
                    if (index == 0 && request.ChartSvgs.Count > 1 && !string.IsNullOrWhiteSpace(request.ChartSvgs[1]))
                    {
                        column.Item().PaddingTop(10).Text("8方位スコア図").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                            .AlignCenter().Width(320)
                            .Svg(request.ChartSvgs[1]);
                    }
                    // The navigation text sits above the full eight-direction table, so the table
                    // backs the chosen direction with the scores of all the others.
                    column.Item().PaddingTop(14).Text(nav.NavText).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.7f);
                    column.Item().PaddingTop(14).Text("8方位スコア一覧").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(columns => { columns.ConstantColumn(90); columns.ConstantColumn(60); columns.ConstantColumn(50); columns.RelativeColumn(); });
                        table.Header(header =>
                        {
                            foreach (string label in new[] { "宮", "方位", "スコア", "根拠" })
                            {
                                header.Cell().Background(p.Navy).Padding(4).Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                            }
                        });
                        int rowIndex = 0;
                        // Directions are listed highest score first. OrderByDescending is stable,
                        // so with scores 12, 30 and 30 the two 30s keep their original relative
                        // order and 12 comes last.
                        foreach (HoiDirectionScore score in nav.AllDirections.OrderByDescending(d => d.Score))
                        {
                            // A palace missing from the lookup falls back to its enum name, with
                            // an empty direction cell, instead of failing.
                            string palaceName = palaceLookup.TryGetValue(score.Palace, out KimonPalaceSection? section) ? section.PalaceNameKanji : score.Palace.ToString();
                            string dirName = palaceLookup.TryGetValue(score.Palace, out KimonPalaceSection? section2) ? section2.DirectionName : "";
                            string rowBg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(palaceName).FontSize(8.8f);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(dirName).FontSize(8.8f);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(score.Score.ToString()).FontSize(8.8f).FontColor(p.Navy);
                            // RationaleLabels.ResolveAll turns the rationale IDs into one display
                            // string for the narrow last column.
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(RationaleLabels.ResolveAll(score.RationaleIds)).FontSize(8.3f).FontColor(p.SubInk);
                            rowIndex++;
                        }
                    });
                    column.Item().PaddingTop(12).Text("※ 距離・滞在時間の目安は実務上の目安であり、成果を保証するものではありません。").FontSize(9).FontColor(p.Navy);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddTakujitsuPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonReadingDocument document = request.Reading!;
        PdfPalette p = ctx.Palette;
        // This builds the same palace lookup as the detail pages. It is used to turn each time
        // slot's best palace into a name and direction.
        Dictionary<Palace, KimonPalaceSection> palaceLookup = document.Palaces.ToDictionary(s => s.Palace);
        KimonTakujitsuSection? takujitsu = document.Takujitsu;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                // The subtitle shows the purpose when date-selection data exists, and a generic
                // label when it does not.
                PdfReportComponents.AddHeading(column, ctx, "択日カレンダー", takujitsu is null ? "候補日・時間帯" : "目的：" + takujitsu.PurposeLabel);
                // Without a date-selection section the page shows guidance on running a scan with
                // a date range and skips the figure and both tables.
                if (takujitsu is null)
                {
                    column.Item().PaddingTop(14).Text("択日走査範囲（開始日〜終了日）を指定して鑑定を実行すると、候補日と本日の吉時間帯がここに表示されます。").FontSize(10).FontColor(p.SubInk).LineHeight(1.6f);
                    PdfReportComponents.AddFooter(page, ctx);
                    return;
                }
                // The date-selection figure is drawn only when slot 2 exists and is non-blank.
                // Either table can still appear without it.
                if (request.ChartSvgs.Count > 2 && !string.IsNullOrWhiteSpace(request.ChartSvgs[2]))
                {
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .AlignCenter().Width(400)
                        .Svg(request.ChartSvgs[2]);
                }
                column.Item().PaddingTop(14).Text("候補日（スコア上位10件）").FontSize(11).SemiBold().FontColor(p.Navy);
                // An empty candidate list prints a "no candidates in range" line in place of an
                // empty table.
                if (takujitsu.CandidateDays.Count == 0)
                {
                    column.Item().PaddingTop(6).Text("指定期間内に候補日はありませんでした。").FontSize(9.8f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(columns => { columns.ConstantColumn(100); columns.ConstantColumn(60); columns.RelativeColumn(); });
                        table.Header(header =>
                        {
                            foreach (string label in new[] { "日付", "スコア", "根拠" })
                            {
                                header.Cell().Background(p.Navy).Padding(4).Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                            }
                        });
                        int rowIndex = 0;
                        // Rows follow the order of CandidateDays as supplied. No sorting or
                        // trimming happens here.
                        foreach (TakujitsuCandidate candidate in takujitsu.CandidateDays)
                        {
                            string rowBg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(candidate.Date.ToString("yyyy-MM-dd")).FontSize(8.8f);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(candidate.Score.ToString()).FontSize(8.8f).FontColor(p.Navy);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(RationaleLabels.ResolveAll(candidate.RationaleIds)).FontSize(8.3f).FontColor(p.SubInk);
                            rowIndex++;
                        }
                    });
                }
                column.Item().PaddingTop(16).Text("本日の吉時間帯（2時間刻み）").FontSize(11).SemiBold().FontColor(p.Navy);
                // The two-hour slot table has its own empty-state line, independent of whether any
                // candidate days were found.
                if (takujitsu.TodayTimeSlots.Count == 0)
                {
                    column.Item().PaddingTop(6).Text("本日の時間帯データはありません。").FontSize(9.8f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(columns => { columns.ConstantColumn(110); columns.ConstantColumn(120); columns.RelativeColumn(); });
                        table.Header(header =>
                        {
                            foreach (string label in new[] { "時間帯", "最良方位", "スコア" })
                            {
                                header.Cell().Background(p.Navy).Padding(4).Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                            }
                        });
                        int rowIndex = 0;
                        foreach (HoiTimeSlot slot in takujitsu.TodayTimeSlots)
                        {
                            // A slot whose best palace is missing from the lookup prints the
                            // palace enum name, with no direction.
                            var palaceName = palaceLookup.TryGetValue(slot.BestPalace, out KimonPalaceSection? section) ? section.PalaceNameKanji + "（" + section.DirectionName + "）" : slot.BestPalace.ToString();
                            string rowBg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                            // Start and End are printed as hours and minutes only. The date part
                            // of each slot is not shown.
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text($"{slot.Start:HH:mm}〜{slot.End:HH:mm}").FontSize(8.8f);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(palaceName).FontSize(8.8f);
                            table.Cell().Background(rowBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(slot.Score.ToString()).FontSize(8.8f).FontColor(p.Navy);
                            rowIndex++;
                        }
                    });
                }
                column.Item().PaddingTop(12).Text("※ 候補日・時間帯は目的（総合/求財/恋愛/交渉/健康/学業/旅行）に応じたスコアの目安であり、実行・移動の可否を保証するものではありません。").FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // ═════════ 相性鑑定書 ═════════
    private static Document BuildCompatibility(KimonPdfExportRequest request, PdfReportContext ctx)
    {
        // Validate guarantees Compatibility is non-null for this kind. The Reading document is not
        // used here.
        KimonCompatibilityDocument compat = request.Compatibility!;
        return Document.Create(container =>
        {
            // The compatibility document carries only a profile ID, so the cover name is derived
            // through ProfileDisplayNameOf.
            AddCoverPage(container, ctx, request.DisplayName, ProfileDisplayNameOf(compat.Subject.ProfileId), "相性鑑定書");
            AddCompatibilityInfoPage(container, request, ctx);
            AddCompatibilityReadingPage(container, request, ctx);
        });
    }

    private static void AddCompatibilityInfoPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonCompatibilityDocument compat = request.Compatibility!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "お二人の情報", "生年月日の日干支と、鑑定基準となる共通の盤");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(120); columns.RelativeColumn(); columns.RelativeColumn(); });
                    // The local helper writes one label cell and one cell per person, so each call
                    // fills exactly one three-column row and keeps the columns aligned.
                    void AddRow(string label, string a, string b)
                    {
                        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(5).Text(label).FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(5).Text(a).FontSize(9.5f);
                        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(5).Text(b).FontSize(9.5f);
                    }
                    table.Header(header =>
                    {
                        // The first header cell is left blank so the two person columns line up
                        // over their values.
                        foreach (string label in new[] { "", "お一人目", "お二人目" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    AddRow("お名前", compat.Subject.PersonA.DisplayName + "　様", compat.Subject.PersonB.DisplayName + "　様");
                    AddRow("生年月日", compat.Subject.PersonA.BirthDate.ToString("yyyy年M月d日"), compat.Subject.PersonB.BirthDate.ToString("yyyy年M月d日"));
                    // Each person's day pillar is shown in kanji. These day pillars are what the
                    // relation readings on the next page are about.
                    AddRow("日柱（日干支）", KanjiText.ToKanji(compat.PersonADayPillar), KanjiText.ToKanji(compat.PersonBDayPillar));
                });
                column.Item().PaddingTop(20).Text("鑑定基準の共通盤").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(columns => { columns.ConstantColumn(120); columns.RelativeColumn(); });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定日時", $"{compat.Subject.MomentJst:yyyy年M月d日 HH:mm}（JST）");
                    // Dun, ju number and yuan come from the shared chart that both people are read
                    // against, not from either person's birth data.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "局・元", $"{DunLabel(compat.SharedChart.Dun)}{compat.SharedChart.JuNumber}局・{YuanLabel(compat.SharedChart.Yuan)}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", ProfileDisplayNameOf(compat.Subject.ProfileId));
                });
                var svgs = request.ChartSvgs;
                // The shared chart is embedded only when slot 0 holds non-blank SVG text.
                // ShowEntire again keeps its caption and figure on one page.
                if (svgs is { Count: > 0 } && !string.IsNullOrWhiteSpace(svgs[0]))
                {
                    column.Item().PaddingTop(16).ShowEntire().Column(inner =>
                    {
                        inner.Item().Text("共通の盤（遁甲盤）").FontSize(11).SemiBold().FontColor(p.Navy);
                        inner.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                            .AlignCenter().Width(360)
                            .Svg(svgs[0]);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddCompatibilityReadingPage(IDocumentContainer container, KimonPdfExportRequest request, PdfReportContext ctx)
    {
        KimonCompatibilityDocument compat = request.Compatibility!;
        PdfPalette p = ctx.Palette;
        container.Page(page =>
        {
            ConfigureContentPage(page, ctx, request.DisplayName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性の読み解き", "日干同士の十干剋応と日支の六合関係から見る、関係性の傾向");
                // When no day-stem relation was found, a grey "no data" line takes the place of
                // the name, rank and meaning block.
                if (compat.DayStemRelation is not null)
                {
                    column.Item().PaddingTop(12).Text($"日干同士の十干剋応：{compat.DayStemRelation.Name}（{compat.DayStemRelation.Rank}）").FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(compat.DayStemRelation.Meaning).FontSize(10).FontColor(p.Ink).LineHeight(1.6f);
                }
                else
                {
                    column.Item().PaddingTop(12).Text("日干同士の十干剋応：該当データなし").FontSize(11).SemiBold().FontColor(p.SubInk);
                }
                // Liu He is shown as a plain yes or no, with no further explanation.
                column.Item().PaddingTop(14).Text("日支の六合：" + (compat.IsBranchLiuHe ? "成立" : "不成立")).FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(16).Text("総合的な傾向").FontSize(11).SemiBold().FontColor(p.Navy);
                // Each relationship note gets its own shaded box. An empty list leaves the summary
                // heading followed directly by the closing disclaimer.
                foreach (string note in compat.RelationshipNotes)
                {
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text(note).FontSize(10).LineHeight(1.6f).FontColor(p.Ink);
                }
                column.Item().PaddingTop(16).Text("※ 本鑑定は関係性の傾向を示すものであり、優劣や結果を断定・保証するものではありません。").FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
