/*
 * Drives the main window's reading workflow, from intake validation through to every screen that
 * shows a chart. Intake fields become a reading request, which the composer turns into a reading
 * document. The document then goes through ApplyDocument into LastDocument, whose setter is the
 * single point that refreshes the library, direction wheel, live cockpit, mail pack, presentation,
 * rule-set comparison and fortune lists. The yearly, monthly and daily lists each compose a fresh
 * day chart per entry rather than reusing the current document. The edition flags decide what is
 * added: premium builds get the direction wheel and chapter text, and trial builds get a footer
 * appended to narratives.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Presentation.ViewModels;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;
using KimonPro.Rulesets;
using KimonPro.Text;

namespace KimonPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Maps each screen to its Japanese window title; any screen not listed falls back to the
    /// product name.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動-自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力-鑑定実行",
        AppScreen.ChartWorkbench => "遁甲盤ワークベンチ",
        AppScreen.ChartDetails => "宮別詳細",
        AppScreen.FortuneCycles => "運勢（年運-月運-日運）",
        AppScreen.RuleSetComparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.RuleSetSettings => "流派-マスタ設定",
        AppScreen.MasterDataManagement => "マスタ管理",
        AppScreen.Practice => "予約-方位ナビ-択日-実務ツール",
        AppScreen.AiAssistant => "AIアシスタント（使い方-用語の案内）",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.Settings => "設定-バックアップ-ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード",
        _ => ProductName
    };
    /// <summary>
    /// Keeps the side navigation highlight consistent with SelectedScreen, including screens that
    /// have no navigation entry of their own.
    /// </summary>
    private void SyncNavSelection()
    {
        // 認証系の画面は一覧に無いので、体験版は鑑定入力、製品版はダッシュボードで標示する。どれにも当たらなければ一覧先頭に揃える
        var startFallback = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;
        var target = NavParent(SelectedScreen);
        // The flag is raised only for the duration of the assignment, and finally clears it even
        // if the assignment throws.
        _isSyncingNav = true;
        try
        {
            // There are three levels of fallback: the mapped screen, then the edition's start
            // screen, then the first item; the result is null only when NavItems is empty.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                            ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                            ?? NavItems.FirstOrDefault();
        }
        finally { _isSyncingNav = false; }
    }

    /// <summary>The navigation item a screen is shown under.</summary>
    private AppScreen NavParent(AppScreen screen) => screen switch
    {
        AppScreen.FirstRunDiagnostics or AppScreen.ManualActivation => IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard,
        // サブ画面はサイドナビに項目がないので親項目で標示する
        AppScreen.ChartDetails => AppScreen.ChartWorkbench,
        AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
        _ => screen
    };

    /// <summary>
    /// Bound to navigation buttons with the target screen as the command parameter.
    /// </summary>
    [RelayCommand]
    private void Navigate(AppScreen screen) => SelectedScreen = screen;

    public IReadOnlyList<string> BanKindOptions { get; }
    public IReadOnlyList<string> PurposeOptions { get; }

    /// <summary>
    /// Returns null with a user-facing message in error when the name is blank or the date cannot
    /// be read; otherwise error stays null.
    /// </summary>
    private KimonReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(IntakeDisplayName))
        {
            error = "氏名を入力してください。";
            return null;
        }
        if (!TryParseMoment(IntakeMomentDateText, IntakeMomentTimeText, out var moment))
        {
            error = "鑑定基準日時は yyyy/MM/dd と HH:mm 形式で入力してください。";
            return null;
        }
        // Any label other than exactly 日盤, including null, selects the hour chart.
        var kind = SelectedBanKindLabel == "日盤" ? BanKind.Hi : BanKind.Toki;
        var purpose = HoiPurposeCatalog.Parse(SelectedPurposeLabel);
        var profile = CurrentSelectedProfile();
        var baseDate = DateOnly.FromDateTime(moment);
        // The last request argument is the base day plus 14, so a base on the 1st of a month gives
        // the 15th.
        var interval = baseDate.AddDays(14);
        return new KimonReadingRequest(IntakeDisplayName.Trim(), SelectedCustomer?.CustomerId,
            moment, kind, profile, purpose, baseDate, interval);
    }

    /// <summary>日付が読めなければ失敗。時刻が空や不正なら正午として扱う</summary>
    private static bool TryParseMoment(string dateText, string timeText, out DateTime moment)
    {
        moment = default;
        // DateOnly.TryParse uses the current culture, so accepted date formats follow the
        // machine's settings.
        if (!DateOnly.TryParse(dateText, out var date)) return false;
        var time = TimeOnly.TryParse(timeText, out var t) ? t : new TimeOnly(12, 0);
        moment = date.ToDateTime(time);
        return true;
    }

    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // Composition runs only after validation passes, so the composer never sees a blank name
        // or an unreadable date.
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null)
        {
            // Here the request is null, and BuildReadingRequestFromIntake always sets error on
            // that path, which is why the null-forgiving operator holds.
            StatusMessage = error!;
            return;
        }
        try
        {
            // The composer runs on a worker thread, and the result is applied after the await so
            // that bound properties change on the calling context.
            ApplyDocument(await Task.Run(() => _readingComposer.Compose(request)));
            if (SelectedCustomer is not null)
            {
                try
                {
                    // A session is recorded only when a customer is selected. The purpose is
                    // stored as its display label and the remaining text fields are left empty.
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId, request.Profile.Id,
                        HoiPurposeCatalog.Label(request.PrimaryPurpose),
                        "", "", "", "", ""));
                }
                catch { }
            }
            // This message is set only after composition and the optional session recording
            // complete; a failure inside the session recording does not prevent it.
            StatusMessage = "鑑定を実行しました。";
            // Jumps to the chart workbench so the new chart is shown right away.
            SelectedScreen = AppScreen.ChartWorkbench;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// A silent variant of ExecuteReadingAsync: invalid input or a failed composition leaves the
    /// previous document in place, and no session is recorded.
    /// </summary>
    public void RecomputeChart()
    {
        var request = BuildReadingRequestFromIntake(out _);
        if (request is null) return;
        try
        {
            var doc = _readingComposer.Compose(request);
            ApplyDocument(doc);
        }
        catch { }
    }

    private void ApplyDocument(KimonReadingDocument document)
    {
        // The narrative is built once and reused for both the preview and, when needed, the
        // editor.
        var narrative = BuildReadingNarrative(document);
        PreviewText = ApplyTrialTextCap(narrative);
        // 別の方の盤に切り替わったときだけエディタを上書きする。注釈を加えた文を開き直しても
        // 元に戻らず、うっかり編集を捨てるのはPDFに出る文に響くので守っておく
        var subjectKey = document.Subject.SubjectKey;
        if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
            ReadingEditorText = ApplyTrialTextCap(narrative);
        // The key is stored after the comparison so that the next document is checked against this
        // subject.
        _readingSubjectKey = subjectKey;
        // Assigned last so that the presenter refresh triggered by the setter sees the already
        // updated preview and editor texts.
        LastDocument = document;
    }

    public KimonReadingDocument? LastDocument
    {
        get => _lastDocument;
        private set
        {
            // SetProperty returns false when the value is unchanged, so assigning the same
            // document again does not rerun the refresh.
            if (!SetProperty(ref _lastDocument, value)) return;
            RefreshPresenter();
        }
    }

    /// <summary>
    /// Pushes the current document, or null, to every dependent view. The presenter is rebuilt
    /// here, and the comparison and fortune lists are recomputed.
    /// </summary>
    private void RefreshPresenter()
    {
        Library.SetDocument(_lastDocument);
        RefreshDirectionWheel();
        RefreshLiveCockpit();
        MailReadingPack?.SetDocument(_lastDocument);
        Presentation.SetDocument(_lastDocument);
        // With no document, the presenter is cleared rather than kept stale.
        Presenter = _lastDocument is null ? null : new ChartPresenter(_lastDocument);
        RebuildRuleSetComparison();
        RefreshFortuneCycles();
    }
    public string? DirectionWheelSvg
    {
        get => _directionWheelSvg;
        private set
        {
            if (SetProperty(ref _directionWheelSvg, value))
                OnPropertyChanged(nameof(HasDirectionWheel));
        }
    }

    /// <summary>
    /// True only when the SVG text is non-empty, so the empty string set for non-premium builds
    /// hides the wheel.
    /// </summary>
    public bool HasDirectionWheel => !string.IsNullOrEmpty(_directionWheelSvg);
    private void RefreshDirectionWheel()
    {
        // 有料版でない版では方位盤を計算も描画もしない
        if (!AppEdition.IsPremium || _lastDocument is null) { DirectionWheelSvg = ""; return; }
        // The wheel is computed from the document and then rendered to SVG text.
        var wheel = KimonDirectionWheel.Build(_lastDocument);
        DirectionWheelSvg = KimonChartSvgBuilder.DirectionWheelSvg(wheel);
    }

    /// <summary>ライブ鑑定の本文はデスク側と同じ鑑定文から作る。有料版以外は空</summary>
    private void RefreshLiveCockpit()
    {
        // Reuses the same static narrative builder as the desk preview, so both show identical
        // text, without the trial footer.
        var narrative = AppEdition.IsPremium && _lastDocument is not null
            ? BuildReadingNarrative(_lastDocument)
            : "";
        LiveCockpit.SetDocument(_lastDocument, narrative);
    }

    /// <summary>有料版の章立て鑑定文。有料版以外では空</summary>
    private IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildPremiumChapterLines(KimonReadingDocument doc)
    {
        // Every call returns a new empty array, so callers can treat the result uniformly without
        // checking the edition.
        if (!AppEdition.IsPremium) return Array.Empty<FortuneKit.Application.Operations.ReadingLineDto>();
        // Order of the chapters is fixed: wheel rows first, then the domain reading, then the
        // complete guide.
        var rows = new List<KimonPremiumChapterRow>();
        rows.AddRange(KimonPremiumChapters.BuildWheelRows(KimonDirectionWheel.Build(doc)));
        rows.AddRange(KimonPremiumChapters.BuildDomainReading(doc, _premiumText));
        rows.AddRange(KimonPremiumChapters.BuildCompleteGuide(doc, _premiumText));
        // Each chapter row maps field for field to the shared line DTO.
        return rows.Select(r => new FortuneKit.Application.Operations.ReadingLineDto(
            r.Group, r.Label, r.Value, r.Note)).ToList();
    }

    /// <summary>PDFへ載せる盤図。有料版だけは方位盤図を後ろへ足す</summary>
    private IReadOnlyList<string> BuildReportSvgs(ChartPresenter presenter)
    {
        // Standard chart SVGs come first; in premium builds the direction wheel is appended as the
        // final page.
        var chartSvgs = KimonChartSvgBuilder.Build(presenter);
        if (!AppEdition.IsPremium) return chartSvgs;
        return [.. chartSvgs, KimonChartSvgBuilder.DirectionWheelSvg(KimonDirectionWheel.Build(presenter.Document))];
    }


    /// <summary>体験版では鑑定文の末尾に案内文を添える</summary>
    private string? ApplyTrialTextCap(string? text)
    {
        // Null or empty text is returned unchanged, so the footer never appears on its own.
        if (!IsTrial || string.IsNullOrEmpty(text)) return text;
        return text + TrialTextFooterNotice;
    }

    /// <summary>
    /// Sections are always written in a fixed order: overview, palaces, themes and direction
    /// navigation. The global-pattern section appears only when patterns exist, and the
    /// date-selection section only when that data exists. The deep reading is always appended at
    /// the end.
    /// </summary>
    public static string BuildReadingNarrative(KimonReadingDocument doc)
    {
        var sb = new StringBuilder();
        var banKind = ChartPresenter.BanKindLabel(doc.Chart.Kind);
        sb.AppendLine("【盤の概要】");
        // The moment is formatted with year, month, day, hour and minute, followed by the solar
        // term name.
        sb.AppendLine($"{doc.Subject.DisplayName} 様の{banKind}（{doc.Chart.Moment:yyyy年M月d日 HH時mm分}-{doc.Overview.SolarTermName}）です。");
        sb.AppendLine($"{ChartPresenter.DunLabel(doc.Chart.Dun)}{doc.Overview.JuNumber}局-{ChartPresenter.YuanLabel(doc.Overview.Yuan)}。値符は{doc.Overview.ZhiFuText}、値使は{doc.Overview.ZhiShiText}です。");
        foreach (var flag in doc.Overview.SpecialFlagTexts) sb.AppendLine(flag);
        sb.AppendLine();
        sb.AppendLine("【宮別の読み】");
        foreach (var p in doc.Palaces) sb.AppendLine($"- {p.ReadingText}");
        sb.AppendLine();
        if (doc.GlobalKakkyoku.Count > 0)
        {
            sb.AppendLine("【全局格】");
            foreach (var g in doc.GlobalKakkyoku) sb.AppendLine($"- {g.Name}（{g.Kind}）: {g.Meaning}");
            sb.AppendLine();
        }
        sb.AppendLine("【テーマ別鑑定】");
        foreach (var th in doc.Themes)
        {
            sb.AppendLine($"■{th.ThemeLabel}（{th.Level}）");
            sb.AppendLine(th.LeadText);
            sb.AppendLine(th.ConclusionText);
        }
        sb.AppendLine();
        sb.AppendLine("【方位ナビ】");
        foreach (var nav in doc.HoiNav) sb.AppendLine($"- {nav.PurposeLabel}: {nav.BestPalaceName}（{nav.BestDirectionName}）{nav.Level} - {nav.NavText}");
        var takujitsu = doc.Takujitsu;
        if (takujitsu is not null)
        {
            sb.AppendLine();
            sb.AppendLine("【択日】");
            // At most five candidate days are listed, in the order the document supplies them.
            foreach (var c in takujitsu.CandidateDays.Take(5))
                sb.AppendLine($"- {c.Date:yyyy-MM-dd}: スコア{c.Score}");
        }
        KimonDeepReading.AppendTo(sb, KimonDeepReading.ForReading(doc, false), true);
        return sb.ToString();
    }

    /// <summary>運勢メニュー: 年運-月運-日運の一覧</summary>
    public ObservableCollection<FortuneCycleRow> YearlyFortunes { get; }
    public ObservableCollection<FortuneCycleRow> MonthlyFortunes { get; }
    public ObservableCollection<FortuneCycleRow> DailyFortunes { get; }
    public IReadOnlyList<int> FortuneYearOptions { get; }
    public IReadOnlyList<int> FortuneMonthOptions { get; }

    private void RefreshFortuneCycles()
    {
        RefreshYearlyFortunes();
        RefreshMonthlyFortunes();
    }

    /// <summary>
    /// For each selectable year, composes a day chart at noon on February 15 (after 立春, so inside
    /// that year) and takes the year pillar plus the overall theme's level and score.
    /// </summary>
    private void RefreshYearlyFortunes()
    {
        YearlyFortunes.Clear();
        foreach (var year in FortuneYearOptions)
        {
            try
            {
                var moment = new DateTime(year, 2, 15, 12, 0, 0);
                var doc = _readingComposer.Compose(new KimonReadingRequest(
                    IntakeDisplayName, null, moment, BanKind.Hi,
                    CurrentSelectedProfile(), HoiPurpose.General, null, null));
                // If no theme is labelled 総合, the row shows a dash and a score of 0.
                var theme = doc.Themes.FirstOrDefault(t => t.ThemeLabel == "総合");
                var ganzhi = KanjiText.ToKanji(doc.Chart.Pillars.Year);
                // Only the row for the current calendar year is marked as current.
                YearlyFortunes.Add(new FortuneCycleRow($"{year}年", ganzhi, theme?.Level ?? "-",
                    theme?.Score ?? 0, year == DateTime.Now.Year));
            }
            catch { }
        }
    }

    /// <summary>
    /// Builds twelve rows for FortuneYear, each composed at noon on the 15th of the month (after its
    /// 節入り, so inside that month) and using the month pillar.
    /// </summary>
    private void RefreshMonthlyFortunes()
    {
        MonthlyFortunes.Clear();
        // The current-month mark needs both the year and the month to match the clock.
        var current = FortuneYear == DateTime.Now.Year;
        var nowMonth = DateTime.Now.Month;
        for (int m = 1; m <= 12; m++)
        {
            try
            {
                var moment = new DateTime(FortuneYear, m, 15, 12, 0, 0);
                var doc = _readingComposer.Compose(new KimonReadingRequest(
                    IntakeDisplayName, null, moment, BanKind.Hi,
                    CurrentSelectedProfile(), HoiPurpose.General, null, null));
                var theme = doc.Themes.FirstOrDefault(t => t.ThemeLabel == "総合");
                MonthlyFortunes.Add(new FortuneCycleRow($"{m}月",
                    KanjiText.ToKanji(doc.Chart.Pillars.Month), theme?.Level ?? "-",
                    theme?.Score ?? 0, current && m == nowMonth));
            }
            catch { }
        }

        // Daily rows are always rebuilt after the monthly rows, so refreshing the months also
        // refreshes the days.
        RefreshDailyFortunes();
    }

    private void RefreshDailyFortunes()
    {
        DailyFortunes.Clear();
        // The day count follows the calendar, for example 29 for February in a leap year and 30
        // for April.
        var days = DateTime.DaysInMonth(FortuneYear, FortuneMonth);
        var isCurrent = FortuneYear == DateTime.Now.Year && FortuneMonth == DateTime.Now.Month;
        for (int d = 1; d <= days; d++)
        {
            try
            {
                var moment = new DateTime(FortuneYear, FortuneMonth, d, 12, 0, 0);
                var doc = _readingComposer.Compose(new KimonReadingRequest(
                    IntakeDisplayName, null, moment, BanKind.Hi,
                    CurrentSelectedProfile(), HoiPurpose.General, null, null));
                var theme = doc.Themes.FirstOrDefault(t => t.ThemeLabel == "総合");
                DailyFortunes.Add(new FortuneCycleRow($"{d}日",
                    KanjiText.ToKanji(doc.Chart.Pillars.Day), theme?.Level ?? "-",
                    theme?.Score ?? 0, isCurrent && d == DateTime.Now.Day));
            }
            catch { }
        }
    }

    /// <summary>
    /// Compares the last document's moment and chart kind under the standard preset and, when
    /// present, the user-defined profile.
    /// </summary>
    private void RebuildRuleSetComparison()
    {
        RuleSetComparisonRows.Clear();
        if (_lastDocument is null) return;
        var moment = _lastDocument.Chart.Moment;
        var kind = _lastDocument.Chart.Kind;
        var candidates = new List<KimonProfile> { KimonProfilePresets.Standard };
        // The user profile joins the comparison only when its Id is USER_DEFINED; otherwise only
        // the standard row appears.
        if (_userProfile.Id == "USER_DEFINED") candidates.Add(_userProfile);
        foreach (var profile in candidates)
        {
            try
            {
                // Only the chart is calculated here, not a full reading, which keeps one row per
                // profile cheap.
                var chart = _chartCalculator.Calculate(moment, kind, profile);
                RuleSetComparisonRows.Add(new RuleSetComparisonRow(
                    profile.DisplayName,
                    $"{ChartPresenter.DunLabel(chart.Dun)}{chart.JuNumber}局-{ChartPresenter.YuanLabel(chart.Yuan)}",
                    PalaceGeography.NameOf(chart.ZhiFu.Item2) + "-" + PalaceGeography.DirectionOf(chart.ZhiFu.Item2),
                    PalaceGeography.NameOf(chart.ZhiShi.Item2) + "-" + PalaceGeography.DirectionOf(chart.ZhiShi.Item2),
                    DiffMemo(profile)));
            }
            catch { }
        }
    }

    /// <summary>
    /// Summarises how a profile differs from the standard conditions on the day boundary, the
    /// ZhiShi origin and the door-follow mode.
    /// </summary>
    private static string DiffMemo(KimonProfile p)
    {
        // The standard preset's id returns its fixed description before any axis is checked.
        if (p.Id == "JP_STANDARD_JIKA_TENBAN") return "標準条件（実宮起点-剛体リング-夜0時切替）";
        var diffs = new List<string>();
        if (p.DayBoundary != DayBoundaryMode.Midnight) diffs.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, p.DayBoundary));
        if (p.ZhiShiOrigin != ZhiShiCountOrigin.RawPalace) diffs.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.ZhiShiOrigin, p.ZhiShiOrigin));
        if (p.DoorFollow != DoorFollowMode.RigidRing) diffs.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DoorFollow, p.DoorFollow));
        // A profile differing only in day boundary yields that one label; two differing axes are
        // joined with a hyphen; none yields the same-as-standard text.
        return diffs.Count == 0 ? "標準条件と同一" : string.Join("-", diffs);
    }

    public ObservableCollection<SelectableMember> GroupMembers { get; }
    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; }
    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; }
    public IReadOnlyList<string> GenderOptions { get; }
    /// <summary>
    /// Delete is allowed only when a customer is selected.
    /// </summary>
    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    /// <summary>
    /// Initialises the customer store, then fills both the customer list and the group-member list
    /// from one search result, so the two lists hold the same customers in the same order.
    /// </summary>
    private void LoadCustomers()
    {
        try
        {
            // The asynchronous calls are waited on synchronously, so the caller's thread blocks
            // until they finish.
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            Customers.Clear();
            GroupMembers.Clear();
            // If any call throws, the catch leaves whatever was added before the failure, which
            // may be nothing after the clears, and says so in the status line.
            foreach (var item in _searchCustomers.ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult())
            {
                var customer = new CustomerListItem(
                    item.CustomerId, item.DisplayName, item.Kana,
                    item.BirthDate, item.BirthTime, GenderLabel(item.Gender),
                    string.IsNullOrWhiteSpace(item.LastReadingTheme) ? "未実行" : item.LastReadingTheme);
                Customers.Add(customer);
                GroupMembers.Add(new SelectableMember(customer));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客一覧の読み込みに失敗しました: " + ex.Message;
        }
    }
}
