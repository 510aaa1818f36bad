/*
 * Sets up a desktop service container for tests. Build points HOME, XDG_DATA_HOME and
 * KIMON_PRO_DATA_DIR at temporary folders before anything is resolved, because KimonAppPlatform's
 * paths are read when registrations run or when services are first resolved. Configure registers
 * the services, mostly as singletons, so each container holds one shell and one of each store.
 * These environment variables are process-wide, so every test using Build joins the collection
 * named by Collection. TestHostCollection defines that collection with parallel runs switched off.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Services;
using KimonPro.Desktop;
using KimonPro.Desktop.Infrastructure;
using KimonPro.Pdf;
using KimonPro.Presentation.ViewModels;
using KimonPro.Text;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace KimonPro.Tests.Desktop;

/// <summary>
/// Builds the container as App.ConfigureServices does, less the WPF-only services (window, dialogs,
/// card renderer), with KIMON_PRO_DATA_DIR, HOME and the local app data pointed at temporary folders
/// (the local app data inside the data folder).
/// </summary>
public static class TestHost
{
    /// <summary>Tests that change the process environment share this collection and run one at a time.</summary>
    public const string Collection = "desktop-host";

    /// <summary>
    /// Created once, when the class is first used, and shared by every container; only the data
    /// folder changes between tests.
    /// </summary>
    private static readonly string Home = Directory.CreateTempSubdirectory("kimon-home-").FullName;

    public static ServiceProvider Build(string dataDir)
    {
        // All three variables are set before the container is built, because some registrations
        // read KimonAppPlatform paths while Configure runs.
        Environment.SetEnvironmentVariable("HOME", Home);
        // Per data folder, so each test starts as a first run; it must exist, or the program's local app data path is empty.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(dataDir, "local")).FullName);
        // Each call overwrites the variable, so a container built later for another folder changes
        // what paths resolve to from then on.
        Environment.SetEnvironmentVariable("KIMON_PRO_DATA_DIR", dataDir);
        var services = new ServiceCollection();
        Configure(services);
        // Singletons are created lazily, so a store that is resolved only after another Build call
        // would take the newer folder's path.
        var provider = services.BuildServiceProvider();
        // The JSON stores take their paths when first resolved, so resolve them while the variable holds.
        provider.GetRequiredService<IReportLayoutStore>();
        provider.GetRequiredService<ICockpitNoteStore>();
        provider.GetRequiredService<IMailTemplateStore>();
        return provider;
    }

    /// <summary>
    /// Registration order matters only where a factory reads a path at once; those reading
    /// KimonAppPlatform inside a lambda take it when first resolved.
    /// </summary>
    private static void Configure(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("KimonPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(sp.GetRequiredService<ILicenseService>(),
            KimonAppPlatform.LicensePublicKeyPem, KimonAppPlatform.LicenseTokenPath));
        services.AddSingleton<IKimonCalendar>(_ => new KimonCalendar(KimonAppPlatform.SolarTerm24CsvPath));
        // The concrete calculator is the singleton, and the interface registration forwards to it,
        // so the chart calculator interface and RikkouBanCalculator share one instance.
        services.AddSingleton<KimonChartCalculator>(sp => new KimonChartCalculator(
            sp.GetRequiredService<IKimonCalendar>(), KimonAppPlatform.KyokusuCsvPath, KimonAppPlatform.XunCsvPath));
        services.AddSingleton<IKimonChartCalculator>(sp => sp.GetRequiredService<KimonChartCalculator>());
        services.AddSingleton<IRikkouBanCalculator>(sp => new RikkouBanCalculator(sp.GetRequiredService<IKimonCalendar>(), sp.GetRequiredService<KimonChartCalculator>()));
        services.AddSingleton<IKimonAnalyzer>(_ => new KimonAnalyzer(KimonAppPlatform.JikkanKokuoCsvPath));
        services.AddSingleton<IHoiScorer>(sp => new HoiScorer(sp.GetRequiredService<IKimonAnalyzer>(),
            KimonAppPlatform.HoiScoreCsvPath, KimonAppPlatform.YojinCsvPath, KimonAppPlatform.KakkyokuCsvPath));
        services.AddSingleton<ITakujitsuScanner>(sp => new TakujitsuScanner(sp.GetRequiredService<IKimonChartCalculator>(), sp.GetRequiredService<IHoiScorer>()));
        services.AddSingleton<KimonTextRepository>();
        services.AddSingleton<KimonReadingComposer>();
        services.AddSingleton<IKimonCompatibilityComposer, KimonCompatibilityComposer>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(KimonAppPlatform.ReportLayoutPath));
        services.AddSingleton<ReportStudioViewModel>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(KimonAppPlatform.CockpitNoteStorePath));
        services.AddSingleton<LiveCockpitViewModel>();
        services.AddSingleton<IKimonCalendarPdfExporter, KimonCalendarPdfExporter>();
        services.AddSingleton<IKimonTakujitsuReportPdfExporter, KimonTakujitsuReportPdfExporter>();
        services.AddSingleton<IKimonTechoPdfExporter, KimonTechoPdfExporter>();
        services.AddSingleton<IKimonDiffReportPdfExporter, KimonDiffReportPdfExporter>();
        services.AddSingleton<IKimonRulesetComparisonPdfExporter, KimonRulesetComparisonPdfExporter>();
        services.AddSingleton<IKimonFamilyMatrixPdfExporter, KimonFamilyMatrixPdfExporter>();
        services.AddSingleton<IMailReadingPdfExporter, KimonMailReadingPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, KimonLecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpCenterPdfExporter, KimonFollowUpCenterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, KimonPrepSheetPdfExporter>();
        services.AddSingleton<IKimonMonthlyDeepPdfExporter, KimonMonthlyDeepPdfExporter>();
        services.AddSingleton<ITextReportExporter, KimonTextReportExporter>();
        services.AddSingleton<IIcsExporter, KimonIcsExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(KimonAppPlatform.MailTemplatesPath));
        services.AddSingleton<MailReadingPackViewModel>();
        services.AddSingleton<IReadingReportExporter, KimonReportExporterAdapter>();
        // The previewer is the exporter singleton cast to the other interface; resolving it throws
        // InvalidCastException if the adapter does not implement IReadingReportPreviewer.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        // Stands in for the WPF dialog, so delete commands go ahead without a prompt.
        services.AddSingleton<IConfirmationDialog, YesDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // One server host is shared by the text polisher, the chat service and the post generator.
        services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(KimonAppPlatform.LocalAi));
        // The offline polisher is handed in as the fallback used when the local model cannot
        // answer.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(), KimonAppPlatform.PolisherSystemPrompt,
            new OfflineTextPolisher(KimonAppPlatform.OfflinePolisherTrailer)));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(), KimonAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(KimonAppPlatform.PractitionerProfilePath, KimonAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(KimonAppPlatform.AppStatePath));
        // Stands in for the folder dialog by returning the offered folder, so exports and backups
        // go where the view model points.
        services.AddSingleton<ISaveLocationPicker, OfferedFolderPicker>();
        // CreateDataOptions is called here, during Configure, so the database path it holds is
        // taken from the variables set just before in Build.
        services.AddSingleton(KimonAppPlatform.CreateDataOptions());
        // The backup service copies the same database file the repositories open, since both read
        // it from the one SqliteDataOptions instance.
        services.AddSingleton<IApplicationBackupService>(sp =>
            new EncryptedBackupService(sp.GetRequiredService<SqliteDataOptions>().DatabasePath, KimonAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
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
        // As a singleton the shell lives once per container; tests obtain a fresh shell by
        // building a new container.
        services.AddSingleton<ShellViewModel>();
    }

    /// <summary>The user answers yes to every confirmation.</summary>
    private sealed class YesDialog : IConfirmationDialog
    {
        /// <summary>
        /// Always answers yes, whatever the title and message.
        /// </summary>
        public bool Confirm(string title, string message) => true;
    }

    /// <summary>The user accepts the folder each choice offers.</summary>
    private sealed class OfferedFolderPicker : ISaveLocationPicker
    {
        /// <summary>
        /// Returns initialFolder unchanged, which may be null when nothing is offered.
        /// </summary>
        public string? PickFolder(string title, string? initialFolder) => initialFolder;
    }
}

/// <summary>
/// Tests join this collection through the Collection constant; switching off parallel runs keeps
/// them from running alongside other collections while the process environment is changed.
/// </summary>
[CollectionDefinition(TestHost.Collection, DisableParallelization = true)]
public sealed class TestHostCollection;
