/*
 * Turns a reading export request into a QuestPDF document and writes it either as a PDF file or as
 * PNG page images. Both public entry points validate the request, build a shared render context
 * (which registers the bundled font), then choose an edition builder by request kind. The
 * direction/date kind becomes the complete edition when its theme says so. The standard and
 * complete builders take their chapters from keyed descriptors, reorder and filter them with
 * layout settings read from the optional store, and add an optional custom message chapter before
 * the closing page. The other editions use a fixed page sequence, and every page helper finds its
 * data in the summary lines by group name and in the chart SVG list by position.
 */
using System.IO;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace KimonPro.Desktop.Infrastructure;

/// <summary>
/// FortuneKit の <see cref="IReadingReportExporter"/>／<see cref="IReadingReportPreviewer"/> を実装し、
/// 奇門遁甲の鑑定書を QuestPDF で PDF とプレビュー画像に出力するアダプタ。
/// </summary>
public sealed class KimonReportExporterAdapter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// Family name under which the bundled Mincho files are registered; BuildContext passes the
    /// same name into the render context, so the two must stay in step.
    /// </summary>
    private const string FontName = "KimonMincho";
    /// <summary>
    /// When this flag is false, a complete-edition request is answered with the refusal message or
    /// no pages instead of a document.
    /// </summary>
    private const bool IsPremiumBuild = true;
    /// <summary>
    /// Used three ways: as the overview table's title, as the summary-line group it filters on, and
    /// as the heading name handed to the standard edition's closing page.
    /// </summary>
    private const string OverviewHeading = "盤の概要";
    /// <summary>
    /// File names looked up in resources/fonts under the application base directory and registered
    /// under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>方位・択日の種別でテーマが「完全鑑定書」のとき、完全版として扱う。</summary>
    private static bool IsComplete(ReportExportRequest request) =>
        request.Kind == ReportExportKind.HoiTakujitsu && request.Theme == "完全鑑定書";

    /// <summary>構成プリセット＆カスタム章の保存先が注入されていれば保存済み設定を読む（なければ null＝既定構成）。</summary>
    private ReportLayoutSettings? LoadLayoutSettings() => _layoutStore?.Load();

    /// <summary>
    /// Returned as the result message, with an empty path and zero size, when a complete edition is
    /// refused.
    /// </summary>
    private const string CompleteRefusedMessage = "完全鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    /// <summary>
    /// May be null. In that case LoadLayoutSettings returns null, every chapter keeps its default
    /// order and no custom chapter is added.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    /// <summary>
    /// The store is optional, so the adapter can be built without saved layouts.
    /// </summary>
    public KimonReportExporterAdapter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <inheritdoc />
    public Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // Validation runs before the cancellation check, so a bad request always raises
        // ArgumentException, even when the token is already cancelled.
        Validate(request);
        // Cancellation is checked only here. Once document generation starts, the token is not
        // observed again.
        cancellationToken.ThrowIfCancellationRequested();
        // The refusal is returned as a normal result, not an exception, so callers show
        // CompleteRefusedMessage as the outcome.
        if (IsComplete(request) && !IsPremiumBuild)
        {
            return Task.FromResult(new ReportExportResultDto(
                "", 0, DateTimeOffset.Now, CompleteRefusedMessage));
        }

        // Creates the output folder if it is missing. Generation then writes straight into it.
        Directory.CreateDirectory(request.OutputDirectory);
        // The complete edition has no entry in LabelOf, so its label is chosen here before the
        // file name is built.
        var label = IsComplete(request) ? "完全鑑定書" : LabelOf(request.Kind);
        // Produces "<name>_<yyyyMMdd_HHmmss>_<label>.pdf" from local time. The timestamp has
        // one-second resolution, so two exports of the same name and edition within one second
        // resolve to the same path. For example, customer "A & B 様" gives the name part "A_B".
        var fileName = PdfReportComponents.MakeSafeFileName($"{SafeFileNamePart(request.CustomerName)}_{DateTime.Now:yyyyMMdd_HHmmss}_{label}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);

        // The layout settings are read fresh on every export, so edits to saved chapter order take
        // effect at the next call.
        var context = BuildContext(request);
        BuildDocument(request, context, LoadLayoutSettings()).GeneratePdf(path);
        // The size is read back from the written file, not computed in advance.
        var fileSizeBytes = new FileInfo(path).Length;
        return Task.FromResult(new ReportExportResultDto(path, fileSizeBytes, DateTimeOffset.Now, $"{label}（PDF）を作成しました。"));
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // A preview writes no file, so only the customer name is required.
        Validate(request, requireOutputDirectory: false);
        cancellationToken.ThrowIfCancellationRequested();
        if (IsComplete(request) && !IsPremiumBuild)
        {
            // The refused case yields an empty page list rather than a message.
            return Task.FromResult<IReadOnlyList<byte[]>>([]);
        }

        var context = BuildContext(request);
        // Each page is rasterised to PNG at 150 DPI with high compression quality.
        var settings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High
        };
        // ToList forces every page to render before the task is returned, so the caller receives
        // complete byte arrays, one per page, in document order.
        IReadOnlyList<byte[]> pages = BuildDocument(request, context, LoadLayoutSettings())
            .GenerateImages(settings)
            .ToList();
        return Task.FromResult(pages);
    }

    /// <summary>
    /// Builds the shared rendering context. If the request has no profile it falls back to the
    /// platform default, and the design theme is resolved from the request's theme id. The trial
    /// texts are passed here, and the context carries IsTrial for later use.
    /// </summary>
    private static PdfReportContext BuildContext(ReportExportRequest request)
    {
        // Font registration comes first so that FontName can be resolved by the time any page is
        // composed.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        return new PdfReportContext(
            Profile: request.Profile ?? KimonAppPlatform.DefaultProfile,
            IsTrial: request.IsTrial,
            FontName: FontName,
            Design: KimonPro.Pdf.KimonPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialSampleBandText: "体験版\u3000SAMPLE",
            TrialWatermarkText: "【体験版・SAMPLE】 ");
    }

    /// <summary>
    /// Blank or whitespace-only customer names are rejected because the name drives both the file
    /// name and the cover.
    /// </summary>
    private static void Validate(ReportExportRequest request, bool requireOutputDirectory = true)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }
        if (requireOutputDirectory && string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }
    }

    /// <summary>
    /// Every kind without its own arm, FullReading included, falls to the standard label. The complete
    /// edition's label is set in ExportAsync instead.
    /// </summary>
    private static string LabelOf(ReportExportKind kind) => kind switch
    {
        ReportExportKind.GuardianSummary => "要約版鑑定書",
        ReportExportKind.KimonCompatibility => "相性鑑定書",
        ReportExportKind.HoiTakujitsu => "方位択日鑑定書",
        _ => "標準版鑑定書"
    };

    private static string SafeFileNamePart(string displayName) =>
        displayName.Replace("\u3000", "", StringComparison.Ordinal)
            .Replace(" ", "", StringComparison.Ordinal)
            .Replace("様", "", StringComparison.Ordinal)
            .Replace("＆", "_", StringComparison.Ordinal)
            .Replace("&", "_", StringComparison.Ordinal);

    /// <summary>
    /// Arm order matters here. The guarded HoiTakujitsu arm must come before the plain one, otherwise
    /// complete requests would build the ordinary direction/date edition.
    /// </summary>
    private static Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings) => request.Kind switch
    {
        ReportExportKind.GuardianSummary => BuildSummary(request, ctx),
        ReportExportKind.KimonCompatibility => BuildCompatibility(request, ctx),
        ReportExportKind.HoiTakujitsu when IsComplete(request) => BuildComplete(request, ctx, layoutSettings),
        ReportExportKind.HoiTakujitsu => BuildHoiTakujitsu(request, ctx),
        _ => BuildStandard(request, ctx, layoutSettings)
    };

    /// <summary>構成の順番決定。保存済み順序 → 無効化（enabled=false）を反映し、
    /// 保存に無い候補はその構成の規定順で末尾に並ぶ（候補に無い未知キーは無視）。null/空 なら規定順そのまま。</summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(
        List<ChapterDescriptor> all, IReadOnlyList<ReportChapterSetting>? settings)
    {
        // With no saved settings, the descriptor list itself is returned unchanged.
        if (settings is null || settings.Count == 0) return all;
        // ToDictionary throws on duplicate keys, so each descriptor list must keep its keys
        // unique.
        var byKey = all.ToDictionary(d => d.Key);
        // Tracks every saved key, disabled ones included. That is what stops a disabled chapter
        // from coming back in the append pass below.
        var used = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        // Example: defaults [A,B,C,D] with saved rows [C on, A off, C on, X on]. The first pass
        // gives [C]; the second pass skips A (disabled) and C (placed) and appends B and D, so the
        // result is [C,B,D]. X is ignored.
        foreach (var s in settings)
        {
            // A key is recorded before its Enabled flag is checked, so a disabled first row wins
            // over a later enabled duplicate.
            if (!used.Add(s.Key)) continue;          // 重複キーは最初の行を採用
            if (!s.Enabled) continue;                // 無効化された章は出力しない
            if (byKey.TryGetValue(s.Key, out var d)) ordered.Add(d);
        }
        // Chapters added after a layout was saved therefore still appear, in their default
        // relative order.
        foreach (var d in all) if (used.Add(d.Key)) ordered.Add(d); // 保存に無い規定章も末尾に残す
        return ordered;
    }

    /// <summary>カスタム章（タイトル＋本文）を、タイトルと本文がともに非空のとき末尾に差し込む。</summary>
    private static void AppendCustomChapterIfPresent(
        IDocumentContainer container, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Custom chapters exist only in saved layouts, so there is nothing to add without them.
        if (layoutSettings is null) return;
        var title = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var body = (layoutSettings.CustomChapterBody ?? "").Trim();
        // Both parts are trimmed first, so a title or body made only of whitespace also suppresses
        // the page.
        if (title.Length == 0 || body.Length == 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");
                // Line endings are normalised before splitting, and blank lines are dropped. Each
                // remaining trimmed line becomes its own paragraph, so "A\r\n\r\nB" prints two
                // paragraphs: A and B.
                foreach (var line in body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    column.Item().PaddingTop(14).Text(line).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>標準版の章構成（キーは構成設定で並べ替え・無効化に使う）。</summary>
    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Each descriptor's Key is what saved layout rows refer to. Renaming a key detaches it
        // from saved order and enabled state, and it is then appended at the end as an unsaved
        // chapter.
        var lines = request.SummaryLines;
        return
        [
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("chart", c => AddStandardChartPage(c, request, ctx)),
            new("overview", c => PdfReportComponents.AddGroupTablePage(c, ctx, OverviewHeading,
                "鑑定基準日時・局数・値符・値使・特記事項", lines, [OverviewHeading])),
            new("palaces", c => PdfReportComponents.AddGroupTablePage(c, ctx, "宮別の読み",
                "8宮それぞれの九星・八門・八神・天地盤干と読み", lines, ["宮別の読み"])),
            new("themes", c => PdfReportComponents.AddGroupTablePage(c, ctx, "全局格とテーマ別鑑定",
                "盤に成立する格局と、目的別（総合・仕事・金運等）の吉凶", lines, ["全局格", "テーマ別鑑定"])),
            new("hoi-nav", c => PdfReportComponents.AddGroupTablePage(c, ctx, "方位ナビ",
                "目的別の吉方位一覧（総合・求財・恋愛・交渉・健康・学業・旅行）", lines, ["方位ナビ"])),
            new("direction-wheel", c => AddWheelPage(c, request, ctx)),
            new("narrative", c => PdfReportComponents.AddReadingNarrativePages(c, ctx,
                request.ReadingText, "鑑定本文", "盤の読み解きと総合鑑定（全セクション）")),
            new("domain-reading", c => AddDomainReadingPages(c, ctx, lines)),
            new("complete-guide", c => AddCompleteGuidePages(c, ctx, lines))
        ];
    }

    /// <summary>
    /// Page order is cover, then the laid-out chapters, then the custom message, then the closing
    /// page. Only the chapters in between respond to the saved layout.
    /// </summary>
    private static Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var ordered = ApplyChapterLayout(BuildStandardChapterDescriptors(request, ctx), layoutSettings?.StandardChapters);
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "標準版　総合鑑定");
            foreach (var d in ordered) d.Render(container);
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, OverviewHeading);
        });
    }

    /// <summary>完全版の章構成（局数の根拠・方位採点表・当日の吉時間帯・60日択日・用神別・深読みを加える）。</summary>
    private static List<ChapterDescriptor> BuildCompleteChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Separate from the standard list and ordered by CompleteChapters. Keys shared with the
        // standard edition are still configured independently per edition.
        var lines = request.SummaryLines;
        var text = request.ReadingText;
        return
        [
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("board", c => AddChartPage(c, request, ctx, "遁甲盤", "3×3九宮の盤面（値符・値使・九星・八門・八神・天地盤干）",
                "方位スコア（総合）", "択日カレンダー（総合）", showNote: false)),
            new("nine-palaces", c => PdfReportComponents.AddGroupTablePage(c, ctx, "九宮全展開",
                "九宮ごとの九星・八門・八神・天盤干/地盤干・十干剋応・格局と、盤全体の全局格", lines, ["九宮全展開"])),
            new("palace-reading", c => PdfReportComponents.AddGroupTablePage(c, ctx, "宮別の読み",
                "8宮それぞれの九星・八門・八神・天地盤干と読み", lines, ["宮別の読み"])),
            new("ju-basis", c => PdfReportComponents.AddReadingNarrativePages(c, ctx, text, "値符・値使と局数の根拠",
                "節気・三元・符頭・旬首から局数と値符・値使が定まる道すじ", ["値符・値使と局数の根拠"])),
            new("hoi-score-table", c => AddScoreTablePage(c, ctx, lines)),
            new("direction-wheel", c => AddWheelPage(c, request, ctx)),
            new("today-slots", c =>
            {
                // This key renders two parts, a narrative and a compact table, so reordering or
                // disabling it moves or removes both together.
                PdfReportComponents.AddReadingNarrativePages(c, ctx, text, "当日の吉時間帯",
                    "鑑定基準日を2時間刻みの時盤で走査した最良方位", ["当日の吉時間帯の要点"]);
                PdfReportComponents.AddGroupTablePage(c, ctx, "当日の吉時間帯（一覧）",
                    "2時間刻み12時間帯の最良方位とスコア", lines, ["吉時間帯（当日）"]);
            }),
            new("takujitsu-60", c =>
            {
                // Same pairing as today-slots, but the table uses the compact layout that
                // AddCompactGroupTablePage provides.
                PdfReportComponents.AddReadingNarrativePages(c, ctx, text, "今後60日の択日スコア",
                    "鑑定基準日から60日間を日盤で走査した結果の要点", ["今後60日の択日の要点"]);
                AddCompactGroupTablePage(c, ctx, "今後60日の択日スコア（一覧）",
                    "日盤8方位の採点合計と上位10日", lines, ["60日択日"]);
            }),
            new("yojin-reading", c => AddCompactNarrativePage(c, ctx, text, "用神別の読み",
                "目的ごとの用神の門がどの方位に入っているか", ["用神別の読み"])),
            new("deep-reading", c => PdfReportComponents.AddReadingNarrativePages(c, ctx, text,
                "八門・九星・八神・十干剋応・格局・方位・用神別の深読み", "解説文庫による八宮すべての深読み", KimonDeepReading.AllHeadings)),
            new("domain-reading", c => AddDomainReadingPages(c, ctx, lines)),
            new("complete-guide", c => AddCompleteGuidePages(c, ctx, lines))
        ];
    }

    /// <summary>
    /// Same sequence as BuildStandard, with a different cover section and "結び" as the closing
    /// heading.
    /// </summary>
    private static Document BuildComplete(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var ordered = ApplyChapterLayout(BuildCompleteChapterDescriptors(request, ctx), layoutSettings?.CompleteChapters);
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "完全版　総合鑑定");
            foreach (var d in ordered) d.Render(container);
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "結び");
        });
    }

    /// <summary>鑑定本文から指定見出しに該当するセクションだけを 1 ページにまとめて流す（該当がなければ出力しない）。</summary>
    private static void AddCompactNarrativePage(
        IDocumentContainer container, PdfReportContext ctx, string readingText, string pageTitle, string subtitle, string[] onlyHeadings)
    {
        // A section is kept when its body is not blank and its heading contains any of the
        // requested keys. If nothing matches, no page is emitted.
        var sections = PdfReportComponents.SplitReadingTextOrdered(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => onlyHeadings.Any(k => s.Heading.StartsWith(k, StringComparison.Ordinal) || s.Heading.Contains(k, StringComparison.Ordinal)))
            .ToList();
        if (sections.Count == 0) return;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, pageTitle, subtitle);
                // Sections print in the order SplitReadingTextOrdered returns them, not in the
                // order of onlyHeadings.
                foreach (var (heading, text) in sections)
                {
                    column.Item().PaddingTop(10).Element(e => PdfReportComponents.SectionHeading(e, ctx, heading));
                    column.Item().PaddingTop(5).Text(text).FontSize(10f).LineHeight(1.55f).FontColor(ctx.Palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>指定グループの行を「区分・項目・結果・補足」の小さめの 4 列表で 1 ページに並べる。</summary>
    private static void AddCompactGroupTablePage(
        IDocumentContainer container, PdfReportContext ctx, string title, string subtitle,
        IReadOnlyList<ReadingLineDto> lines, string[] groups)
    {
        // Rows keep their order in the summary list. Group matching is exact string equality.
        var rows = lines.Where(l => groups.Contains(l.Group)).ToList();
        // Unlike the narrative helper, this always emits a page. An empty match yields one
        // placeholder row.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Three fixed columns for section, item and result; the remaining width
                        // goes to the note.
                        c.ConstantColumn(70);
                        c.ConstantColumn(110);
                        c.ConstantColumn(120);
                        c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var text in new[] { "区分", "項目", "結果", "補足" })
                        {
                            header.Cell().Background(ctx.Palette.Navy).PaddingVertical(3).PaddingHorizontal(5)
                                .Text(text).FontSize(9).SemiBold().FontColor(Colors.White).LineHeight(1.25f);
                        }
                    });
                    if (rows.Count == 0)
                    {
                        table.Cell().ColumnSpan(4).BorderBottom(1).BorderColor(ctx.Palette.Line)
                            .Padding(6).Text("該当データなし（鑑定実行後に出力されます）").FontSize(9.5f);
                        // Ends the table callback, so no data rows follow the placeholder.
                        return;
                    }
                    var rowIndex = 0;
                    foreach (var r in rows)
                    {
                        // Alternate rows are shaded only when the design enables premium inner
                        // pages. Otherwise every row stays white.
                        var rowBackground = ctx.PremiumInnerPages && rowIndex % 2 == 1 ? ctx.Palette.Washi : "#FFFFFF";
                        table.Cell().Background(rowBackground).BorderBottom(0.6f).BorderColor(ctx.Palette.Line)
                            .PaddingVertical(2.5f).PaddingHorizontal(5).Text(r.Group).FontSize(9).LineHeight(1.25f);
                        table.Cell().Background(rowBackground).BorderBottom(0.6f).BorderColor(ctx.Palette.Line)
                            .PaddingVertical(2.5f).PaddingHorizontal(5).Text(r.Label).FontSize(9).SemiBold().LineHeight(1.25f);
                        table.Cell().Background(rowBackground).BorderBottom(0.6f).BorderColor(ctx.Palette.Line)
                            .PaddingVertical(2.5f).PaddingHorizontal(5).Text(r.Value).FontSize(9).LineHeight(1.25f);
                        table.Cell().Background(rowBackground).BorderBottom(0.6f).BorderColor(ctx.Palette.Line)
                            .PaddingVertical(2.5f).PaddingHorizontal(5).Text(r.Note).FontSize(8.5f).LineHeight(1.25f).FontColor(ctx.Palette.Navy);
                        rowIndex++;
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddScoreTablePage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<ReadingLineDto> lines)
    {
        var p = ctx.Palette;
        // Expects one row labelled __header__ whose value lists purposes separated by "|". Every
        // other row is a palace whose value lists scores in the same column order.
        var rows = lines.Where(l => l.Group == "方位採点表").ToList();
        var header = rows.FirstOrDefault(r => r.Label == "__header__");
        var body = rows.Where(r => r.Label != "__header__").ToList();
        var purposes = header?.Value.Split('|') ?? [];
        // Cells that do not parse as integers become null. For example, "3|-2|x" gives [3, -2,
        // null].
        var scores = body.Select(r => r.Value.Split('|').Select(s => int.TryParse(s, out var n) ? (int?)n : null).ToArray()).ToList();
        var maxByColumn = new int?[purposes.Length];
        for (var i = 0; i < purposes.Length; i++)
        {
            // Finds the highest score in each column, skipping nulls and short rows. A column with
            // no numbers gets null, so nothing in it is highlighted. For example, columns with
            // values 3, 5 and 5 give 5, and both 5 cells are treated as the highest.
            maxByColumn[i] = scores.Select(s => i < s.Length ? s[i] : null).Where(v => v.HasValue).Max();
        }
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "八方位×目的7の採点表", "8方位を総合・求財・恋愛・交渉・健康・学業・旅行の7目的で採点した一覧");
                // A missing header or no palace rows produces a page with only a "no data" line
                // instead of an empty table.
                if (purposes.Length == 0 || body.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("採点データがありません。").FontSize(10).FontColor(p.SubInk);
                    return;
                }
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // A fixed palace column, then one equal-width column per purpose, so the
                        // column count follows the header.
                        columns.ConstantColumn(120);
                        foreach (var _ in purposes) columns.RelativeColumn();
                    });
                    table.Header(tableHeader =>
                    {
                        tableHeader.Cell().Background(p.Navy).Padding(5).Text("宮（方位）").FontSize(9.5f).SemiBold().FontColor(Colors.White);
                        foreach (var purpose in purposes)
                            tableHeader.Cell().Background(p.Navy).Padding(5).AlignCenter().Text(purpose).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                    });
                    for (var rowIdx = 0; rowIdx < body.Count; rowIdx++)
                    {
                        var row = body[rowIdx];
                        var rowBackground = ctx.PremiumInnerPages && rowIdx % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBackground).BorderBottom(1).BorderColor(p.Line)
                            .Padding(5).Text(row.Label).FontSize(9.5f).SemiBold();
                        // Columns come from the header, not from the row. A row with fewer values
                        // shows "-" in the missing cells, and extra values are not shown.
                        for (var c = 0; c < purposes.Length; c++)
                        {
                            int? value = c < scores[rowIdx].Length ? scores[rowIdx][c] : null;
                            // 列ごとの最高点セルは太字＋藍色で強調
                            var isMax = value.HasValue && value == maxByColumn[c];
                            // Priority goes highest, then negative, then normal ink. A negative
                            // value that is also the column maximum is drawn in navy, not in the
                            // negative colour.
                            var fg = isMax ? p.Navy : value < 0 ? p.Enji : p.Ink;
                            var cell = table.Cell().Background(rowBackground).BorderBottom(1).BorderColor(p.Line)
                                .Padding(5).AlignCenter().Text(value?.ToString() ?? "-").FontSize(9.8f).FontColor(fg);
                            if (isMax) cell.Bold();
                        }
                    }
                });
                column.Item().PaddingTop(12).Text("※ 数値は八門・九星・八神・格局の吉凶と目的別の用神を合算した本ソフトの指標です。太字は各目的で最も高い方位で、行動の向きを選ぶ際の目安としてご覧ください。")
                    .FontSize(9f).LineHeight(1.5f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>方位ホイール（4 枚目の SVG）と、その元になった方位採点の一覧を 1 ページに載せる。SVG がなければ出力しない。</summary>
    private static void AddWheelPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var svgs = request.ChartSvgs;
        // The wheel is read from the raw SVG list at position 3, with no filtering of blank
        // entries. Unless a non-blank fourth SVG exists, the whole page, score list included, is
        // skipped.
        if (svgs is null || svgs.Count <= 3 || string.IsNullOrWhiteSpace(svgs[3])) return;
        var p = ctx.Palette;
        // Uses the same header-row convention as the score table, but from the 方位ホイール group.
        // Values are shown as text and never parsed for maxima.
        var rows = request.SummaryLines.Where(l => l.Group == "方位ホイール").ToList();
        var header = rows.FirstOrDefault(r => r.Label == "__header__");
        var body = rows.Where(r => r.Label != "__header__").ToList();
        var purposes = header?.Value.Split('|') ?? [];
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "方位ホイール", "8方位×目的7の方位採点を一枚の図に重ねたもの");
                column.Item().PaddingTop(6)
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8)
                    .AlignCenter().Width(360)
                    .Svg(svgs[3]);
                if (purposes.Length > 0 && body.Count > 0)
                {
                    // ShowEntire keeps the table in one piece. If it does not fit under the
                    // figure, it moves whole to the next page instead of being split.
                    column.Item().PaddingTop(10).ShowEntire().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(104);
                            foreach (var _ in purposes) columns.RelativeColumn();
                        });
                        table.Header(h =>
                        {
                            h.Cell().Background(p.Navy).Padding(3.5f).Text("方位（宮）").FontSize(8.6f).SemiBold().FontColor(Colors.White);
                            foreach (var purpose in purposes)
                                h.Cell().Background(p.Navy).Padding(3.5f).AlignCenter().Text(purpose).FontSize(8.6f).SemiBold().FontColor(Colors.White);
                        });
                        for (var i = 0; i < body.Count; i++)
                        {
                            var rowBackground = ctx.PremiumInnerPages && i % 2 == 1 ? p.Washi : "#FFFFFF";
                            var values = body[i].Value.Split('|');
                            table.Cell().Background(rowBackground).BorderBottom(1).BorderColor(p.Line)
                                .Padding(3.5f).Text(body[i].Label).FontSize(8.8f).SemiBold();
                            for (var c = 0; c < purposes.Length; c++)
                            {
                                var value = c < values.Length ? values[c] : "-";
                                // Only values that parse as negative integers are coloured.
                                // Placeholders such as "-" stay in normal ink.
                                var isNegative = int.TryParse(value, out var n) && n < 0;
                                table.Cell().Background(rowBackground).BorderBottom(1).BorderColor(p.Line)
                                    .Padding(3.5f).AlignCenter().Text(value).FontSize(8.8f)
                                    .FontColor(isNegative ? p.Enji : p.Ink);
                            }
                        }
                    });
                }
                column.Item().PaddingTop(8).Text("※ 方位ホイールは、八門・九星・八神・格局の吉凶と目的別の用神を合算した既存の方位採点を図にした、本ソフト独自の可視化です。新しい判定ではなく、行動の向きを選ぶ際の目安としてご覧ください。")
                    .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>八宮ごとに、領域（行）ごとの「項目｜点数｜判定」と一言を 4 列の小表で並べるページ。
    /// 宮の先頭行の値の 4 番目の要素を宮の見出しに添える。</summary>
    private static void AddDomainReadingPages(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<ReadingLineDto> lines)
    {
        // Each row's Label names a palace, and its Value holds "item|score|result|…". With no rows
        // in this group, the chapter produces no page.
        var rows = lines.Where(l => l.Group == "八宮領域リーディング").ToList();
        if (rows.Count == 0) return;
        var p = ctx.Palette;
        // GroupBy keeps the order in which each palace first appears, and keeps the original row
        // order inside each palace.
        var palaces = rows.GroupBy(r => r.Label).ToList();
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "八宮×人生領域", "八宮ごとに総合・恋愛・仕事・金運・健康を点数と一言で読む");
                column.Item().PaddingTop(6).Text("点数は既存の方位採点（総合＝総合、恋愛＝恋愛、仕事＝交渉、金運＝求財、健康＝健康）で、判定は方位ナビと同じ基準（4点以上＝吉、-4点以下＝凶、それ以外＝平）です。一言は、その宮の八門の象意です。")
                    .FontSize(9f).LineHeight(1.5f).FontColor(p.SubInk);
                foreach (var palace in palaces)
                {
                    var first = palace.First();
                    var head = first.Value.Split('|');
                    // Only the first row's fourth field is used for the palace heading. If it is
                    // missing, the heading shows the palace name alone.
                    var composition = head.Length > 3 ? head[3] : "";
                    // Each palace block is kept whole on one page, so its title bar never
                    // separates from its table.
                    column.Item().PaddingTop(10).ShowEntire().Column(block =>
                    {
                        block.Item().Background(p.Navy).Padding(4).Text($"{palace.Key}\u3000{composition}")
                            .FontSize(9.6f).SemiBold().FontColor(Colors.White);
                        block.Item().Table(table =>
                        {
                            table.ColumnsDefinition(c => { c.ConstantColumn(40); c.ConstantColumn(34); c.ConstantColumn(34); c.RelativeColumn(); });
                            var rowIndex = 0;
                            foreach (var r in palace)
                            {
                                var value = r.Value.Split('|');
                                var label = value.Length > 0 ? value[0] : "";
                                var score = value.Length > 1 ? value[1] : "";
                                var result = value.Length > 2 ? value[2] : "";
                                // The colour depends only on the exact precomputed result text.
                                // Score and result share the colour, and any other result uses
                                // normal ink.
                                var resultColor = result == "吉" ? p.Navy : result == "凶" ? p.Enji : p.Ink;
                                var rowBackground = ctx.PremiumInnerPages && rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                                table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(3.5f).Text(label).FontSize(9).SemiBold();
                                table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(3.5f).AlignCenter().Text(score).FontSize(9).FontColor(resultColor);
                                table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(3.5f).AlignCenter().Text(result).FontSize(9).Bold().FontColor(resultColor);
                                table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(3.5f).Text(r.Note).FontSize(8.6f).LineHeight(1.4f);
                                rowIndex++;
                            }
                        });
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>八門・九星・八神の完全ガイドと、この盤で成立した格局のガイドを 1 つの章に並べる（該当行がなければ出力しない）。</summary>
    private static void AddCompleteGuidePages(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<ReadingLineDto> lines)
    {
        // Each tuple is a summary-line group key, the section title and the subtitle. Sections
        // print in this fixed order.
        var groups = new[]
        {
            ("八門完全ガイド", "八門（8）の完全ガイド", "休・生・傷・杜・景・死・驚・開の象意と、この盤での位置"),
            ("九星完全ガイド", "九星（9）の完全ガイド", "天蓬から天英までの象意と、この盤での位置"),
            ("八神完全ガイド", "八神（8）の完全ガイド", "直符・螣蛇・太陰・六合・白虎・玄武・九地・九天の象意と、この盤での位置"),
            ("格局ガイド（成立分）", "成立した格局の深掘り", "この盤で成立している格局のみを掲載（27種のうち該当分）")
        };
        // The page is skipped only when none of the four groups has any line.
        if (!groups.Any(g => lines.Any(l => l.Group == g.Item1))) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "八門・九星・八神の完全ガイド", "象意の全件と、この盤で成立した格局の深掘り");
                foreach (var (group, title, subtitle) in groups)
                {
                    var indexRows = lines.Where(l => l.Group == group).ToList();
                    if (indexRows.Count == 0) continue;
                    // The section title is put inside the first row's block, so the title always
                    // moves to a new page together with at least one entry.
                    var first = true;
                    foreach (var row in indexRows)
                    {
                        // A local snapshot of this row's flag, taken before first is cleared for
                        // the next row.
                        var withHeading = first;
                        first = false;
                        column.Item().PaddingTop(withHeading ? 14 : 7).ShowEntire().Column(item =>
                        {
                            if (withHeading)
                            {
                                item.Item().Text(title).FontSize(13).Bold().FontColor(p.Navy);
                                item.Item().Text(subtitle).FontSize(9).FontColor(p.SubInk);
                                item.Item().PaddingTop(3).PaddingBottom(7).LineHorizontal(0.8f).LineColor(p.Gold);
                            }
                            item.Item().Row(r =>
                            {
                                // The label sits on the left and the value is aligned to its
                                // baseline on the right, separated by a fixed 8-point gap.
                                r.AutoItem().Text(row.Label).FontSize(10.6f).Bold().FontColor(p.Enji);
                                r.ConstantItem(8);
                                r.RelativeItem().AlignBottom().Text(row.Value).FontSize(8.8f).FontColor(p.SubInk);
                            });
                            item.Item().PaddingTop(2).Text(row.Note).FontSize(9.2f).LineHeight(1.55f);
                        });
                    }
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// The summary, compatibility and direction/date editions use a fixed page order and ignore
    /// saved layout settings and the custom chapter.
    /// </summary>
    private static Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "要約版　鑑定書");
            AddStandardChartPage(container, request, ctx);
            // Groups are matched by exact name, so this table only shows lines whose groups carry
            // these names.
            PdfReportComponents.AddGroupTablePage(container, ctx, "盤の要点",
                "局数・値符・値使とテーマ別鑑定・方位ナビの要点", lines, ["盤の概要", "テーマ別鑑定", "方位ナビ"]);
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText,
                "鑑定の要点", "盤の概要とテーマ別鑑定の抜粋", ["盤の概要", "テーマ別鑑定"]);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "盤の概要");
        });
    }

    /// <summary>
    /// The chart page is called with empty secondary labels, so only the first SVG is drawn.
    /// </summary>
    private static Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");
            AddCompatibilityChartPage(container, request, ctx);
            PdfReportComponents.AddGroupTablePage(container, ctx, "お二人の相性",
                "日干の十干剋応・日支の六合と相性の傾向", lines, ["相性"]);
            // No heading filter is passed, in contrast to the summary edition, which restricts its
            // narrative to two sections.
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText,
                "相性の読み解き", "二人の日柱から見る相性の傾向");
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    private static Document BuildHoiTakujitsu(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "方位・択日鑑定書");
            AddHoiTakujitsuChartPage(container, request, ctx);
            // Combines the current-time direction scores and today's favourable time slots into
            // one table, in summary-line order.
            PdfReportComponents.AddGroupTablePage(container, ctx, "方位ナビ（今すぐ）",
                "現在時刻の時盤による8方位のスコアと、本日の吉時間帯",
                lines, ["方位ナビ（今すぐ）", "吉時間帯（本日）"]);
            PdfReportComponents.AddGroupTablePage(container, ctx, "択日候補",
                "指定期間の日盤走査による候補日", lines, ["択日候補"]);
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText,
                "方位・択日の読み解き", "吉方位と吉日の選び方");
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "方位ナビ（今すぐ）");
        });
    }

    /// <summary>
    /// The subtitle becomes the cover's Section text. Title, emblem and note are the same for every
    /// edition.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, ReportExportRequest request,
        PdfReportContext ctx, string subtitle)
    {
        PdfReportComponents.AddClassicCoverPage(container, ctx, request.CustomerName, request.Theme, request.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                Title: "奇　門　遁　甲　鑑　定　書",
                Subtitle: "―　時と方位が織りなす、吉凶の羅針盤　―",
                Emblem: "遁",
                Section: subtitle,
                Note: "本書は奇門遁甲（時家転盤・拆補法）に基づく鑑定の参考資料です。"));
    }

    private static void AddBasicInfoPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(120);
                        c.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    // The creation date is the local date at render time, so the PDF and the
                    // preview can differ if rendering crosses midnight.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                    .Text("奇門遁甲は、鑑定基準日時から局数・九星・八門・八神・天地盤の干を組み上げて9つの宮に配置し、値符・値使の位置と各宮の吉凶から、目的別の吉方位・吉時間・成立する格局を読み解く伝統技法です。奇門遁甲には複数の流派があり、本書は表紙および奥付に記載した流派の計算条件に基づいています。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Used by the standard and summary editions. The complete edition calls AddChartPage directly
    /// with the same labels but without the note.
    /// </summary>
    private static void AddStandardChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx) =>
        AddChartPage(container, request, ctx, "遁甲盤", "3×3九宮の盤面（値符・値使・九星・八門・八神・天地盤干）", "方位スコア（総合）", "択日カレンダー（総合）");

    private static void AddCompatibilityChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx) =>
        AddChartPage(container, request, ctx, "相性図解", "お二人の日柱から見る相性関係", "", "");

    private static void AddHoiTakujitsuChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx) =>
        AddChartPage(container, request, ctx, "遁甲盤", "方位・択日の判断根拠となる盤面", "方位スコア（今すぐ）", "択日カレンダー");

    /// <summary>
    /// The page is skipped when the list is null or every entry is blank. The first non-blank SVG
    /// is the main figure.
    /// </summary>
    private static void AddChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx,
        string heading, string subtitle, string secondLabel, string thirdLabel, bool showNote = true)
    {
        var chartSvgs = request.ChartSvgs;
        if (chartSvgs is null || chartSvgs.Count == 0) return;
        // Blank entries are removed first, so the secondary figures are chosen by position among
        // the non-blank SVGs, not among the original ones.
        var svgs = chartSvgs.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        if (svgs.Count == 0) return;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, heading, subtitle);
                const string boardNote =
                    "※ 図は鑑定結果から自動生成した実際の盤面・データです。方位スコアは八門・九星・八神・格局の吉凶を総合した本ソフトの指標で、行動の向きを選ぶ際の目安としてご覧ください。";
                column.Item().PaddingTop(8)
                    .Background(ctx.Palette.Washi).Border(1).BorderColor(ctx.Palette.Line).Padding(10)
                    .AlignCenter().Width(380)
                    .Svg(svgs[0]);
                // The second figure needs both a second SVG and a non-empty label. The third
                // additionally needs the second, because it is placed in the same row.
                if (svgs.Count > 1 && !string.IsNullOrEmpty(secondLabel))
                {
                    column.Item().PaddingTop(10).ShowEntire().Row(row =>
                    {
                        row.RelativeItem().Column(col =>
                        {
                            col.Item().Text(secondLabel).FontSize(11).SemiBold().FontColor(ctx.Palette.Navy);
                            col.Item().PaddingTop(4).Background(ctx.Palette.Washi).Border(1).BorderColor(ctx.Palette.Line).Padding(8).Svg(svgs[1]);
                        });
                        if (svgs.Count > 2 && !string.IsNullOrEmpty(thirdLabel))
                        {
                            // A 12-point spacer separates the two side-by-side figures, which
                            // share the remaining width equally.
                            row.ConstantItem(12);
                            row.RelativeItem().Column(col =>
                            {
                                col.Item().Text(thirdLabel).FontSize(11).SemiBold().FontColor(ctx.Palette.Navy);
                                col.Item().PaddingTop(4).Background(ctx.Palette.Washi).Border(1).BorderColor(ctx.Palette.Line).Padding(8).Svg(svgs[2]);
                            });
                        }
                    });
                }
                if (showNote)
                {
                    column.Item().PaddingTop(10).Text(boardNote).FontSize(9).FontColor(ctx.Palette.Navy);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Pairs a layout key with the action that renders the chapter into a document container.
    /// ApplyChapterLayout reorders these pairs by Key, and the edition builder calls Render on
    /// each.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);
}
