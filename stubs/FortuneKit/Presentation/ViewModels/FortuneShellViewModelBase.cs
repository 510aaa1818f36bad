// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Pdf;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>
/// アプリのシェル画面の共通部分: 認証（体験版・ロック・認証・申請コード）、初回診断と最初の画面、
/// PDF の保存先、鑑定書デザイン、鑑定者プロフィール、AI アシスタントと SNS 投稿の下書き、バックアップ。
/// 画面遷移・製品名・プロンプトなどは派生クラスが上書きする。
/// コンストラクターは仮想メンバーを呼ばない（派生クラスの初期化前のため）。派生クラスは初期化の最後に
/// <see cref="ApplyStartupRoute"/> を呼んで最初の画面へ進める。
/// </summary>
public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    private const string LicenseProductCode = "PRO-LICENSE";

    // The shared report designs of FortuneKit.Pdf; a product may add its own for the session.
    private static readonly IReadOnlyList<ReportDesignThemeInfo> SharedDesignThemes =
        [new(ReportDesignThemes.Classic.Id, ReportDesignThemes.Classic.DisplayName)];

    private readonly GetStartupRouteUseCase _startupRoute;
    private readonly GetLicenseStatusUseCase _licenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly CreateManualActivationRequestUseCase _createActivationRequest;
    private readonly RunFirstDiagnosticsUseCase _firstDiagnostics;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly GenerateSocialPostUseCase _generateSocialPost;
    private readonly CreateBackupUseCase _createBackup;
    private readonly RestoreBackupUseCase _restoreBackup;
    private readonly IPractitionerProfileStore _profileStore;
    private bool _isActivated;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private string? _pdfStatusMessage;

    [ObservableProperty]
    private string _pdfSaveFolder = "";

    [ObservableProperty]
    private bool _askPdfLocationEachTime;

    [ObservableProperty]
    private string? _selectedDesignThemeId;

    [ObservableProperty]
    private string _licenseDetail = "";

    [ObservableProperty]
    private string _activationKeyInput = "";

    [ObservableProperty]
    private string _activationRequestCode = "";

    [ObservableProperty]
    private string _chatInput = "";

    [ObservableProperty]
    private string _socialPostText = "";

    [ObservableProperty]
    private string _backupFilePath = "";

    [ObservableProperty]
    private string _backupPassphrase = "";

    [ObservableProperty]
    private string? _backupStatusMessage;

    protected FortuneShellViewModelBase(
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
    {
        _startupRoute = startupRoute;
        _licenseStatus = licenseStatus;
        _activateLicense = activateLicense;
        _createActivationRequest = createActivationRequest;
        _firstDiagnostics = firstDiagnostics;
        _askAiAssistant = askAiAssistant;
        _generateSocialPost = generateSocialPost;
        _createBackup = createBackup;
        _restoreBackup = restoreBackup;
        _profileStore = profileStore;
        AppState = appState;
        SaveLocationPicker = saveLocationPicker;

        // Backing fields only: the setters would run hooks of a derived class that is not built yet.
        var status = licenseStatus.Execute();
        _isActivated = status.IsActivated;
        _licenseDetail = status.Detail;

        var state = appState.Load();
        _pdfSaveFolder = state.LastPdfFolder ?? "";
        _askPdfLocationEachTime = state.AskPdfLocationEachTime;
        DesignThemeOptions = SharedDesignThemes;
        _selectedDesignThemeId = DesignThemeOptions.Any(t => t.Id == state.DesignThemeId)
            ? state.DesignThemeId
            : DesignThemeOptions[0].Id;

        var report = firstDiagnostics.Execute();
        foreach (var line in report.Lines)
        {
            DiagnosticsLines.Add(line);
        }

        RecommendedAiMode = report.RecommendedAiMode;
    }

    // ---- 派生クラスが上書きするもの ----

    public abstract string ProductName { get; }

    /// <summary>マイドキュメント内の製品フォルダ名（PDF の既定の保存先に使う）。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>プロフィールが保存されていないときの鑑定者プロフィール。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    public virtual string AssistantIntroText => "アプリの使い方や用語についてお答えします。";

    public virtual string AssistantInputPlaceholder => "質問を入力";

    /// <summary>認証前でも使える（体験版）か。false なら認証まで画面がロックされる。</summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>AI アシスタントと SNS 下書きを使えるか。</summary>
    protected virtual bool IsAiEnabledForUser => IsActivated;

    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    /// <summary>IsActivated が設定されるたびに、その場で呼ばれる。</summary>
    protected virtual void OnActivationStateChanged()
    {
    }

    /// <summary>鑑定書デザインの選択が変わったときに呼ばれる。</summary>
    protected virtual void OnDesignThemeChanged()
    {
    }

    protected virtual string BuildAssistantSystemPrompt(string question) =>
        "あなたはこのアプリの使い方と用語を案内するアシスタントです。わからないことは、わからないと答えてください。";

    /// <summary>投稿の材料となる盤の要約。null なら、まだ鑑定していない。</summary>
    protected virtual string? BuildSocialPostTopicSummary() => null;

    protected virtual IReadOnlyList<string>? SocialPostHashtagSeeds => null;

    /// <summary>投稿に決して載せない語（相談者の名前など）。</summary>
    protected virtual IReadOnlyList<string>? SocialPostForbiddenTerms => null;

    // ---- 認証 ----

    /// <summary>
    /// 設定すると、値が同じでも <see cref="OnActivationStateChanged"/> をその場で呼ぶ。
    /// 認証済みにできるのは、ライセンスが認証済みの端末だけ（それ以外では false のまま）。
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            value = value && _licenseStatus.Execute().IsActivated;
            if (SetProperty(ref _isActivated, value))
            {
                OnPropertyChanged(nameof(IsTrial));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(LicenseState));
                OnPropertyChanged(nameof(ProductName));
            }

            OnActivationStateChanged();
        }
    }

    public bool IsTrial => !IsActivated;

    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    /// <summary>"Activated"（認証済み）、"Trial"（体験版）、"Locked"（認証が必要）。</summary>
    public string LicenseState => IsActivated ? "Activated" : AllowTrialUsage ? "Trial" : "Locked";

    // ---- 初回診断 ----

    public ObservableCollection<string> DiagnosticsLines { get; } = new();

    public string RecommendedAiMode { get; }

    // ---- PDF・デザイン・プロフィール ----

    private string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName, "PDF")
        : PdfSaveFolder;

    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; }

    protected ISaveLocationPicker SaveLocationPicker { get; }

    protected IAppStateStore AppState { get; }

    protected PractitionerProfile CurrentProfile() => _profileStore.Load() ?? DefaultProfile;

    // ---- AI アシスタント・SNS ----

    public ObservableCollection<ChatMessageItem> ChatMessages { get; } = new();

    /// <summary>
    /// 最初の画面へ進める: 初回は診断画面、認証が必要なら認証画面、それ以外はダッシュボード。
    /// アシスタントの最初のあいさつもここで置く。派生クラスの初期化が済んでから呼ぶ。
    /// </summary>
    protected void ApplyStartupRoute()
    {
        AddWelcome();
        switch (_startupRoute.Execute(IsActivated, AllowTrialUsage))
        {
            case StartupRoute.Diagnostics:
                NavigateToDiagnostics();
                break;
            case StartupRoute.Activation:
                NavigateToActivation();
                break;
            default:
                NavigateToDashboard();
                break;
        }
    }

    /// <summary>会話が空なら、アシスタントの最初のあいさつを置く。</summary>
    private void AddWelcome()
    {
        if (ChatMessages.Count == 0)
        {
            ChatMessages.Add(new ChatMessageItem(AssistantIntroText, IsUser: false, IsWelcome: true));
        }
    }

    /// <summary>診断画面の「作業を開始」: 初回診断を済みにし、認証が必要なら認証画面、そうでなければダッシュボードへ。</summary>
    [RelayCommand]
    private void StartWork()
    {
        _firstDiagnostics.Complete();
        if (IsLocked)
        {
            NavigateToActivation();
        }
        else
        {
            NavigateToDashboard();
        }
    }

    [RelayCommand]
    private void ActivateLicense()
    {
        var result = _activateLicense.Execute(ActivationKeyInput);
        StatusMessage = result.Detail;
        if (!result.IsActivated)
        {
            return;
        }

        ActivationKeyInput = "";
        LicenseDetail = result.Detail;
        IsActivated = true;
        NavigateToDashboard();
    }

    /// <summary>この端末の手動認証の申請コードを作る（販売元へ送る）。</summary>
    [RelayCommand]
    private void CreateActivationRequest()
    {
        ActivationRequestCode = _createActivationRequest
            .Execute(LicenseProductCode, Environment.MachineName + "|" + Environment.UserName).RequestCode;
        StatusMessage = "申請コードを作成しました。販売元へお送りください。";
    }

    [RelayCommand]
    private async Task SendChatAsync()
    {
        var question = (ChatInput ?? "").Trim();
        if (question.Length == 0)
        {
            return;
        }

        AddWelcome();
        ChatMessages.Add(new ChatMessageItem(question, IsUser: true, IsWelcome: false));
        ChatInput = "";
        string answer;
        if (!IsAiEnabledForUser)
        {
            answer = "AIアシスタントは製品版（ライセンス認証後）でご利用いただけます。";
        }
        else
        {
            try
            {
                answer = await _askAiAssistant.ExecuteAsync(question, BuildAssistantSystemPrompt(question));
            }
            catch (Exception ex)
            {
                answer = "回答を作れませんでした: " + ex.Message;
            }
        }

        ChatMessages.Add(new ChatMessageItem(answer, IsUser: false, IsWelcome: false));
    }

    [RelayCommand]
    private async Task GenerateSocialPostAsync()
    {
        if (!IsAiEnabledForUser)
        {
            StatusMessage = "SNS投稿の下書きは製品版（ライセンス認証後）でご利用いただけます。";
            return;
        }

        var summary = BuildSocialPostTopicSummary();
        if (summary is null)
        {
            StatusMessage = "先に鑑定を実行してください。盤の内容から下書きを作ります。";
            return;
        }

        var draft = await _generateSocialPost.ExecuteAsync(
            new SocialPostInput(summary, SocialPostHashtagSeeds ?? [], SocialPostForbiddenTerms ?? []));
        SocialPostText = draft.Text;
        StatusMessage = draft.UsedAi ? "AIで下書きを作りました。" : "定型の文面で下書きを作りました（AIは使っていません）。";
    }

    // ---- バックアップ ----

    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", PdfSaveFolderDisplay);
        if (folder is null)
        {
            BackupStatusMessage = "バックアップをキャンセルしました。";
            return;
        }

        try
        {
            var path = Path.Combine(folder, $"{DocumentsFolderName}-backup-{DateTime.Now:yyyyMMdd-HHmmss}.bak");
            BackupFilePath = await _createBackup.ExecuteAsync(path, BackupPassphrase);
            BackupStatusMessage = "バックアップを作成しました: " + BackupFilePath;
        }
        catch (Exception ex)
        {
            BackupStatusMessage = "バックアップに失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task RestoreBackupAsync()
    {
        if (string.IsNullOrWhiteSpace(BackupFilePath))
        {
            BackupStatusMessage = "復元するバックアップファイルを指定してください。";
            return;
        }

        try
        {
            await _restoreBackup.ExecuteAsync(BackupFilePath.Trim(), BackupPassphrase);
            BackupStatusMessage = "バックアップから復元しました。一覧はアプリの再起動後に反映されます。";
        }
        catch (Exception ex)
        {
            BackupStatusMessage = "復元できませんでした: " + ex.Message;
        }
    }

    partial void OnAskPdfLocationEachTimeChanged(bool value) =>
        AppState.Update(s => s with { AskPdfLocationEachTime = value });

    partial void OnSelectedDesignThemeIdChanged(string? value)
    {
        // Only the shared themes are remembered; themes a product adds for the session are not.
        if (DesignThemeOptions.Any(t => t.Id == value))
        {
            AppState.Update(s => s with { DesignThemeId = value });
        }

        OnDesignThemeChanged();
    }
}
