/*
 * Drives the main window: it holds the injected use cases, composers and calculators for readings,
 * customers, appointments and exports, plus the bindable state each screen reads and writes.
 * ApplyTrialRestrictions rebuilds navigation and the ruleset list together, choosing the trial or
 * edition menu and, in trial, keeping only the standard ruleset. SelectedRuleSetId picks between
 * the fixed standard preset and a user profile held only in memory, and that choice feeds
 * MasterRows and the chart. SaveUserRuleSet replaces the user profile from three label choices and
 * refreshes rows and chart only while the user-defined ruleset is selected.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;
using KimonPro.Text;

namespace KimonPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    private readonly KimonReadingComposer _readingComposer;
    private readonly IKimonCompatibilityComposer _compatibilityComposer;
    private readonly IKimonChartCalculator _chartCalculator;
    private readonly IHoiScorer _hoiScorer;
    // Takujitsu scanner.
    private readonly ITakujitsuScanner _takujitsuScanner;
    private readonly ExportPdfReportUseCase _exportPdf;
    // In-app PDF preview.
    private readonly IReadingReportPreviewer _previewer;
    // Trial quota of customers.
    public const int TrialCustomerLimit = 5;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    // Reading-text polish.
    private readonly PolishReadingTextUseCase _polishText;
    // Single customer store shared by registration, search and alerts.
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    // Reservation & revenue management.
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    /// <summary>
    /// Nullable, so any code that reads it must handle the case where no reading document has been
    /// kept yet.
    /// </summary>
    private KimonReadingDocument? _lastDocument;
    // The subject of the displayed chart.
    private string? _readingSubjectKey;

    // The ruleset profile the user has configured (date
    // boundary / zhishi origin / door follow). Never the Standard preset --
    // the Standard ruleset is shown with its preset profile.
    private KimonProfile _userProfile;

    // Premium text delivery backend.
    private readonly KimonTextRepository _premiumText;

    /// <summary>
    /// Compared against the literal ids "JP_STANDARD_JIKA_TENBAN" and "USER_DEFINED"; null or any
    /// other value makes CurrentSelectedProfile fall back to the user profile.
    /// </summary>
    [ObservableProperty]
    private string? _selectedRuleSetId;

    // Masterdata rows of the selected ruleset.
    [ObservableProperty]
    private IReadOnlyList<MasterRow> _masterRows = [];

    [ObservableProperty]
    private string? _userDayBoundary;

    [ObservableProperty]
    private string? _userZhiShiOrigin;

    [ObservableProperty]
    private string? _userDoorFollow;

    [ObservableProperty]
    private string? _userRuleSetStatus;

    /// <summary>
    /// Starts on Dashboard, but NavigateToDashboard sends trial users to IntakeExecution instead,
    /// because Dashboard is not in the trial menu.
    /// </summary>
    [ObservableProperty]
    private AppScreen _selectedScreen = AppScreen.Dashboard;

    [ObservableProperty]
    private NavItem? _selectedNavItem;

    private bool _isSyncingNav;

    [ObservableProperty]
    private string? _intakeDisplayName;

    [ObservableProperty]
    private string? _intakeMomentDateText;

    [ObservableProperty]
    private string? _intakeMomentTimeText;

    [ObservableProperty]
    private string? _selectedBanKindLabel;

    [ObservableProperty]
    private string? _selectedPurposeLabel;

    [ObservableProperty]
    private ChartPresenter? _presenter;

    [ObservableProperty]
    private string? _previewText;

    [ObservableProperty]
    private string? _readingEditorText;

    /// <summary>
    /// Unlike the rikkou SVG fields this is a plain field, so assigning it raises no change
    /// notification.
    /// </summary>
    private string? _directionWheelSvg;

    /// <summary>
    /// Starts with two line breaks and a dashed rule, so it stands apart from any text placed
    /// before it.
    /// </summary>
    private const string TrialTextFooterNotice =
        "\n\n----\n※体験版では、遁甲盤と鑑定文の閲覧までをお試しいただけます。PDF鑑定書-相性鑑定-顧客管理-方位ナビ-択日-予約管理は製品版の機能です。";

    [ObservableProperty]
    private int _fortuneYear = DateTime.Today.Year;

    [ObservableProperty]
    private int _fortuneMonth = DateTime.Today.Month;

    [ObservableProperty]
    private CustomerListItem? _selectedCustomer;

    [ObservableProperty]
    private string? _newCustomerDisplayName;

    [ObservableProperty]
    private string? _newCustomerKana;

    [ObservableProperty]
    private string? _newCustomerBirthDateText;

    [ObservableProperty]
    private string? _newCustomerBirthTimeText;

    [ObservableProperty]
    private string? _newCustomerGenderText;

    [ObservableProperty]
    private string? _newCustomerMemo;

    [ObservableProperty]
    private string? _readingHistoryStatus;

    [ObservableProperty]
    private string? _alertSummary;

    private readonly IRikkouBanCalculator _rikkouCalculator;

    private const string RikkouAnyDirection = "（指定なし）";

    private string? _previewKind;

    private readonly ITextReportExporter _textReportExporter;

    private readonly IIcsExporter _icsExporter;

    /// <summary>
    /// Takes the services the desktop registers and creates the rest: lists, option tables, the
    /// library and presentation view models, then the menu, customers and appointments.
    /// </summary>
    public ShellViewModel(
        KimonReadingComposer readingComposer,
        IKimonCompatibilityComposer compatibilityComposer,
        IKimonChartCalculator chartCalculator,
        IHoiScorer hoiScorer,
        ITakujitsuScanner takujitsuScanner,
        IRikkouBanCalculator rikkouCalculator,
        KimonTextRepository premiumText,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        ITextReportExporter textReportExporter,
        IIcsExporter icsExporter,
        ReportStudioViewModel reportStudio,
        LiveCockpitViewModel liveCockpit,
        MailReadingPackViewModel mailReadingPack,
        GetStartupRouteUseCase startupRoute,
        GetLicenseStatusUseCase licenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        RunFirstDiagnosticsUseCase firstDiagnostics,
        AskAiAssistantUseCase askAiAssistant,
        GenerateSocialPostUseCase generateSocialPost,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup,
        IPractitionerProfileStore profileStore,
        IAppStateStore appState,
        ISaveLocationPicker saveLocationPicker)
        : base(startupRoute, licenseStatus, activateLicense, createActivationRequest, firstDiagnostics,
            askAiAssistant, generateSocialPost, createBackup, restoreBackup, profileStore, appState, saveLocationPicker)
    {
        _readingComposer = readingComposer;
        _compatibilityComposer = compatibilityComposer;
        _chartCalculator = chartCalculator;
        _hoiScorer = hoiScorer;
        _takujitsuScanner = takujitsuScanner;
        _rikkouCalculator = rikkouCalculator;
        _premiumText = premiumText;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _textReportExporter = textReportExporter;
        _icsExporter = icsExporter;
        ReportStudio = reportStudio;
        LiveCockpit = liveCockpit;
        MailReadingPack = mailReadingPack;
        Library = new LibraryViewerViewModel();
        Presentation = new PresentationModeViewModel();

        var standard = KimonProfilePresets.Standard;
        _userProfile = KimonProfilePresets.UserDefined(standard.DayBoundary, standard.ZhiShiOrigin, standard.DoorFollow);
        _userDayBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, standard.DayBoundary);
        _userZhiShiOrigin = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.ZhiShiOrigin, standard.ZhiShiOrigin);
        _userDoorFollow = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DoorFollow, standard.DoorFollow);
        UserDayBoundaryOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.DayBoundary);
        UserZhiShiOriginOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.ZhiShiOrigin);
        UserDoorFollowOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.DoorFollow);
        GlossaryRows = MasterCatalog.Glossary;

        NavItems = new();
        EditionNavItems = BuildEditionNavItems();
        Customers = new();
        RuleSets = new();
        RuleSetComparisonRows = new();
        BanKindOptions = ["時盤", "日盤"];
        PurposeOptions = HoiPurposeCatalog.Labels;
        _selectedBanKindLabel = BanKindOptions[0];
        _selectedPurposeLabel = PurposeOptions[0];
        YearlyFortunes = new();
        MonthlyFortunes = new();
        DailyFortunes = new();
        FortuneYearOptions = Enumerable.Range(DateTime.Today.Year - 3, 7).ToArray();
        FortuneMonthOptions = Enumerable.Range(1, 12).ToArray();
        GroupMembers = new();
        BirthdayAlerts = new();
        ReadingHistory = new();
        GenderOptions = ["男", "女", "不明"];
        GroupPairs = new();
        HoiPurposeOptions = HoiPurposeCatalog.Labels;
        HoiDirections = new();
        HoiTimeSlots = new();
        TakujitsuPurposeOptions = HoiPurposeCatalog.Labels;
        TakujitsuDays = new();
        RikkouDirectionOptions = [RikkouAnyDirection, .. PalaceGeography.DirectionName
            .Where(kv => kv.Key != Palace.Chu5).Select(kv => kv.Value)];
        RikkouDirections = new();
        RikkouMonths = new();
        _hoiPurposeLabel = _takujitsuPurposeLabel = _rikkouPurposeLabel = HoiPurposeOptions[0];
        _rikkouTargetDirection = RikkouAnyDirection;

        ApplyTrialRestrictions();
        LoadCustomers();
        LoadPractice();
        SyncNavSelection();
        ApplyStartupRoute();
    }

    /// <summary>
    /// The trial check comes first, so a trial build reports the trial name even when
    /// AppEdition.IsPremium is true.
    /// </summary>
    public override string ProductName =>
        IsTrial ? "奇門遁甲鑑定ソフト 体験版"
                : KimonPro.Presentation.Navigation.AppEdition.IsPremium
                    ? "奇門遁甲プロプレミアム鑑定ソフト"
                    : "奇門遁甲プロ鑑定ソフト";

    /// <summary>
    /// Read from the static AppEdition flag on every access rather than stored, so it always
    /// matches ProductName and the other branding properties.
    /// </summary>
    public bool IsPremiumEdition => KimonPro.Presentation.Navigation.AppEdition.IsPremium;

    // Window-title/header display name.
    public string TitleBarText =>
        KimonPro.Presentation.Navigation.AppEdition.IsPremium
            ? "奇門遁甲プロプレミアム鑑定ソフト"
            : "奇門遁甲プロ鑑定ソフト";

    public string SidebarBrandName =>
        KimonPro.Presentation.Navigation.AppEdition.IsPremium ? "奇門遁甲プロプレミアム" : "奇門遁甲プロ鑑定";

    public string EditionTagline =>
        KimonPro.Presentation.Navigation.AppEdition.IsPremium
            ? "Professional Premium Edition"
            : "Professional Edition";

    /// <summary>
    /// Getter-only, so these child view models can only be assigned during construction and stay
    /// the same for the shell's lifetime.
    /// </summary>
    public ReportStudioViewModel ReportStudio { get; }

    public LibraryViewerViewModel Library { get; }

    public LiveCockpitViewModel LiveCockpit { get; }

    public MailReadingPackViewModel MailReadingPack { get; }

    public PresentationModeViewModel Presentation { get; }

    /// <summary>
    /// Builds the menu in three blocks: nine core screens, then five premium shortcuts only when
    /// IsPremium is true, then five screens shared by both editions. Because the premium block sits
    /// in the middle, Practice through Settings stay at the bottom in both editions, giving 14
    /// items in the standard edition and 19 in premium.
    /// </summary>
    private static IReadOnlyList<NavItem> BuildEditionNavItems()
    {
        var items = new List<NavItem>
        {
            new(AppScreen.Dashboard, "ダッシュボード", "ℹ"),
            new(AppScreen.CustomerManagement, "顧客管理", "𖠿"),
            new(AppScreen.IntakeExecution, "鑑定実行", "✧"),
            new(AppScreen.ChartWorkbench, "遁甲盤", "◈"),
            new(AppScreen.FortuneCycles, "運勢", "☽"),
            new(AppScreen.RuleSetComparison, "流派比較", "◎"),
            new(AppScreen.Compatibility, "相性鑑定", "♡"),
            new(AppScreen.ReadingTextEditor, "鑑定文", "✎"),
            new(AppScreen.PdfReport, "PDF出力", "⤓"),
        };

        // Premium-only shortcuts.
        if (KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            items.Add(new NavItem(AppScreen.ReportStudio, "鑑定書スタジオ", "✦"));
            items.Add(new NavItem(AppScreen.LibraryViewer, "解説文庫", "❖"));
            items.Add(new NavItem(AppScreen.LiveCockpit, "ライブ鑑定", "♪"));
            items.Add(new NavItem(AppScreen.MailReadingPack, "メール鑑定パック", "✉"));
            items.Add(new NavItem(AppScreen.PresentationMode, "プレゼンモード", "▦"));
        }

        items.AddRange(new[]
        {
            new NavItem(AppScreen.Practice, "予約-方位ナビ-択日", "▤"),
            new NavItem(AppScreen.RuleSetSettings, "流派-マスタ", "⋮⋮"),
            new NavItem(AppScreen.AiAssistant, "AIアシスタント", "✣"),
            new NavItem(AppScreen.SocialPost, "SNS投稿下書き", "✎"),
            new NavItem(AppScreen.Settings, "設定", "⚙"),
        });

        return items;
    }

    protected override string DocumentsFolderName => "KimonPro";

    protected override PractitionerProfile DefaultProfile => DefaultBranding;

    public override string AssistantIntroText =>
        "アプリの使い方や、奇門遁甲の用語、表示中の盤についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder =>
        "質問を入力（例：値符って何？／PDFの保存先を変えたい）";

    // Trial: enter the app without activation so the chart and reading text are
    // viewable.
    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// Trial users can enter the app because AllowTrialUsage is true, but AI features stay off
    /// until activation.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    public bool IsTrialEdition => IsTrial;

    public string TrialNotice =>
        "体験版：遁甲盤と鑑定文の閲覧のみご利用いただけます。PDF出力-相性鑑定-顧客管理-方位ナビ-択日-予約管理は製品版の機能です。";

    protected override void NavigateToActivation() =>
        SelectedScreen = AppScreen.ManualActivation;

    protected override void NavigateToDashboard() =>
        SelectedScreen = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() =>
        SelectedScreen = AppScreen.FirstRunDiagnostics;

    /// <summary>
    /// Any change in activation rebuilds both the menu and the ruleset list, so entering or leaving
    /// trial shows or hides screens at once.
    /// </summary>
    protected override void OnActivationStateChanged() => ApplyTrialRestrictions();

    public ObservableCollection<NavItem> NavItems { get; }

    public ObservableCollection<CustomerListItem> Customers { get; }

    public ObservableCollection<RuleSetViewItem> RuleSets { get; }

    public ObservableCollection<RuleSetComparisonRow> RuleSetComparisonRows { get; }

    /// <summary>
    /// Must be assigned before ApplyTrialRestrictions runs outside trial, because the foreach there
    /// would throw on a null list.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; }

    // 体験版: intake (chart + reading text), chart workbench, reading-text viewer,
    // settings only — everything else is hidden.
    private static IReadOnlyList<NavItem> TrialNavItems =>
    [
        new(AppScreen.IntakeExecution, "鑑定実行", "✧"),
        new(AppScreen.ChartWorkbench, "遁甲盤", "◈"),
        new(AppScreen.ReadingTextEditor, "鑑定文", "✎"),
        new(AppScreen.Settings, "設定", "⚙"),
    ];

    /// <summary>
    /// Clears and refills NavItems and RuleSets in place rather than replacing them, so existing
    /// bindings to those collections keep working.
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        // Read once, so the menu and the ruleset filter in one call both follow the same trial
        // state.
        var trial = IsTrial;

        // Repopulate the navigation to the edition's list.
        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(item);
        }

        // Gate the ruleset editor to the standard ruleset in trial.
        var allowedRuleSetIds = trial ? new[] { "JP_STANDARD_JIKA_TENBAN" } : null;
        // A null allowed list means no filtering, so non-trial users see every preset
        // KimonProfilePresets returns.
        IReadOnlyList<KimonProfile> profiles = KimonProfilePresets.GetAll();
        if (allowedRuleSetIds is not null)
        {
            profiles = profiles.Where(o => allowedRuleSetIds.Contains(o.Id)).ToList();
        }

        RuleSets.Clear();
        foreach (var p in profiles)
        {
            // The last argument flags the editable entry; it is true only for the id
            // "USER_DEFINED".
            RuleSets.Add(new RuleSetViewItem(
                p.Id,
                p.DisplayName,
                RuleSetDescription(p),
                p.Id == "USER_DEFINED"));
        }

        // Keeps the current selection when it is still listed and otherwise falls back to the
        // first entry. For example, entering trial with "USER_DEFINED" selected leaves only the
        // standard ruleset, so the selection moves to it. If RuleSets is empty, the selection is
        // left unchanged.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // The selection or the allowed presets may have changed above, so the rows are rebuilt
        // from whatever CurrentSelectedProfile now returns.
        RebuildMasterRows();

        // Both properties are computed without backing fields, so their change must be raised by
        // hand for bindings to re-read them.
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(TrialNotice));
    }

    /// <summary>
    /// Any id other than "USER_DEFINED" gets the standard description, including presets that are
    /// not the standard one.
    /// </summary>
    private static string RuleSetDescription(KimonProfile profile) =>
        profile.Id == "USER_DEFINED"
            ? "日界-値使起点-八門追従の3軸を編集できます（流派-マスタ画面）。"
            : "日本標準（時家転盤-拆補法）。契約 §4 の既定プロファイルです。";

    /// <summary>
    /// Only the exact standard id maps to the preset. Null, "USER_DEFINED" or any other id returns
    /// _userProfile, so a null selection before the list is filled yields the user profile.
    /// </summary>
    private KimonProfile CurrentSelectedProfile() =>
        SelectedRuleSetId == "JP_STANDARD_JIKA_TENBAN" ? KimonProfilePresets.Standard : _userProfile;

    /// <summary>
    /// Falls back to "標準" when the id is null or not in RuleSets. Being computed, it changes only
    /// when bindings re-read it.
    /// </summary>
    public string SelectedRuleSetName =>
        RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "標準";

    public IReadOnlyList<GlossaryEntry> GlossaryRows { get; }

    // Masterdata rows of the selected ruleset (Standard = preset;
    // user-defined = the configured axes).
    private void RebuildMasterRows()
    {
        // Reads the selection through CurrentSelectedProfile, so call it again whenever
        // SelectedRuleSetId or _userProfile changes, or the rows go stale.
        MasterRows = MasterCatalog.BuildMasterRows(CurrentSelectedProfile());
    }

    public IReadOnlyList<string> UserDayBoundaryOptions { get; }

    public IReadOnlyList<string> UserZhiShiOriginOptions { get; }

    public IReadOnlyList<string> UserDoorFollowOptions { get; }

    /// <summary>
    /// The toolkit generates SaveUserRuleSetCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // Each axis is parsed from its label using that axis's label table, and the whole profile
        // is replaced rather than merged with the previous one.
        _userProfile = KimonProfilePresets.UserDefined(
            RuleSetAxisLabels.Parse<DayBoundaryMode>(RuleSetAxisLabels.DayBoundary, UserDayBoundary),
            RuleSetAxisLabels.Parse<ZhiShiCountOrigin>(RuleSetAxisLabels.ZhiShiOrigin, UserZhiShiOrigin),
            RuleSetAxisLabels.Parse<DoorFollowMode>(RuleSetAxisLabels.DoorFollow, UserDoorFollow));

        // Nothing here writes the profile anywhere, so it lasts only as long as this view model
        // instance.
        UserRuleSetStatus = "ユーザー定義流派を保存しました（このセッション中のみ有効。永続化はWave3で対応予定）。";

        // While the standard ruleset is selected, CurrentSelectedProfile returns the preset, so
        // the displayed rows and chart do not depend on the saved profile and are left alone.
        if (SelectedRuleSetId == "USER_DEFINED")
        {
            RebuildMasterRows();
            RecomputeChart();
        }
    }

}
