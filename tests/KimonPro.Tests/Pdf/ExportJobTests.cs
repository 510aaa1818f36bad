/*
 * Runs the desktop's export commands (ProToolsCli and PremiumOfficeCli) against a shared, seeded
 * container and checks the files they write. ExportJobHost is an xUnit class fixture, so its
 * container, three customers and two appointments are built once and shared by every test in the
 * class. Each test exports into its own subfolder and reads the JSON summary the command writes
 * there. The Pdf helper checks that the folder holds exactly one PDF and that its page objects
 * match the summary's PageCount. The follow-up test adds a customer and removes it again, so the
 * other tests keep seeing three.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using KimonPro.Application.Operations;
using KimonPro.Desktop.Cli;
using KimonPro.Tests.Desktop;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace KimonPro.Tests.Pdf;

/// <summary>One program container (trial: no licence token exists) with three customers and two appointments, made through the program's own use cases.</summary>
public sealed class ExportJobHost : IDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory("kimon-export-").FullName;
    public readonly ServiceProvider Provider;
    public readonly string FirstCustomerId;

    public ExportJobHost()
    {
        // The data folder sits under Root, so Dispose removes the database and stores together
        // with the exports.
        Provider = TestHost.Build(Path.Combine(Root, "data"));
        // The customer schema must exist before any customer is created.
        Provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var create = Provider.GetRequiredService<CreateCustomerUseCase>();
        // A birthday three weeks ahead gives the follow-up center at least one event.
        var soon = DateOnly.FromDateTime(DateTime.Now).AddDays(21);
        // The birthday is 46 years before a date three weeks ahead, with the day capped at 28 so
        // the date always exists. For example, if soon is 2026-03-31, the birthday becomes
        // 1980-03-28, still ahead within the year.
        FirstCustomerId = create.ExecuteAsync(new("山田 太郎", "ヤマダ タロウ", new DateOnly(soon.Year - 46, soon.Month, Math.Min(soon.Day, 28)), null, Gender.Male, "", "")).GetAwaiter().GetResult().CustomerId;
        create.ExecuteAsync(new("山田 花子", "ヤマダ ハナコ", new DateOnly(1983, 11, 20), null, Gender.Female, "", "")).GetAwaiter().GetResult();
        create.ExecuteAsync(new("山田 一郎", "ヤマダ イチロウ", new DateOnly(2010, 2, 14), null, Gender.Male, "", "")).GetAwaiter().GetResult();
        // The practice store must be set up before appointments are booked.
        Provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var book = Provider.GetRequiredService<CreateAppointmentUseCase>();
        // This booking is the only one on 2026-03-02, which the prep sheet needs. Its note's comma
        // is what the ICS test expects escaped.
        book.ExecuteAsync(new("山田 花子", new DateTimeOffset(new DateTime(2026, 3, 2, 14, 0, 0, DateTimeKind.Local)), 5000, "仕事", "予約", "初回, 紹介あり")).GetAwaiter().GetResult();
        // This booking falls outside a 30-day window from 2026-03-01, so it is left out of the ICS
        // export.
        book.ExecuteAsync(new("山田 太郎", new DateTimeOffset(new DateTime(2026, 4, 20, 10, 0, 0, DateTimeKind.Local)), 5000, "金運", "予約", "")).GetAwaiter().GetResult();
    }

    public string Dir(string name) => Path.Combine(Root, name);

    public void Dispose()
    {
        // The container is disposed first so services it owns are released before their folder is
        // deleted.
        Provider.Dispose();
        Directory.Delete(Root, recursive: true);
    }
}

[Collection(TestHost.Collection)]
public sealed class ExportJobTests(ExportJobHost host) : IClassFixture<ExportJobHost>
{
    private IServiceProvider P => host.Provider;

    /// <summary>
    /// Each export writes a JSON summary file into its output folder; this reads its root element.
    /// </summary>
    private static JsonElement Json(string dir, string name) => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, name))).RootElement;

    /// <summary>Reads the single file of that extension and checks its page count against the summary's.</summary>
    private static int Pdf(string dir, JsonElement result)
    {
        // Assert.Single fails if the folder holds no PDF or more than one, which is why every test
        // writes to its own folder.
        var path = Assert.Single(Directory.GetFiles(dir, "*.pdf"));
        Assert.Equal(path, result.GetProperty("OutputPath").GetString());
        var bytes = File.ReadAllBytes(path);
        Assert.Equal("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        // Latin1 maps each byte to one character so the binary text can be searched. The \b keeps
        // "/Type /Pages" from matching, so only page objects are counted.
        var pages = Regex.Matches(Encoding.Latin1.GetString(bytes), @"/Type\s*/Page\b").Count;
        Assert.Equal(pages, result.GetProperty("PageCount").GetInt32());
        return pages;
    }

    [Fact]
    public void Calendar_WritesCoverAndMonthTable()
    {
        var dir = host.Dir("calendar");
        Assert.True(ProToolsCli.ExportCalendar(P, dir, "2026", "2"));
        var json = Json(dir, "calendar-pdf-result.json");
        // February 2026 has 28 days.
        Assert.Equal(28, json.GetProperty("DayCount").GetInt32());
        Assert.Equal(2, Pdf(dir, json.GetProperty("Result")));
    }

    [Fact]
    public void Takujitsu_UnreadableDaysFallsBackTo30()
    {
        var dir = host.Dir("takujitsu");
        // The day count "abc" does not parse, so the export falls back to 30 days.
        Assert.True(ProToolsCli.ExportTakujitsu(P, dir, "2026-03-01", "abc"));
        var json = Json(dir, "takujitsu-pdf-result.json");
        Assert.Equal(30, json.GetProperty("RequestedDays").GetInt32());
        Assert.Contains("30日", Path.GetFileName(json.GetProperty("Result").GetProperty("OutputPath").GetString()));
        // cover, one page per purpose (7), the day matrix, closing
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= 10);
    }

    [Fact]
    public void Techo_WritesTheYear()
    {
        var dir = host.Dir("techo");
        Assert.True(ProToolsCli.ExportTecho(P, dir, "2026", "山田 花子"));
        var json = Json(dir, "techo-pdf-result.json");
        Assert.Equal("山田 花子", json.GetProperty("CustomerName").GetString());
        // cover, guide, year overview, 12 months, memo
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= 16);
    }

    [Theory]
    [InlineData("2026-01-10", true, 4)]
    [InlineData("not-a-date", false, 2)]
    public void Diff_ComparesWithThePreviousReadingWhenOneIsGiven(string from, bool prior, int minPages)
    {
        // The folder name carries the case's bool, so the two theory cases never share a folder.
        var dir = host.Dir("diff-" + prior);
        Assert.True(ProToolsCli.ExportDiff(P, dir, from, "山田 花子", "2026-08-31", "18:37"));
        var json = Json(dir, "diff-pdf-result.json");
        Assert.Equal(prior, json.GetProperty("HasPriorReading").GetBoolean());
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= minPages);
    }

    [Fact]
    public void ProTools_RefuseBadYearAndUnwritableFolder()
    {
        var dir = host.Dir("bad-year");
        // Year 1800 and month 13 are both refused, and no output folder is created, as the check
        // below shows.
        Assert.False(ProToolsCli.ExportCalendar(P, dir, "1800", "2"));
        Assert.False(ProToolsCli.ExportCalendar(P, dir, "2026", "13"));
        Assert.False(Directory.Exists(dir));
        var file = host.Dir("a-file");
        // A file sits where a parent folder would go, so the output folder under it cannot be
        // created.
        File.WriteAllText(file, "");
        Assert.False(ProToolsCli.ExportTecho(P, Path.Combine(file, "out"), "2026", ""));
    }

    [Fact]
    public void Ruleset_ComparesEveryProfile()
    {
        var dir = host.Dir("ruleset");
        Assert.True(PremiumOfficeCli.ExportRuleset(P, dir, "2026-08-31", "18:37", "day"));
        // cover, board table, best directions, palace differences, closing
        Assert.True(Pdf(dir, Json(dir, "ruleset-pdf-result.json")) >= 5);
    }

    [Fact]
    public void Family_PairsTheRegisteredCustomers()
    {
        var dir = host.Dir("family");
        Assert.True(PremiumOfficeCli.ExportFamily(P, dir, "x"));
        var json = Json(dir, "family-pdf-result.json");
        // With three customers there are 3 × 2 / 2 = 3 pairs.
        Assert.Equal(3, json.GetProperty("MemberCount").GetInt32());
        Assert.Equal(3, json.GetProperty("Result").GetProperty("PairCount").GetInt32());
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= 4);
    }

    [Fact]
    public void MailDraft_ClampsTheLengthAndWritesPdfAndText()
    {
        var dir = host.Dir("mail");
        Assert.True(PremiumOfficeCli.ExportMailDraft(P, dir, "100", "仕事", "山田 花子", null, null));
        var json = Json(dir, "mail-draft-result.json");
        // A requested length of 100 is raised to 200.
        Assert.Equal(200, json.GetProperty("TargetChars").GetInt32());
        Assert.Equal(File.ReadAllText(Path.Combine(dir, "mail-draft.txt")).Length, json.GetProperty("Pdf").GetProperty("CharCount").GetInt32());
        Assert.True(Pdf(dir, json.GetProperty("Pdf")) >= 1);
    }

    [Fact]
    public void LecturerKit_IntermediateMasksEveryStep()
    {
        var dir = host.Dir("lecturer");
        Assert.True(PremiumOfficeCli.ExportLecturerKit(P, dir, "2", null, null, null));
        var json = Json(dir, "lecturer-kit-result.json");
        Assert.Equal("Intermediate", json.GetProperty("Level").GetString());
        Assert.Equal(json.GetProperty("StepCount").GetInt32(), json.GetProperty("MaskedSteps").GetArrayLength());
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= 2);
    }

    /// <summary>The program's services, with the request to the follow-up exporter kept as it is handed on.</summary>
    private sealed class FollowUpRecorder(IServiceProvider inner) : IServiceProvider, IFollowUpCenterPdfExporter
    {
        public FollowUpCenterPdfRequest? Request;
        public object? GetService(Type type) => type == typeof(IFollowUpCenterPdfExporter) ? this : inner.GetService(type);
        /// <summary>
        /// The request is stored in the field first and then forwarded unchanged to the container's
        /// exporter.
        /// </summary>
        public FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request) => inner.GetRequiredService<IFollowUpCenterPdfExporter>().Export(Request = request);
    }

    [Fact]
    public async Task FollowUp_WritesOneLetterPerCustomerWithEvents()
    {
        // A customer with no birth date gets no letter and is named as left out.
        var customers = P.GetRequiredService<ICustomerRepository>();
        // Created straight through the repository with a default birth date.
        var undated = await customers.CreateAsync(new("山田 次郎", "", default, null, Gender.Male, "", ""), default);
        var dir = host.Dir("followup");
        var recorder = new FollowUpRecorder(P);
        // The finally deletes the extra customer even if the export fails, so later tests in the
        // shared fixture still see three customers.
        try { Assert.True(PremiumOfficeCli.ExportFollowUp(recorder, dir, "6")); }
        finally { await customers.DeleteAsync(undated.CustomerId, default); }
        Assert.Equal(["山田 次郎"], recorder.Request!.SkippedCustomerNames);
        Assert.DoesNotContain(recorder.Request.Letters, l => l.CustomerName == "山田 次郎");
        var json = Json(dir, "followup-result.json");
        Assert.Equal(3, json.GetProperty("Months").GetInt32());
        var letters = json.GetProperty("LetterCount").GetInt32();
        // At least the first customer has a birthday 21 days ahead, so there is at least one
        // letter, and at most three customers get one.
        Assert.InRange(letters, 1, 3);
        // Besides one page per letter, the PDF has at least one more page.
        Assert.True(Pdf(dir, json.GetProperty("Result")) >= 1 + letters);
    }

    [Fact]
    public void PrepSheet_OneSheetForTheDaysAppointment()
    {
        var dir = host.Dir("prep");
        Assert.True(PremiumOfficeCli.ExportPrepSheet(P, dir, "2026-03-02"));
        var json = Json(dir, "prepsheet-result.json");
        Assert.Equal(1, json.GetProperty("AppointmentCount").GetInt32());
        Assert.Equal(1, Pdf(dir, json.GetProperty("Result")));
    }

    [Fact]
    public void Monthly_WritesTwelveMonthsAndRefusesABadYear()
    {
        // Year 3000 is refused before any folder is made.
        Assert.False(PremiumOfficeCli.ExportMonthly(P, host.Dir("monthly-bad"), "3000", null));
        Assert.False(Directory.Exists(host.Dir("monthly-bad")));
        var dir = host.Dir("monthly");
        Assert.True(PremiumOfficeCli.ExportMonthly(P, dir, "2026", "山田 花子"));
        // cover, year overview, 12 months, closing
        Assert.True(Pdf(dir, Json(dir, "monthly-pdf-result.json")) >= 15);
    }

    [Theory]
    [InlineData("word", "Rtf", ".rtf")]
    [InlineData("doc", "Txt", ".txt")]
    public void Text_WritesRtfOrFallsBackToPlainText(string format, string expected, string ext)
    {
        var dir = host.Dir("text-" + format);
        Assert.True(PremiumOfficeCli.ExportText(P, dir, format, "山田 花子", "2026-08-31", "18:37"));
        var json = Json(dir, "text-export-result.json");
        Assert.Equal(expected, json.GetProperty("Format").GetString());
        var path = json.GetProperty("OutputPath").GetString()!;
        Assert.Equal(ext, Path.GetExtension(path));
        // The file is decoded as UTF-8 for both formats, with the RTF expected to be pure ASCII.
        var bytes = File.ReadAllBytes(path);
        var text = Encoding.UTF8.GetString(bytes);
        if (ext == ".rtf")
        {
            Assert.StartsWith(@"{\rtf1", text);
            Assert.EndsWith("}", text);
            Assert.Equal(text.Count(c => c == '{'), text.Count(c => c == '}'));
            Assert.True(text.All(c => c < 0x80));
            // 山田 as \uN? escapes
            Assert.Contains(@"\u23665?\u30000?", text);
        }
        else
        {
            // The plain-text file starts with the UTF-8 byte order mark.
            Assert.Equal([0xEF, 0xBB, 0xBF], bytes[..3]);
            Assert.Contains("お名前：山田 花子 様", text);
            Assert.Contains("■鑑定文", text);
        }
    }

    [Fact]
    public void Ics_ExportsTheAppointmentsInRange()
    {
        var dir = host.Dir("ics");
        // The day count "abc" falls back to 30. The window from 2026-03-01 then holds the
        // 2026-03-02 booking but not 2026-04-20.
        Assert.True(PremiumOfficeCli.ExportIcs(P, dir, "2026-03-01", "abc"));
        var json = Json(dir, "ics-export-result.json");
        Assert.Equal(30, json.GetProperty("Days").GetInt32());
        Assert.Equal(1, json.GetProperty("EventCount").GetInt32());
        var raw = File.ReadAllText(json.GetProperty("OutputPath").GetString()!);
        Assert.StartsWith("BEGIN:VCALENDAR\r\n", raw);
        Assert.EndsWith("END:VCALENDAR\r\n", raw);
        Assert.DoesNotContain("\n", raw.Replace("\r\n", ""));
        // Every physical line, folded at CRLF, stays within 75 bytes.
        Assert.All(raw.Split("\r\n"), l => Assert.True(Encoding.UTF8.GetByteCount(l) <= 75));
        // Unfolded (RFC 5545 3.1): one event, UTC times, escaped text.
        var lines = raw.Replace("\r\n ", "").Split("\r\n");
        Assert.Single(lines, l => l == "BEGIN:VEVENT");
        // The expected start is the local booking time converted to UTC, and DTEND is one hour
        // after it.
        var start = new DateTimeOffset(new DateTime(2026, 3, 2, 14, 0, 0, DateTimeKind.Local)).UtcDateTime;
        Assert.Contains($"DTSTART:{start:yyyyMMdd'T'HHmmss'Z'}", lines);
        Assert.Contains($"DTEND:{start.AddHours(1):yyyyMMdd'T'HHmmss'Z'}", lines);
        Assert.Contains(lines, l => l.StartsWith("SUMMARY:山田 花子 様"));
        // In the text value, the note's comma is escaped with a backslash.
        Assert.Contains(lines, l => l.StartsWith("DESCRIPTION:") && l.Contains(@"初回\, 紹介あり"));
        Assert.Contains(lines, l => l.StartsWith("UID:") && l.EndsWith("@kimonpro"));
    }

    [Fact]
    public void Batch_WritesTheChosenKindsPerCustomer()
    {
        var dir = host.Dir("batch");
        // Two kinds for one customer id give two generated files.
        Assert.True(PremiumOfficeCli.ExportBatch(P, dir, "diff,techo", "2026", host.FirstCustomerId));
        var json = Json(dir, "batch-summary.json");
        Assert.Equal(0, json.GetProperty("ErrorCount").GetInt32());
        Assert.Equal(2, json.GetProperty("GeneratedCount").GetInt32());
        Assert.All(json.GetProperty("Generated").EnumerateArray(), g => Assert.True(File.Exists(g.GetProperty("OutputPath").GetString())));
    }
}
