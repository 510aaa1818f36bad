/*
 * Extends the shell view-model with a twelve-month direction table, appointment registration with
 * revenue totals, PDF report preview and export, reading-text polishing, and helpers for the
 * assistant prompt and social posts. Preview and export both go through BuildPreviewRequest, which
 * picks a request builder by report kind and returns null when the data that kind needs has not
 * been computed yet, so callers only show a hint. The remembered preview kind lets a design change
 * re-render the same report. The practice-data methods wait synchronously on asynchronous
 * operations and turn failures into status text instead of letting them escape.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;
using KimonPro.Rulesets;
using KimonPro.Text;
using ReadingLineDto = FortuneKit.Application.Operations.ReadingLineDto;

namespace KimonPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // =========================================================
    // 六壬-月別の方位表（年盤と月盤の方位スコアを合わせた一年分の表）
    //
    // - 方位の評価は方位-択日（Houi）と同じ方位スコアラーに委譲します。
    // - 寄り所は方位（任意）か、方位なし（各月の最良方位）です。
    // =========================================================

    private Dictionary<Palace, int> ScoresOf(RikkouBoard board, HoiPurpose purpose)
    {
        // Scores every palace of the board's chart for the given purpose; ToDictionary throws if
        // the scorer returns the same palace twice.
        var scored = _hoiScorer.Score(board.Chart, purpose);
        return scored.Directions.ToDictionary(d => d.Palace, d => d.Score);
    }

    /// <summary>
    /// 一年間の月別方位表を作る。
    /// ・寄り所は方位（任意）か「方位なし」。方位なしのときは各月の最良方位を選ぶ。
    /// ・方位の評価は方位-択日（Houi）の判断画面と同じスコアラーで算出する。
    /// </summary>
    private void BuildRikkouMonths(DateOnly start, HoiPurpose purpose, KimonProfile profile)
    {
        // Clearing first means the table only ever holds the rows of the latest call.
        RikkouMonths.Clear();
        // A fixed target is used only when the selected name is one of the offered options and not
        // the "any direction" entry; the palace is found by reverse lookup in the direction-name
        // map, and First throws if no entry carries that name.
        Palace? target = RikkouDirectionOptions.Contains(RikkouTargetDirection)
            && RikkouTargetDirection != RikkouAnyDirection
            ? PalaceGeography.DirectionName.First(kv => kv.Value == RikkouTargetDirection).Key
            : null;

        // Noon on the start date is the moment handed to both board calculations.
        var cursor = start.ToDateTime(new TimeOnly(12, 0));
        // Each pass covers one month board's validity range rather than a calendar month, so the
        // twelve rows follow the board boundaries.
        for (int i = 0; i < 12; i++)
        {
            // 年盤と月盤
            var yearBoard = _rikkouCalculator.CalculateYear(cursor, profile);
            var monthBoard = _rikkouCalculator.CalculateMonth(cursor, profile);
            var yearScores = ScoresOf(yearBoard, purpose);
            var monthScores = ScoresOf(monthBoard, purpose);

            // With no target, palaces are ranked by the verdict rank of their year and month
            // scores, and ties go to the larger sum; for example, with equal verdict ranks, year 1
            // + month 5 = 6 beats year 3 + month 2 = 5. Only yearScores' keys are iterated, so
            // monthScores must contain each of those palaces or the indexer throws.
            var best = target ?? yearScores.Keys
                .OrderByDescending(p => RikkouVerdict.Rank(RikkouVerdict.Of(yearScores[p], monthScores[p])))
                .ThenByDescending(p => yearScores[p] + monthScores[p]).First();
            int y = yearScores[best], m = monthScores[best];
            var pillars = monthBoard.Chart.Pillars;

            // The range label prints the day before ValidTo as the last day, and IsTarget
            // is true on every row whenever a fixed target was chosen.
            RikkouMonths.Add(new RikkouMonthRow(
                MonthLabel: RikkouLabels.GanZhi(pillars.Month) + "月",
                PeriodLabel: $"{monthBoard.ValidFrom:M/d}〜{monthBoard.ValidTo.AddDays(-1):M/d}",
                JuLabel: RikkouLabels.Ju(yearBoard.Chart),
                DirectionName: PalaceGeography.DirectionOf(best),
                YearScore: y, MonthScore: m, Total: y + m,
                Verdict: RikkouVerdict.Of(y, m),
                IsTarget: target is not null));
            // The next pass starts from the day after this board's ValidTo, which chains the month
            // boards end to end.
            cursor = monthBoard.ValidTo.AddDays(1);
        }
    }

    /// <summary>
    /// Maps a date to its one-character weekday label; Saturday is reached through the default arm.
    /// </summary>
    private static string WeekdayLabel(DateOnly date) => date.DayOfWeek switch
    {
        DayOfWeek.Sunday => "日",
        DayOfWeek.Monday => "月",
        DayOfWeek.Tuesday => "火",
        DayOfWeek.Wednesday => "水",
        DayOfWeek.Thursday => "木",
        DayOfWeek.Friday => "金",
        _ => "土",
    };

    // =========================================================
    // 相談室: 予約-売上の管理
    // =========================================================

    public ObservableCollection<AppointmentDto> Appointments { get; } = new();
    /// <summary>
    /// Rebuilt in full by RefreshRevenue each time totals are recomputed.
    /// </summary>
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; } = new();

    /// <summary>予約の相談テーマ候補。</summary>
    public IReadOnlyList<string> ReadingThemeOptions { get; } = KimonCockpitThemes.Labels;

    /// <summary>
    /// The toolkit generates AddAppointmentCommand from this method.
    /// </summary>
    [RelayCommand]
    private void AddAppointment()
    {
        // TryParse follows the current culture, so the format named in the message is a hint and
        // is not enforced.
        if (!DateTime.TryParse(NewAppointmentDate, out var when))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        // An empty or non-numeric fee leaves fee at 0, and the appointment is still registered.
        _ = int.TryParse(NewAppointmentFee, out var fee);
        // The typed name wins; otherwise the selected customer's name, and otherwise a fixed
        // placeholder.
        var name = !string.IsNullOrWhiteSpace(NewAppointmentName)
            ? NewAppointmentName.Trim()
            : SelectedCustomer?.DisplayName ?? "新規予約";
        try
        {
            // Blocks until creation finishes; a failure there, or a null theme at Trim, ends up in
            // the catch below.
            var created = _createAppointment
                .ExecuteAsync(new CreateAppointmentRequest(
                    name, new DateTimeOffset(when), fee, NewAppointmentTheme.Trim(), "予約", ""))
                .GetAwaiter().GetResult();
            // Inserting at index 0 keeps the newest registration at the top of the list.
            Appointments.Insert(0, created);
            // Revenue is recomputed after every successful insert. Only the name field is cleared,
            // so date, fee and theme carry over to the next entry.
            RefreshRevenue();
            NewAppointmentName = "";
            StatusMessage = $"予約「{name}（{when:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "予約の登録に失敗しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Runs initialization before listing, then replaces the appointment list with what the list
    /// operation returns for the argument 50.
    /// </summary>
    private void LoadPractice()
    {
        try
        {
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            Appointments.Clear();
            foreach (var appointment in _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult())
            {
                Appointments.Add(appointment);
            }
            // Revenue is refreshed only when loading succeeded; any exception leaves the list in
            // whatever state it reached.
            RefreshRevenue();
        }
        catch
        {
            // 未接続時は静かに無視
        }
    }

    /// <summary>
    /// Builds the one-line summary and then refills the monthly rows from the operation called with
    /// 12. On any failure the summary shows a fallback text, and the monthly rows may be left
    /// partly filled.
    /// </summary>
    private void RefreshRevenue()
    {
        try
        {
            var summary = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            // N0 prints whole numbers with group separators in the current culture, e.g. 123456
            // becomes "123,456".
            RevenueSummaryText = $"今月 {summary.MonthCount} 件 / 今月売上 {summary.MonthRevenue:N0} 円 - 通算 {summary.TotalCount} 件 / {summary.TotalRevenue:N0} 円 - 今後の予約 {summary.UpcomingCount} 件";
            MonthlyRevenue.Clear();
            foreach (var entry in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
            {
                MonthlyRevenue.Add(entry);
            }
        }
        catch
        {
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }

    // ---- 鑑定書-PDF プレビュー-作成 ----

    public ObservableCollection<byte[]> PreviewPages { get; } = new();

    /// <summary>プレビュー-出力の種類("summary"=要点-"hoi"=方位ナビ など)を鑑定書の種類へ変換する。</summary>
    private static ReportExportKind MapPreviewKind(string kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.GuardianSummary,
        "compatibility" => ReportExportKind.KimonCompatibility,
        "hoi" or "takujitsu" or "houi" or "方位" or "択日" => ReportExportKind.HoiTakujitsu,
        "完全" or "complete" => ReportExportKind.HoiTakujitsu,
        _ => ReportExportKind.FullReading,
    };

    /// <summary>完全鑑定書（プロプレミアム限定）を表す種類か。</summary>
    private static bool IsCompleteKind(string kind) =>
        (kind ?? "").Trim().ToLowerInvariant() is "complete" or "完全";

    /// <summary>
    /// 完全鑑定書のPDF要求（プロプレミアム限定）。
    /// 鑑定未実行、または選択中のプロファイルが鑑定時と異なるときは null。
    /// </summary>
    private ReportExportRequest? BuildCompleteRequest()
    {
        // Null for the non-premium edition, when no reading has been run, or when the selected
        // profile differs from the one the reading used; ExportPdfReportAsync turns null into a
        // message.
        if (!AppEdition.IsPremium) return null;
        if (Presenter is null) return null;
        var document = Presenter.Document;
        var profile = CurrentSelectedProfile();
        if (profile.Id != document.Subject.ProfileId) return null;
        // Rows of the complete report become report lines, and the premium chapter lines are
        // appended after them.
        var complete = KimonCompleteReport.Build(document, profile, _takujitsuScanner);
        var lines = complete.Rows.Select(r =>
                new ReadingLineDto(r.Group, r.Label, r.Value, r.Note)).ToList();
        lines.AddRange(BuildPremiumChapterLines(document));
        // The temp folder is only a placeholder directory; export replaces OutputDirectory with
        // the chosen folder.
        return new ReportExportRequest(
            document.Subject.DisplayName, "完全鑑定書", SelectedRuleSetName,
            complete.ReadingText, lines, Path.GetTempPath(), ReportExportKind.HoiTakujitsu,
            CurrentProfile(),
            BuildReportSvgs(Presenter),
            IsTrial,
            DesignThemeId: SelectedDesignThemeId);
    }

    /// <summary>
    /// Flattens a reading document into group/label/value/note lines in a fixed order: overview,
    /// special flags, one line per palace, global patterns, themes, then direction navigation.
    /// </summary>
    private static IReadOnlyList<ReadingLineDto> BuildReportLines(KimonReadingDocument doc)
    {
        var lines = new List<ReadingLineDto>
        {
            new("盤の概要", "盤種", ChartPresenter.BanKindLabel(doc.Chart.Kind), ""),
            new("盤の概要", "局数",
                $"{ChartPresenter.DunLabel(doc.Chart.Dun)}{doc.Overview.JuNumber}局-{ChartPresenter.YuanLabel(doc.Overview.Yuan)}", ""),
            new("盤の概要", "符頭-旬首",
                $"{doc.Overview.FuTouKanji}日-{doc.Overview.XunshuGiKanji}", ""),
            new("盤の概要", "値符", doc.Overview.ZhiFuText, ""),
            new("盤の概要", "値使", doc.Overview.ZhiShiText, ""),
        };
        foreach (var flag in doc.Overview.SpecialFlagTexts)
        {
            lines.Add(new ReadingLineDto("盤の概要", "特記", flag, ""));
        }
        foreach (var palace in doc.Palaces)
        {
            lines.Add(new ReadingLineDto("宮別の読み",
                palace.PalaceNameKanji,
                $"{palace.StarName}-{palace.DoorName}-{palace.DeityName}", palace.ReadingText));
        }
        foreach (var kakkyoku in doc.GlobalKakkyoku)
        {
            lines.Add(new ReadingLineDto("全局格", kakkyoku.Name, kakkyoku.Kind, kakkyoku.Meaning));
        }
        foreach (var theme in doc.Themes)
        {
            lines.Add(new ReadingLineDto("テーマ別鑑定", theme.ThemeLabel, theme.Level, $"{theme.LeadText} {theme.ConclusionText}"));
        }
        foreach (var nav in doc.HoiNav)
        {
            lines.Add(new ReadingLineDto("方位ナビ", nav.PurposeLabel,
                $"{nav.BestPalaceName}-{nav.BestDirectionName}-{nav.Level}", nav.NavText));
        }
        return lines;
    }

    // ---- 方位ナビ-択日の鑑定書 ----

    private IReadOnlyList<ReadingLineDto> BuildHoiTakujitsuReportLines()
    {
        // Builds the line table for the direction and date report from the bound direction,
        // time-slot and date collections, in that order.
        var lines = new List<ReadingLineDto>();
        foreach (var direction in HoiDirections)
        {
            lines.Add(new ReadingLineDto("方位ナビ（今すぐ）",
                $"{direction.PalaceName}-{direction.DirectionName}", $"{direction.Score}点-{direction.LevelLabel}", direction.IsBest ? "最良方位" : ""));
        }
        foreach (var slot in HoiTimeSlots)
        {
            lines.Add(new ReadingLineDto("吉時間帯（本日）",
                slot.TimeRangeLabel, $"{slot.PalaceName}-{slot.DirectionName}", $"{slot.Score}点"));
        }
        foreach (var day in TakujitsuDays)
        {
            lines.Add(new ReadingLineDto("択日候補",
                $"{day.DateLabel}({day.WeekdayLabel})", $"{day.Score}点", ""));
        }
        return lines;
    }

    /// <summary>
    /// The text version lists every direction but only the first ten candidate dates.
    /// </summary>
    private string BuildHoiTakujitsuReportText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("【方位ナビ（今すぐ）】");
        sb.AppendLine(
            $"{HoiComputedAt:yyyy年M月d日 HH時mm分}時点の時盤による算出です（目的: {HoiPurposeLabel}）。");
        foreach (var direction in HoiDirections)
        {
            sb.AppendLine($"- {direction.PalaceName}（{direction.DirectionName}）: {direction.Score}点-{direction.LevelLabel}{(direction.IsBest ? "（最良方位）" : "")}");
        }
        sb.AppendLine();
        sb.AppendLine("【択日候補】");
        sb.AppendLine(TakujitsuStatus);
        foreach (var day in TakujitsuDays.Take(10))
        {
            sb.AppendLine($"- {day.DateLabel}({day.WeekdayLabel}): {day.Score}点");
        }
        return sb.ToString();
    }

    /// <summary>
    /// プレビューとPDF出力で共通の鑑定書要求を作る。
    /// 算出済みでなければ null（出力側が案内を出す）。
    /// </summary>
    private ReportExportRequest? BuildPreviewRequest(string kind)
    {
        // The complete kind is checked before mapping because MapPreviewKind would otherwise treat
        // it as an ordinary direction and date report.
        if (IsCompleteKind(kind)) return BuildCompleteRequest();
        var reportKind = MapPreviewKind(kind);
        // A compatibility report needs the last compatibility result; without one there is nothing
        // to render.
        if (reportKind == ReportExportKind.KimonCompatibility)
        {
            var compat = LastCompatibility;
            if (compat is null) return null;
            var profile = CurrentProfile();
            return new ReportExportRequest(
                $"{compat.Subject.PersonA.DisplayName}様-{compat.Subject.PersonB.DisplayName}様", "相性鑑定", SelectedRuleSetName, BuildCompatibilityReadingText(compat),
                BuildCompatibilityReportLines(compat), Path.GetTempPath(), reportKind, profile,
                new[] { KimonChartSvgBuilder.CompatibilitySvg(
                    compat.Subject.PersonA.DisplayName, compat.Subject.PersonB.DisplayName, compat) },
                IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }
        if (reportKind == ReportExportKind.HoiTakujitsu)
        {
            // A direction and date report needs at least one direction or one candidate date; the
            // chart SVG is an empty string when no reading is shown.
            if (HoiDirections.Count == 0 && TakujitsuDays.Count == 0) return null;
            var profile = CurrentProfile();
            var chartSvg = Presenter is null ? "" : KimonChartSvgBuilder.ChartGridSvg(Presenter);
            return new ReportExportRequest(
                Presenter?.Document.Subject.DisplayName ?? IntakeDisplayName,
                "方位ナビ-択日", SelectedRuleSetName, BuildHoiTakujitsuReportText(),
                BuildHoiTakujitsuReportLines(), Path.GetTempPath(), reportKind, profile,
                new[] { chartSvg,
                    KimonChartSvgBuilder.HoiScoreSvg(HoiDirections.ToList(), HoiPurposeLabel),
                    KimonChartSvgBuilder.TakujitsuCalendarSvg(
                        TakujitsuDays.ToList(), HoiTimeSlots.ToList(), TakujitsuPurposeLabel) },
                IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }
        // Reading reports need a presenter and non-blank preview text; the body prefers the edited
        // text over the generated preview.
        if (Presenter is null || string.IsNullOrWhiteSpace(PreviewText)) return null;
        return new ReportExportRequest(
            Presenter.Document.Subject.DisplayName,
            HoiPurposeCatalog.Label(Presenter.Document.Subject.PrimaryPurpose), SelectedRuleSetName,
            ReadingEditorText ?? PreviewText ?? "",
            [.. BuildReportLines(Presenter.Document), .. BuildPremiumChapterLines(Presenter.Document)],
            Path.GetTempPath(), reportKind, CurrentProfile(), BuildReportSvgs(Presenter),
            IsTrial,
            DesignThemeId: SelectedDesignThemeId);
    }

    /// <summary>
    /// 表示する鑑定書の全ページをPDF出力と同じ描画で取得する。
    /// kind=プレビューする種類（summary/hoi など）。出力物と表示を同一結果に保つ。
    /// </summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // Re-entrancy guard: a call made while rendering is under way returns at once.
        if (IsPreviewBusy) return;
        // A blank kind reuses the last one, so parameterless calls and theme changes re-render the
        // same report.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var request = BuildPreviewRequest(_previewKind);
        if (request is null)
        {
            PreviewStatus = "プレビューは鑑定実行-相性計算-方位ナビ算出のいずれか後に表示できます。";
            return;
        }
        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // Rendering runs on the thread pool so the UI thread stays free; each page comes back
            // as a byte array.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            // Pages are replaced only after rendering succeeds, so an error keeps the previous
            // pages on screen.
            PreviewPages.Clear();
            foreach (var page in pages) PreviewPages.Add(page);
            // The status names the selected design, falling back to the default label when the id
            // matches no option.
            var themeName = PdfDesignThemeOptions
                .FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ - デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = "プレビュー生成でエラー: " + ex.Message;
        }
        finally
        {
            // Cleared in finally so an exception cannot leave previews blocked.
            IsPreviewBusy = false;
        }
    }

    /// <summary>デザイン変更時、プレビュー表示中なら再生成する。</summary>
    protected override void OnDesignThemeChanged()
    {
        // Re-renders only when previews are shown or being generated; otherwise a theme change
        // does nothing here.
        if (PreviewPages.Count > 0 || IsPreviewBusy) _ = RefreshPreviewAsync(_previewKind);
    }

    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        // Export uses the kind passed in, not the remembered preview kind; a null kind reaches the
        // default arm and maps to a full reading.
        var reportKind = MapPreviewKind(kind);
        var request = BuildPreviewRequest(kind);
        if (request is null)
        {
            // For the complete report, a null request is explained by edition first, then by the
            // missing reading.
            if (IsCompleteKind(kind))
            {
                PdfStatusMessage = AppEdition.IsPremium
                    ? "完全鑑定書は鑑定実行後に作成できます。"
                    : "完全鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
                return;
            }
            PdfStatusMessage = reportKind switch
            {
                ReportExportKind.KimonCompatibility => "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。",
                ReportExportKind.HoiTakujitsu => "方位-択日の鑑定書は、看板画面で算出してから作成できます。",
                _ => "PDFは鑑定実行後に作成できます。",
            };
            return;
        }
        // 毎回確認する設定なら保存先を選ばせ、選んだ場所を次回の保存先として記録する。
        var folder = string.IsNullOrWhiteSpace(PdfSaveFolder)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName, "PDF")
            : PdfSaveFolder;
        // When asking each time, cancelling returns before any folder setting is changed.
        if (AskPdfLocationEachTime)
        {
            var chosen = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (chosen is null) { PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }
            folder = chosen;
        }
        // The folder used is stored as both the current and the last PDF folder before export
        // runs, so it is kept even if export fails.
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);
        try
        {
            // 保存先を決定したフォルダで上書きする
            request = request with { OutputDirectory = folder };
            // The record copy above carries the chosen folder; the result message and output path
            // go to the PDF status, and the message alone to the general status.
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = $"{result.Message}\n{result.OutputPath}";
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // Edited text is preferred over the generated preview; the polished text replaces the
        // editor contents and the returned mode is shown as status.
        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }
        var polished = await _polishText.ExecuteAsync(source);
        ReadingEditorText = polished.Text;
        StatusMessage = polished.Mode;
    }

    /// <summary>
    /// The prompt is fixed rules, then a glossary excerpt chosen for the question, then the summary
    /// of the last reading when one exists.
    /// </summary>
    protected override string BuildAssistantSystemPrompt(string question)
    {
        var sb = new StringBuilder();
        sb.AppendLine("あなたは奇門遁甲プロ鑑定ソフトの使い方案内-用語解説アシスタントです。");
        sb.AppendLine("回答はこのソフトの機能、奇門遁甲の用語、以下に示す現在表示中の盤面の情報のみを根拠にしてください。");
        sb.AppendLine("価格-医療-法律-投資等の専門判断は行わず、必要な場合はその旨を案内してください。");
        sb.AppendLine();
        sb.AppendLine("【用語辞典（抜粋）】");
        foreach (var entry in SelectRelevantGlossary(question))
        {
            sb.AppendLine($"- {entry.Term}: {entry.Meaning}");
        }
        if (_lastDocument is not null)
        {
            sb.AppendLine();
            // 表示中の盤面の要約を添える
            sb.AppendLine(_lastDocument.AiSummary);
        }
        return sb.ToString();
    }

    /// <summary>質問に語が含まれる用語を優先し、該当がなければ基本用語を使う（プロンプト長の制御）。</summary>
    private static IReadOnlyList<GlossaryEntry> SelectRelevantGlossary(string question)
    {
        // Contains is an ordinal, case-sensitive substring test, so a term counts only if it
        // appears verbatim in the question; with no match, the first eight entries are used.
        var matched = MasterCatalog.Glossary
            .Where(g => question.Contains(g.Term))
            .ToList();
        return matched.Count > 0 ? matched : MasterCatalog.Glossary.Take(8).ToList();
    }

    /// <summary>
    /// The summary carries only chart-level facts and never the subject's name; it is null when no
    /// reading has been run.
    /// </summary>
    protected override string? BuildSocialPostTopicSummary()
    {
        if (_lastDocument is null) return null;
        var doc = _lastDocument;
        var sb = new StringBuilder();
        sb.Append($"占術: 奇門遁甲");
        sb.Append($"/盤種: {ChartPresenter.BanKindLabel(doc.Chart.Kind)}");
        sb.Append($"/局: {ChartPresenter.DunLabel(doc.Chart.Dun)}{doc.Overview.JuNumber}局-{ChartPresenter.YuanLabel(doc.Overview.Yuan)}");
        sb.Append($"/値符: {doc.Overview.ZhiFuText}/値使: {doc.Overview.ZhiShiText}");
        // The overall fortune level is appended only when a theme labelled "総合" exists.
        var general = doc.Themes.FirstOrDefault(t => t.ThemeLabel == "総合");
        if (general is not null) sb.Append($"/総合運: {general.Level}");
        return sb.ToString();
    }

    protected override IReadOnlyList<string>? SocialPostHashtagSeeds { get; } = ["奇門遁甲", "kimon", "dragonfish"];

    /// <summary>
    /// Collects the reading subject's name and the selected customer's name, skipping blanks and
    /// duplicates, so generated posts can exclude them; null when neither exists.
    /// </summary>
    protected override IReadOnlyList<string>? SocialPostForbiddenTerms
    {
        get
        {
            var terms = new List<string>();
            var docName = _lastDocument?.Subject.DisplayName;
            if (!string.IsNullOrWhiteSpace(docName)) terms.Add(docName);
            var customerName = SelectedCustomer?.DisplayName;
            if (!string.IsNullOrWhiteSpace(customerName) && !terms.Contains(customerName)) terms.Add(customerName);
            return terms.Count > 0 ? terms : null;
        }
    }
}
