/*
 * Drives ShellViewModel through its properties and commands as the desktop screens do, checking
 * what each screen's work leaves behind. Start builds a fresh container over the same data folder,
 * so a second Start in a test acts as a program restart that must find saved data again. Every
 * container is kept in _providers and disposed before the folder is deleted. Helpers fill the
 * customer and intake fields and run their commands. The class joins the shared collection because
 * building a container changes the process environment.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using KimonPro.Presentation.Navigation;
using KimonPro.Presentation.ViewModels;
using KimonPro.Tests.Desktop;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace KimonPro.Tests.Presentation;

/// <summary>Each screen's work run through the shell as the desktop registers it.</summary>
[Collection(TestHost.Collection)]
public sealed class ShellViewModelTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("kimon-shell-").FullName;
    /// <summary>
    /// Index 0 is the test's first container and ^1 its latest; both are used to resolve services
    /// after the shell has worked.
    /// </summary>
    private readonly List<ServiceProvider> _providers = [];

    public void Dispose()
    {
        _providers.ForEach(p => p.Dispose());
        Directory.Delete(_dir, true);
    }

    /// <summary>A fresh container over the same data folder, as a restart of the program.</summary>
    private ShellViewModel Start()
    {
        // Build points the environment at _dir again each time, so every container sees the same
        // data folder.
        var provider = TestHost.Build(_dir);
        _providers.Add(provider);
        return provider.GetRequiredService<ShellViewModel>();
    }

    private static (string Id, string? Status) AddCustomer(ShellViewModel shell, string name, string birth)
    {
        shell.NewCustomerDisplayName = name;
        shell.NewCustomerBirthDateText = birth;
        shell.CreateCustomerCommand.Execute(null);
        // Reads the id from SelectedCustomer, so the create command is expected to select the new
        // customer.
        return (shell.SelectedCustomer!.CustomerId, shell.StatusMessage);
    }

    private static async Task Read(ShellViewModel shell, string name = "山田 花子", string time = "12:00")
    {
        shell.IntakeDisplayName = name;
        // The reading date is always 2024/03/25; only the name and the time vary.
        shell.IntakeMomentDateText = "2024/03/25";
        shell.IntakeMomentTimeText = time;
        await shell.ExecuteReadingCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// The path is taken to be the last line of the status message.
    /// </summary>
    private static string OutputPath(string? status) => status!.Split('\n')[^1];

    [Fact]
    public async Task ReadingRunDrawsChartWritesTextAndLogsSession()
    {
        var shell = Start();
        var customer = AddCustomer(shell, "山田 花子", "1985/03/07");

        await Read(shell);

        Assert.Equal("鑑定を実行しました。", shell.StatusMessage);
        Assert.Equal(AppScreen.ChartWorkbench, shell.SelectedScreen);
        Assert.NotEmpty(shell.Presenter!.PalaceCells);
        Assert.Contains("山田 花子 様の時盤", shell.PreviewText);
        Assert.Equal(12, shell.MonthlyFortunes.Count);
        var sessions = await _providers[0].GetRequiredService<ListReadingSessionsUseCase>()
            .ExecuteAsync(customer.Id, 10, CancellationToken.None);
        Assert.Equal("総合", Assert.Single(sessions).Theme);
    }

    [Fact]
    public async Task CustomerIsCreatedFoundAfterRestartAndDeletedWithSessions()
    {
        var first = Start();
        var customer = AddCustomer(first, "鈴木 一郎", "1970/12/01");
        Assert.Equal("顧客「鈴木 一郎」を登録しました。", customer.Status);
        // The reading adds one session for this customer, which the restarted shell shows as its
        // single history row.
        await Read(first, "鈴木 一郎");

        var shell = Start();
        var found = Assert.Single(shell.Customers);
        Assert.Equal(customer.Id, found.CustomerId);
        shell.SelectedCustomer = found;
        Assert.Single(shell.ReadingHistory);
        shell.DeleteSelectedCustomerCommand.Execute(null);

        Assert.Empty(shell.Customers);
        // A third container confirms the deletion was saved, not just dropped from the list.
        Assert.Empty(Start().Customers);
        var sessions = await _providers[^1].GetRequiredService<ListReadingSessionsUseCase>()
            .ExecuteAsync(customer.Id, 10, CancellationToken.None);
        Assert.Empty(sessions);

        // The file is not keyed from the user and machine names; one that still is (an older install's) is re-keyed at start.
        var path = _providers[0].GetRequiredService<SqliteDataOptions>().DatabasePath;
        // This key is the hex SHA-256 of "user|machine|KimonPro". Opening the current file with it
        // fails, showing that the file is keyed some other way.
        var named = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{Environment.UserName}|{Environment.MachineName}|KimonPro")));
        SqliteCustomerRepository Named() => new(new SqliteConnectionFactory(new(path, named)));
        await Assert.ThrowsAsync<SqliteException>(() => Named().SearchAsync(new("", 10, 0), default));
        // The file is recreated under the named key as an older install would have it. The next
        // Start reads it after re-keying, and the named key then fails again.
        File.Delete(path);
        await Named().EnsureSchemaAsync(default);
        await Named().CreateAsync(new("高橋 三郎", "", new DateOnly(1960, 5, 5), null, Gender.Male, "", ""), default);
        Assert.Equal("高橋 三郎", Assert.Single(Start().Customers).DisplayName);
        await Assert.ThrowsAsync<SqliteException>(() => Named().SearchAsync(new("", 10, 0), default));
    }

    [Fact]
    public void AppointmentIsBookedAndCountedInRevenue()
    {
        var shell = Start();
        shell.NewAppointmentName = "佐藤 様";
        // Two days ahead, so the booking counts as upcoming as well as in the running total.
        shell.NewAppointmentDate = DateTime.Now.AddDays(2).ToString("yyyy/MM/dd HH:mm");
        shell.NewAppointmentFee = "5000";
        shell.NewAppointmentTheme = "総合";
        shell.AddAppointmentCommand.Execute(null);

        Assert.Single(shell.Appointments);
        Assert.Contains("通算 1 件 / 5,000 円", shell.RevenueSummaryText);
        Assert.Contains("今後の予約 1 件", shell.RevenueSummaryText);
        Assert.Single(Start().Appointments);
    }

    [Fact]
    public async Task PdfReportIsExportedToTheChosenFolder()
    {
        var shell = Start();
        await Read(shell);
        shell.PdfSaveFolder = Path.Combine(_dir, "pdf");

        await shell.ExportPdfReportCommand.ExecuteAsync(null);

        var path = OutputPath(shell.PdfStatusMessage);
        Assert.StartsWith(shell.PdfSaveFolder, path);
        Assert.Equal("%PDF"u8.ToArray(), File.ReadAllBytes(path)[..4]);
    }

    [Fact]
    public async Task CalendarAndTextFilesAreExported()
    {
        var shell = Start();
        shell.NewAppointmentName = "高橋 様";
        // Three days ahead falls inside the seven-day ICS window that starts today.
        shell.NewAppointmentDate = DateTime.Today.AddDays(3).ToString("yyyy/MM/dd") + " 10:00";
        shell.NewAppointmentTheme = "仕事";
        shell.AddAppointmentCommand.Execute(null);
        shell.IcsFromDateText = DateTime.Today.ToString("yyyy/MM/dd");
        shell.IcsDaysText = "7";
        await Read(shell);

        shell.ExportAppointmentsIcsCommand.Execute(null);
        // The parameter "txt" picks the plain-text office export.
        shell.ExportOfficeTextCommand.Execute("txt");

        var ics = File.ReadAllText(OutputPath(shell.IcsExportStatus));
        Assert.Contains("BEGIN:VEVENT", ics);
        Assert.Contains("高橋 様", ics);
        Assert.Contains("山田 花子", File.ReadAllText(OutputPath(shell.OfficeTextExportStatus)));
    }

    [Fact]
    public void CompatibilityIsComputedForTwoCustomers()
    {
        var shell = Start();
        AddCustomer(shell, "田中 太郎", "1980/01/15");
        AddCustomer(shell, "田中 次子", "1982/06/20");

        shell.ExecuteCompatibilityCommand.Execute(null);

        // PersonB is the customer added first and PersonA the one added second.
        Assert.Equal("田中 太郎", shell.LastCompatibility!.Subject.PersonB.DisplayName);
        Assert.Equal("田中 次子", shell.LastCompatibility.Subject.PersonA.DisplayName);
        // A note that wraps to four lines is drawn inside the picture's height.
        var svg = KimonChartSvgBuilder.CompatibilitySvg("a", "b", shell.LastCompatibility with { RelationshipNotes = [new string('相', 120)] });
        var height = double.Parse(Regex.Match(svg, "viewBox='0 0 \\S+ ([^']+)'").Groups[1].Value);
        Assert.All(Regex.Matches(svg, "<text x='16' y='([^']+)'"), m => Assert.True(double.Parse(m.Groups[1].Value) < height));
    }

    [Fact]
    public void DirectionNavigationAndDaySelectionAreComputed()
    {
        var shell = Start();
        shell.HoiPurposeLabel = "求財";
        shell.TakujitsuFromText = "2024/04/01";
        shell.TakujitsuToText = "2024/04/30";
        shell.RefreshTakujitsuCommand.Execute(null);

        Assert.Equal(8, shell.HoiDirections.Count);
        Assert.Contains(shell.HoiDirections, d => d.IsBest);
        Assert.Contains("目的: 求財", shell.HoiStatus);
        Assert.NotEmpty(shell.TakujitsuDays);
        // The scanned days are listed by score, highest first.
        Assert.Equal(shell.TakujitsuDays.OrderByDescending(d => d.Score), shell.TakujitsuDays);
    }

    [Fact]
    public void RikkouYearAndMonthBoardsAreDrawn()
    {
        var shell = Start();
        shell.RikkouMoveDateText = "2024/05/01";
        shell.RefreshRikkouCommand.Execute(null);

        Assert.StartsWith("<svg", shell.RikkouYearSvg);
        Assert.StartsWith("<svg", shell.RikkouMonthSvg);
        Assert.Contains("白虎", shell.RikkouYearSvg);
        Assert.DoesNotContain("朱雀", shell.RikkouYearSvg);
        Assert.Equal(8, shell.RikkouDirections.Count);
        Assert.Equal(12, shell.RikkouMonths.Count);
    }

    [Fact]
    public async Task CockpitNoteIsSavedAndReloaded()
    {
        var shell = Start();
        AddCustomer(shell, "中村 美咲", "1990/09/09");
        await Read(shell, "中村 美咲");
        shell.LiveCockpit.NoteText = "転職の相談";
        shell.LiveCockpit.SaveNoteToHistoryCommand.Execute(null);

        var again = Start();
        // The first customer is selected before reading, so the note history shown is that
        // customer's.
        again.SelectedCustomer = again.Customers[0];
        await Read(again, "中村 美咲");

        // The note saved by the first container is read back by the second after its reading.
        Assert.Equal("転職の相談", Assert.Single(again.LiveCockpit.NoteHistory).Text);
    }

    [Fact]
    public async Task MailDraftIsWrittenAndTemplatesAreKept()
    {
        var shell = Start();
        await Read(shell);
        var mail = shell.MailReadingPack;
        mail.GenerateDraftCommand.Execute(null);
        // The template holds a {customerName} placeholder; the saved text itself is what a new
        // container must read back.
        mail.GreetingTemplate = "{customerName}様、ご依頼ありがとうございます。";
        mail.SaveTemplatesCommand.Execute(null);

        Assert.False(string.IsNullOrWhiteSpace(mail.DraftText));
        Assert.Equal("山田 花子", mail.Addressee);
        Assert.Equal(mail.GreetingTemplate, Start().MailReadingPack.GreetingTemplate);
    }

    [Fact]
    public async Task ReportStudioLayoutIsReadBackByTheExporter()
    {
        var shell = Start();
        await Read(shell);
        await shell.RefreshPreviewCommand.ExecuteAsync("standard");
        var pages = shell.PreviewPages.Count;

        // Every chapter that is not fixed is switched off and the layout saved, so the next
        // preview has fewer pages.
        foreach (var chapter in shell.ReportStudio.StandardChapters.Where(c => !c.IsFixed))
        {
            chapter.IsEnabled = false;
        }
        shell.ReportStudio.SaveCommand.Execute(null);
        await shell.RefreshPreviewCommand.ExecuteAsync("standard");

        // On failure, the message shows the preview status and both page counts.
        Assert.True(shell.PreviewPages.Count < pages, $"{shell.PreviewStatus}: {pages} -> {shell.PreviewPages.Count}");
    }

    [Fact]
    public async Task EmptyRequiredFieldIsRefusedWithItsMessage()
    {
        var shell = Start();
        // A name of only whitespace counts as empty and stops the reading, so no presenter is
        // made.
        await Read(shell, " ");

        Assert.Equal("氏名を入力してください。", shell.StatusMessage);
        Assert.Null(shell.Presenter);
    }

    [Fact]
    public async Task BackupRestoresCustomersAndRefusesWrongPassphrase()
    {
        var shell = Start();
        // The backup goes to PdfSaveFolder, because the folder picker hands back the folder it is
        // offered.
        shell.PdfSaveFolder = Directory.CreateDirectory(Path.Combine(_dir, "backup")).FullName;
        var customer = AddCustomer(shell, "高橋 次郎", "1990/05/05");
        await shell.CreateBackupCommand.ExecuteAsync(null);
        // Without a passphrase the backup is refused with this message.
        Assert.Equal("バックアップに失敗しました: バックアップのパスフレーズを入力してください。", shell.BackupStatusMessage);
        shell.BackupPassphrase = "kimon-passphrase";
        await shell.CreateBackupCommand.ExecuteAsync(null);
        Assert.True(File.Exists(shell.BackupFilePath), shell.BackupStatusMessage);
        shell.DeleteSelectedCustomerCommand.Execute(null);

        shell.BackupPassphrase = "wrong";
        // A wrong passphrase leaves the data as it was: a new container still sees no customers.
        await shell.RestoreBackupCommand.ExecuteAsync(null);
        Assert.StartsWith("復元できませんでした", shell.BackupStatusMessage);
        Assert.Empty(Start().Customers);

        shell.BackupPassphrase = "kimon-passphrase";
        await shell.RestoreBackupCommand.ExecuteAsync(null);
        Assert.Equal(customer.Id, Assert.Single(Start().Customers).CustomerId);
    }

    [Fact]
    public void ForgedLicenceTokenIsRefusedAndTrialStays()
    {
        var shell = Start();
        shell.CreateActivationRequestCommand.Execute(null);
        var output = Path.Combine(_dir, "forged.token");
        // This key pair is not the embedded one, so the token it signs must be refused.
        KimonPro.Desktop.Cli.LicenseCli.GenerateKeys(Path.Combine(_dir, "forger.pem"));
        KimonPro.Desktop.Cli.LicenseCli.IssueToken(Path.Combine(_dir, "forger.pem"), shell.ActivationRequestCode, "purchase", output);

        shell.ActivationKeyInput = File.ReadAllText(output).Trim();
        shell.ActivateLicenseCommand.Execute(null);

        Assert.False(shell.IsActivated);
        // A refused token leaves nothing at the program's token path.
        Assert.False(File.Exists(KimonPro.Desktop.KimonAppPlatform.LicenseTokenPath));
        Assert.False(Start().IsActivated);
    }

    [Fact]
    public async Task PolishingWithoutModelFallsBackToOfflinePolisher()
    {
        var shell = Start();
        // Half-width spaces, an ASCII period, four blank lines and no closing 。 are what the
        // offline polisher is given.
        shell.ReadingEditorText = "今日は 良い日です.\n\n\n\n西が吉方位です";

        await shell.PolishReadingTextCommand.ExecuteAsync(null);

        Assert.StartsWith("AIを利用できないため", shell.StatusMessage);
        // The result shows the space removed, the period turned into 。, the blank lines reduced to
        // one, and 。 added at the end.
        Assert.StartsWith("今日は良い日です。\n\n西が吉方位です。", shell.ReadingEditorText);
    }

    [Fact]
    public void FirstStartShowsDiagnosticsOnceThenTheTrialStartScreen()
    {
        var shell = Start();
        Assert.Equal(AppScreen.FirstRunDiagnostics, shell.SelectedScreen);
        Assert.NotEmpty(shell.DiagnosticsLines);
        Assert.False(string.IsNullOrWhiteSpace(shell.RecommendedAiMode));

        shell.StartWorkCommand.Execute(null);

        Assert.Equal(AppScreen.IntakeExecution, shell.SelectedScreen);
        // A restarted container opens at intake, so the end of first-run diagnostics is saved.
        Assert.Equal(AppScreen.IntakeExecution, Start().SelectedScreen);
    }

    // In trial only the trial menu's screens open, a sub-screen going with its parent.
    [Fact]
    public void TrialOpensOnlyTheTrialMenusScreens()
    {
        var shell = Start();
        // Each pair gives the screen asked for and the screen the shell ends on in trial.
        foreach (var (screen, shown) in new[]
        {
            (AppScreen.ChartWorkbench, AppScreen.ChartWorkbench), (AppScreen.CustomerManagement, AppScreen.IntakeExecution),
            (AppScreen.ChartDetails, AppScreen.ChartDetails), (AppScreen.MasterDataManagement, AppScreen.IntakeExecution),
        })
        {
            shell.SelectedScreen = screen;
            Assert.Equal(shown, shell.SelectedScreen);
        }
    }

    [Fact]
    public async Task FortuneRowsCarryThePillarsOfTheirYearAndMonth()
    {
        var shell = Start();
        await Read(shell);
        shell.FortuneYear = 2026;

        // The 2026 row carries 丙午 and the May row 癸巳.
        Assert.Equal("丙午", shell.YearlyFortunes.Single(r => r.Label == "2026年").GanZhiKanji);
        Assert.Equal("癸巳", shell.MonthlyFortunes.Single(r => r.Label == "5月").GanZhiKanji);
        Assert.Contains("吉凶", shell.GlossaryRows.Single(g => g.Term == "八門").Meaning);
    }

    [Fact]
    public void LibrarySearchNarrowsTheEntries()
    {
        var library = Start().Library;
        library.SearchText = "開門";
        Assert.NotEmpty(library.Entries);
        Assert.All(library.Entries, e => Assert.Contains("開門", e.Title + e.Body));
        // A real search narrows the list, while a whitespace search shows every entry again.
        Assert.True(library.Entries.Count < library.TotalCount);

        library.SearchText = " ";
        Assert.Equal(library.TotalCount, library.Entries.Count);
    }

    [Fact]
    public async Task PresentationPagesShowTheReading()
    {
        var shell = Start();
        await Read(shell);
        var doc = shell.LastDocument!;
        var pages = shell.Presentation;

        Assert.Equal(doc.HoiNav.Select(n => n.PurposeLabel), pages.BestDirections.Select(b => b.PurposeLabel));
        // Each best-direction text starts with the palace name from the matching purpose in the
        // reading document.
        Assert.All(doc.HoiNav.Zip(pages.BestDirections), x => Assert.StartsWith(x.First.BestPalaceName, x.Second.Text));
        // Palace doors come in palace number order, matching the document's palaces sorted the
        // same way.
        Assert.Equal(doc.Palaces.OrderBy(p => (int)p.Palace).Select(p => p.DoorName), pages.Palaces.Select(p => p.Door));
    }

    // At 23:30 a rule set that starts the day at 23:00 reads the next day's chart.
    [Fact]
    public async Task RuleSetComparisonShowsWhereRuleSetsDiffer()
    {
        var shell = Start();
        // Option 1 is the day boundary the comment above describes, saved as the user's rule set.
        shell.UserDayBoundary = shell.UserDayBoundaryOptions[1];
        shell.SaveUserRuleSetCommand.Execute(null);
        await Read(shell, time: "23:30");

        // Row 0 is the standard rule set and row 1 the user's, whose memo names the chosen
        // boundary.
        Assert.Equal(2, shell.RuleSetComparisonRows.Count);
        var (standard, user) = (shell.RuleSetComparisonRows[0], shell.RuleSetComparisonRows[1]);
        Assert.Equal(shell.UserDayBoundaryOptions[1], user.DifferenceMemo);
        Assert.NotEqual((standard.DunLabel, standard.ZhiFuLabel), (user.DunLabel, user.ZhiFuLabel));
    }

    // The AI jobs stay behind the licence: a trial user's question gets the product notice, an empty
    // one nothing, and no post draft is written, before or after a reading.
    [Fact]
    public async Task AiAssistantAndPostDraftAnswerTrialWithTheProductNotice()
    {
        var shell = Start();
        // A whitespace-only question adds no message.
        var before = shell.ChatMessages.Count;
        shell.ChatInput = " ";
        await shell.SendChatCommand.ExecuteAsync(null);
        Assert.Equal(before, shell.ChatMessages.Count);
        shell.ChatInput = "値符って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        Assert.StartsWith("AIアシスタントは製品版", shell.ChatMessages[^1].Text);

        // Asked once before a reading and once after; neither request writes a draft.
        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        await Read(shell);
        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        Assert.StartsWith("SNS投稿の下書きは製品版", shell.StatusMessage);
        Assert.True(string.IsNullOrEmpty(shell.SocialPostText));
    }
}
