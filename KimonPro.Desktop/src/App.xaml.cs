/*
 * Starts the desktop app in one of two ways: as a one-shot command-line tool or as the normal
 * window. OnStartup first sets up the culture, the premium flag and the theme, then builds the
 * whole dependency container in ConfigureServices. It then checks the arguments for each
 * command-line mode in a fixed order; the first mode that matches runs against that same
 * container, calls Shutdown with an exit code and returns. Only when no mode matches does it make
 * sure the local AI model is present, resolve the shell and the main window, and show the window.
 * TryGetArgValue reads every flag value, and OnExit disposes the container.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using FortuneKit.Diagnostics;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Licensing;
using FortuneKit.Security;
using FortuneKit.Presentation.Services;
using FortuneKit.Wpf.Services;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Readings;
using KimonPro.Core.Services;
using KimonPro.Pdf;
using KimonPro.Text;
using KimonPro.Presentation.Navigation;
using KimonPro.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using KimonPro.Desktop.Cli;
using FortuneKit.Wpf;
using Wpf.Ui.Appearance;
using KimonPro.Application.Operations;
using KimonPro.Desktop.Rendering;
using KimonPro.Desktop.Infrastructure;

namespace KimonPro.Desktop;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Null until OnStartup builds it. OnExit uses a null-conditional dispose because the app can
    /// exit before the container exists.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// Every command-line branch below ends in Shutdown plus return. Only one mode runs per launch,
    /// and the first matching flag in this order wins even if later flags are also given.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base startup and before any service is built, so every later step,
        // command-line or window, runs with the calendar it sets.
        FortuneKit.Application.Startup.AppCulture.EnsureGregorianCalendar();
        base.OnStartup(e);
        // The premium text library flag is copied once from the edition here. Anything that reads
        // it later sees the value from startup.
        KimonPro.Text.Library.PremiumReadingLibrary.Enabled = KimonPro.Presentation.Navigation.AppEdition.IsPremium;

        FortuneSkin.Apply(this);
        // The fixed accent colour and light theme are applied only when the skin reports itself
        // active after Apply.
        if (FortuneSkin.IsActive)
        {
            ApplicationAccentColorManager.Apply(System.Windows.Media.Color.FromRgb(14, 110, 92), ApplicationTheme.Light);
        }
        var services = new ServiceCollection();
        ConfigureServices(services);
        // The container is built before any argument is checked, so command-line modes resolve the
        // same singletons and stores that the window would use.
        _serviceProvider = services.BuildServiceProvider();

        // The value after --license-keygen is a path handed to key generation. This branch runs
        // before any license check or window.
        var licenseTokenPath = TryGetArgValue(e.Args, "--license-keygen");
        if (licenseTokenPath is not null)
        {
            LicenseCli.GenerateKeys(licenseTokenPath);
            Shutdown(0);
            return;
        }

        // The issue and batch switches are found by an exact, case-sensitive Contains on whole
        // tokens, unlike the value flags. So --License-Issue or --license-issue=x does not match
        // here.
        if (e.Args.Contains("--license-issue"))
        {
            LicenseCli.IssueToken(
                TryGetArgValue(e.Args, "--key"),
                TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase",
                TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        if (e.Args.Contains("--license-batch"))
        {
            // A missing or non-numeric --count falls back to 100. For example, --count abc gives
            // 100, and --count=25 gives 25. Zero or negative numbers parse and are passed on
            // unchanged.
            var batchCount = int.TryParse(TryGetArgValue(e.Args, "--count"), out var c) ? c : 100;
            LicenseCli.GenerateBatch(TryGetArgValue(e.Args, "--key"), batchCount, TryGetArgValue(e.Args, "--out"), TryGetArgValue(e.Args, "--prefix") ?? "KMP");
            Shutdown(0);
            return;
        }

        var licenseRequestPath = TryGetArgValue(e.Args, "--license-request");
        if (licenseRequestPath is not null)
        {
            // The fingerprint is simply the machine name and user name joined by a vertical bar.
            // Any change to either value changes the request code for the same machine.
            var deviceFingerprint = Environment.MachineName + "|" + Environment.UserName;
            var request = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>().Execute("PRO-LICENSE", deviceFingerprint);
            File.WriteAllText(licenseRequestPath, request.RequestCode);
            Shutdown(0);
            return;
        }

        var licenseActivatePath = TryGetArgValue(e.Args, "--license-activate");
        if (licenseActivatePath is not null)
        {
            // The value is trimmed before activation, so stray spaces or a trailing newline around
            // it do not reach the use case.
            var activation = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>().Execute(licenseActivatePath.Trim());
            // The console line and the optional --out file carry the same text, prefixed ACTIVATED
            // or FAILED.
            var line = activation.IsActivated ? "ACTIVATED: " + activation.Detail : "FAILED: " + activation.Detail;
            Console.WriteLine(line);
            var actOutPath = TryGetArgValue(e.Args, "--out");
            if (actOutPath is not null)
            {
                File.WriteAllText(actOutPath, line + Environment.NewLine);
            }

            // This is one of the few license branches whose exit code reflects the outcome: 0 when
            // activated, 1 otherwise. Keygen, issue, batch and verify always exit 0.
            Shutdown(activation.IsActivated ? 0 : 1);
            return;
        }

        var verifyPath = TryGetArgValue(e.Args, "--license-verify");
        if (verifyPath is not null)
        {
            VerificationCli.VerifyLicenseKey(_serviceProvider, verifyPath, TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        var diagOutPath = TryGetArgValue(e.Args, "--self-test");
        if (diagOutPath is not null)
        {
            VerificationCli.RunSelfTest(_serviceProvider, diagOutPath);
            Shutdown(0);
            return;
        }

        var chatOutPath = TryGetArgValue(e.Args, "--chat-test");
        if (chatOutPath is not null)
        {
            // When --q is absent, a fixed Japanese sample question is sent to the chat test.
            VerificationCli.RunChatTest(_serviceProvider, chatOutPath, TryGetArgValue(e.Args, "--q") ?? "値符ってなんですか？");
            Shutdown(0);
            return;
        }

        var exportSamplePdfPath = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (exportSamplePdfPath is not null)
        {
            VerificationCli.ExportSamplePdf(_serviceProvider, exportSamplePdfPath, TryGetArgValue(e.Args, "--pdf-kind"));
            Shutdown(0);
            return;
        }

        var exportCalendarPdfPath = TryGetArgValue(e.Args, "--export-calendar-pdf");
        if (exportCalendarPdfPath is not null)
        {
            // The calendar, lucky-day, techo and diff exports return success, and the process exit
            // code follows it: 0 on success and 1 on failure.
            var ok = ProToolsCli.ExportCalendar(_serviceProvider, exportCalendarPdfPath,
                TryGetArgValue(e.Args, "--year"), TryGetArgValue(e.Args, "--month"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportTakujitsuPdfPath = TryGetArgValue(e.Args, "--export-takujitsu-pdf");
        if (exportTakujitsuPdfPath is not null)
        {
            var ok = ProToolsCli.ExportTakujitsu(_serviceProvider, exportTakujitsuPdfPath,
                TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportTechoPdfPath = TryGetArgValue(e.Args, "--export-techo-pdf");
        if (exportTechoPdfPath is not null)
        {
            var ok = ProToolsCli.ExportTecho(_serviceProvider, exportTechoPdfPath,
                TryGetArgValue(e.Args, "--year"), TryGetArgValue(e.Args, "--name"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportDiffPdfPath = TryGetArgValue(e.Args, "--export-diff-pdf");
        if (exportDiffPdfPath is not null)
        {
            var ok = ProToolsCli.ExportDiff(_serviceProvider, exportDiffPdfPath,
                TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--moment-date"), TryGetArgValue(e.Args, "--moment-time"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // This static theme id is set once for the whole launch before any PremiumOfficeCli export
        // branch is tested. It is assigned null when --design-theme is absent, so a value from an
        // earlier launch never carries over.
        PremiumOfficeCli.DesignThemeId = TryGetArgValue(e.Args, "--design-theme");
        var exportRulesetPdfPath = TryGetArgValue(e.Args, "--export-ruleset-pdf");
        if (exportRulesetPdfPath is not null)
        {
            var ok = PremiumOfficeCli.ExportRuleset(_serviceProvider, exportRulesetPdfPath,
                TryGetArgValue(e.Args, "--moment-date"), TryGetArgValue(e.Args, "--moment-time"), TryGetArgValue(e.Args, "--kind"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportFamilyPdfPath = TryGetArgValue(e.Args, "--export-family-pdf");
        if (exportFamilyPdfPath is not null)
        {
            var ok = PremiumOfficeCli.ExportFamily(_serviceProvider, exportFamilyPdfPath, TryGetArgValue(e.Args, "--family-count"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportMailDraftPath = TryGetArgValue(e.Args, "--export-mail-draft");
        if (exportMailDraftPath is not null)
        {
            var ok = PremiumOfficeCli.ExportMailDraft(_serviceProvider, exportMailDraftPath, TryGetArgValue(e.Args, "--chars"),
                TryGetArgValue(e.Args, "--theme"), TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--moment-date"), TryGetArgValue(e.Args, "--moment-time"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportLecturerKitPath = TryGetArgValue(e.Args, "--export-lecturer-kit");
        if (exportLecturerKitPath is not null)
        {
            var ok = PremiumOfficeCli.ExportLecturerKit(_serviceProvider, exportLecturerKitPath, TryGetArgValue(e.Args, "--level"),
                TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--moment-date"), TryGetArgValue(e.Args, "--moment-time"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportFollowUpPath = TryGetArgValue(e.Args, "--export-followup");
        if (exportFollowUpPath is not null)
        {
            var ok = PremiumOfficeCli.ExportFollowUp(_serviceProvider, exportFollowUpPath, TryGetArgValue(e.Args, "--months"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportPrepSheetPath = TryGetArgValue(e.Args, "--export-prepsheet");
        if (exportPrepSheetPath is not null)
        {
            var ok = PremiumOfficeCli.ExportPrepSheet(_serviceProvider, exportPrepSheetPath, TryGetArgValue(e.Args, "--date"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportSnsPath = TryGetArgValue(e.Args, "--export-sns");
        if (exportSnsPath is not null)
        {
            var ok = PremiumOfficeCli.ExportSns(_serviceProvider, exportSnsPath, TryGetArgValue(e.Args, "--date"),
                TryGetArgValue(e.Args, "--template"), TryGetArgValue(e.Args, "--size"), TryGetArgValue(e.Args, "--color"),
                e.Args.Any(a => a.Equals("--week", StringComparison.OrdinalIgnoreCase)));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportMonthlyPdfPath = TryGetArgValue(e.Args, "--export-monthly-pdf");
        if (exportMonthlyPdfPath is not null)
        {
            var ok = PremiumOfficeCli.ExportMonthly(_serviceProvider, exportMonthlyPdfPath, TryGetArgValue(e.Args, "--year"), TryGetArgValue(e.Args, "--name"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportTextPath = TryGetArgValue(e.Args, "--export-text");
        if (exportTextPath is not null)
        {
            var ok = PremiumOfficeCli.ExportText(_serviceProvider, exportTextPath, TryGetArgValue(e.Args, "--format"),
                TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--moment-date"), TryGetArgValue(e.Args, "--moment-time"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportIcsPath = TryGetArgValue(e.Args, "--export-ics");
        if (exportIcsPath is not null)
        {
            var ok = PremiumOfficeCli.ExportIcs(_serviceProvider, exportIcsPath, TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var exportBatchPath = TryGetArgValue(e.Args, "--export-batch");
        if (exportBatchPath is not null)
        {
            var ok = PremiumOfficeCli.ExportBatch(_serviceProvider, exportBatchPath, TryGetArgValue(e.Args, "--kinds"),
                TryGetArgValue(e.Args, "--year"), TryGetArgValue(e.Args, "--ids"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        var renderUiPath = TryGetArgValue(e.Args, "--render-ui");
        if (renderUiPath is not null)
        {
            // The render height defaults to 920 when --render-height is missing or non-numeric.
            // The tab is null unless --tab parses as an integer.
            var renderHeight = double.TryParse(TryGetArgValue(e.Args, "--render-height"), out var rh) ? rh : 920;
            VerificationCli.RenderUi(_serviceProvider, renderUiPath,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--moment-date") ?? TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--moment-time") ?? TryGetArgValue(e.Args, "--time"),
                TryGetArgValue(e.Args, "--name"), renderHeight,
                int.TryParse(TryGetArgValue(e.Args, "--tab"), out var renderTab) ? renderTab : null);
            Shutdown(0);
            return;
        }

        // This point is reached only in window mode, so no command-line mode, including
        // --chat-test, waits on the model check.
        FortuneKit.Wpf.ModelDownloadDialog.EnsureModel(KimonAppPlatform.LocalAi);

        var openScreenKey = TryGetArgValue(e.Args, "--open-screen");
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (openScreenKey is not null)
        {
            // The shell is a singleton, so the screen chosen here is on the same instance that
            // later resolves receive. That is why this runs before the main window is resolved.
            VerificationCli.ApplyScreen(shell, openScreenKey);
        }
        var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        mainWindow.Show();
        // The update check starts only after the window is shown, because it is handed the live
        // window.
        FortuneKit.Wpf.UpdatePrompt.StartBackgroundCheck(mainWindow, "kimon-tonko-pro", true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the provider disposes the disposable services it created. This also runs after
        // the early Shutdown calls in command-line modes.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Most services are singletons that live for the whole launch. Use cases are transient, so
    /// each resolve gets a fresh instance. The data paths come from KimonAppPlatform, so each store
    /// reads and writes the location defined there.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("KimonPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The license manager is built with an embedded PEM public key and the token path.
        // Replacing the key text changes which tokens this build accepts.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(sp.GetRequiredService<ILicenseService>(),
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEiRHRC2C0FgpXQD7NHI56O9lSQO+M\nWSi0IihooZn74OyMqCmvGQNGcOLkDhD7I36E3jmGrYDaiYVUlGrwWk/VOg==\n-----END PUBLIC KEY-----\n",
            KimonAppPlatform.LicenseTokenPath));
        services.AddSingleton<IKimonCalendar>(_ => new KimonCalendar(KimonAppPlatform.SolarTerm24CsvPath));
        services.AddSingleton<KimonChartCalculator>(sp => new KimonChartCalculator(
            sp.GetRequiredService<IKimonCalendar>(),
            KimonAppPlatform.KyokusuCsvPath,
            KimonAppPlatform.XunCsvPath));
        // The interface is forwarded to the concrete singleton instead of being registered
        // separately. RikkouBanCalculator takes the concrete type and other consumers take the
        // interface, and both share one calculator and its loaded tables.
        services.AddSingleton<IKimonChartCalculator>(sp => sp.GetRequiredService<KimonChartCalculator>());
        services.AddSingleton<IRikkouBanCalculator>(sp => new RikkouBanCalculator(sp.GetRequiredService<IKimonCalendar>(), sp.GetRequiredService<KimonChartCalculator>()));
        services.AddSingleton<IKimonAnalyzer>(_ => new KimonAnalyzer(KimonAppPlatform.JikkanKokuoCsvPath));
        services.AddSingleton<IHoiScorer>(sp => new HoiScorer(sp.GetRequiredService<IKimonAnalyzer>(),
            KimonAppPlatform.HoiScoreCsvPath, KimonAppPlatform.YojinCsvPath, KimonAppPlatform.KakkyokuCsvPath));
        // The scanner combines the chart calculator and the scorer, so both must stay registered
        // for lucky-day scanning to resolve.
        services.AddSingleton<ITakujitsuScanner>(sp => new TakujitsuScanner(sp.GetRequiredService<IKimonChartCalculator>(), sp.GetRequiredService<IHoiScorer>()));
        services.AddSingleton<KimonTextRepository>();
        services.AddSingleton<KimonReadingComposer>();
        services.AddSingleton<IKimonCompatibilityComposer, KimonCompatibilityComposer>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(KimonAppPlatform.ReportLayoutPath));
        services.AddSingleton<ReportStudioViewModel>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(KimonAppPlatform.CockpitNoteStorePath));
        services.AddSingleton<LiveCockpitViewModel>();
        services.AddSingleton<IKimonCalendarPdfExporter, KimonPro.Pdf.KimonCalendarPdfExporter>();
        services.AddSingleton<IKimonTakujitsuReportPdfExporter, KimonPro.Pdf.KimonTakujitsuReportPdfExporter>();
        services.AddSingleton<IKimonTechoPdfExporter, KimonPro.Pdf.KimonTechoPdfExporter>();
        services.AddSingleton<IKimonDiffReportPdfExporter, KimonPro.Pdf.KimonDiffReportPdfExporter>();
        services.AddSingleton<IKimonRulesetComparisonPdfExporter, KimonPro.Pdf.KimonRulesetComparisonPdfExporter>();
        services.AddSingleton<IKimonFamilyMatrixPdfExporter, KimonPro.Pdf.KimonFamilyMatrixPdfExporter>();
        services.AddSingleton<IMailReadingPdfExporter, KimonPro.Pdf.KimonMailReadingPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, KimonPro.Pdf.KimonLecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpCenterPdfExporter, KimonPro.Pdf.KimonFollowUpCenterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, KimonPro.Pdf.KimonPrepSheetPdfExporter>();
        services.AddSingleton<IKimonMonthlyDeepPdfExporter, KimonPro.Pdf.KimonMonthlyDeepPdfExporter>();
        services.AddSingleton<ITextReportExporter, KimonPro.Pdf.KimonTextReportExporter>();
        services.AddSingleton<IIcsExporter, KimonPro.Pdf.KimonIcsExporter>();
        services.AddSingleton<ISnsCardImageExporter, SnsCardImageExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(KimonAppPlatform.MailTemplatesPath));
        services.AddSingleton<MailReadingPackViewModel>();
        services.AddSingleton<IReadingReportExporter, KimonReportExporterAdapter>();
        // The previewer is the same adapter instance, cast from the exporter registration. If a
        // different exporter that lacks the previewer interface were registered, resolving the
        // previewer would throw InvalidCastException.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // A single server host is shared by the text polisher, the chat service and the social
        // post generator.
        services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(KimonAppPlatform.LocalAi));
        // The polisher gets a fixed Japanese system prompt that tells it to keep meaning and the
        // divination terms unchanged. It also gets an offline polisher built with a fixed closing
        // sentence.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(),
            KimonAppPlatform.PolisherSystemPrompt,
            new OfflineTextPolisher(KimonAppPlatform.OfflinePolisherTrailer)));
        // The chat service is given a fixed Japanese reply saying AI answers are unavailable on
        // this PC. The reply points the user to the in-app guide and the glossary.
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(),
            KimonAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        // The generator receives the offline composer alongside the host.
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(),
            sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(KimonAppPlatform.PractitionerProfilePath, KimonAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(KimonAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();
        // The options are created once, right here, and registered as an instance. The backup
        // factory below resolves them as SqliteDataOptions.
        services.AddSingleton(KimonAppPlatform.CreateDataOptions());
        services.AddSingleton<IApplicationBackupService>(provider =>
        {
            var options = provider.GetRequiredService<SqliteDataOptions>();
            // The backup service takes its database path from the same options singleton
            // registered above, together with the platform backup format.
            return new EncryptedBackupService(options.DatabasePath, KimonAppPlatform.BackupFormat);
        });
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<FortuneKit.Diagnostics.RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        // Both the shell and the main window are singletons. OnStartup relies on this when it
        // adjusts the shell before resolving the window.
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Accepts both --key value and --key=value, ignoring case, and returns the first occurrence
    /// found. For example, with args --year 2025, the result is 2025. With --year="2025", the
    /// quotes are trimmed and the result is also 2025. Quotes are trimmed only in the = form. The
    /// space form returns the next token even if it is another flag, so --out --key returns --key.
    /// </summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (var i = 0; i < args.Length; i++)
        {
            // A key given as the last token has no value after it. The loop keeps scanning for a
            // later key= form and returns null if it finds none.
            if (args[i].Equals(key, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return args[i + 1];
            }

            // The match includes the equals sign, so --year= matches but --years=2025 does not
            // match --year.
            if (args[i].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                return args[i][(key.Length + 1)..].Trim('"');
            }
        }

        return null;
    }
}
