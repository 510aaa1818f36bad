/*
 * Runs each premium tool without the desk window, driven by command-line options. Every public
 * Export method first passes the edition gate and resolves a full output folder. It then parses
 * loose text options with fallbacks, takes services from the dependency-injection provider, builds
 * content and hands it to an exporter, and finally writes a JSON summary beside the output.
 * Customer-based tools go through LoadCustomers, and appointment-based tools initialize the
 * practice store before listing appointments, so those initialization calls must precede any
 * query. The static DesignThemeId is shared state that the caller sets once and most PDF requests
 * pass along. Most methods decide their return value in Finish, from whether the exporter reported
 * an output path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.ViewModels;
using KimonPro.Rulesets;
using KimonPro.Text;
using Microsoft.Extensions.DependencyInjection;

namespace KimonPro.Desktop.Cli;

/// <summary>
/// プロプレミアム専用の運用ツール（流派比較PDF／家族相性マトリクスPDF／メール鑑定パック／講師キットPDF／フォローセンターPDF／
/// 鑑定準備シートPDF／SNS素材スタジオ／月運深掘りレポートPDF／テキスト・RTF書き出し／.icsカレンダー書き出し／一括量産）の
/// 無人・自動検証経路。各ツールはプレミアム契約専用なので、ここでも
/// <see cref="PremiumOfficeCli.RequirePremium"/> を要求する。
///
/// 作成した結果は出力先ディレクトリに <c>*-result.json</c> などのJSONとして書き記す。
/// </summary>
internal static class PremiumOfficeCli {
    /// <summary>作成した設計テーマ（<c>--design-theme</c>）。空=無指定。</summary>
    public static string? DesignThemeId { get; set; }

    private static readonly JsonSerializerOptions JsonOptions = new() {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>日時未指定時のサンプル鑑定日時（メール鑑定パック・講師キット・テキスト書き出し）。</summary>
    private static readonly DateTime SampleMoment = new(2026, 8, 31, 18, 37, 0);

    /// <summary>
    /// プロ鑑定系ツールの共通ゲート。プレミアム版以外は生成しない。
    /// </summary>
    private static bool RequirePremium(string toolName) {
        // Checked on every tool call, so when the edition is not premium no directory is created
        // and no service is resolved; the caller gets false and a message on standard error.
        if (KimonPro.Presentation.Navigation.AppEdition.IsPremium) {
            return true;
        }

        Console.Error.WriteLine($"{toolName}はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。");
        return false;
    }

    internal static string PrepareDirectory(string outputDirectory) {
        // Relative paths resolve against the process's current directory, and CreateDirectory does
        // nothing if the folder exists. The full path is what later Path.Combine calls and
        // exporters receive.
        string dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        return dir;
    }

    internal static void WriteJson(string directory, string fileName, object result) {
        // Overwrites any earlier summary of the same name, so repeated runs into one folder keep
        // only the latest result.
        File.WriteAllText(Path.Combine(directory, fileName), JsonSerializer.Serialize(result, JsonOptions), System.Text.Encoding.UTF8);
    }

    private static bool Finish(string outputPath, string message) {
        // Exporters signal failure with an empty output path, so that alone decides the return
        // value; the message goes to standard output on success and to standard error on failure.
        if (!string.IsNullOrEmpty(outputPath)) {
            Console.WriteLine(message);
            return true;
        }

        Console.Error.WriteLine(message);
        return false;
    }

    /// <summary>
    /// Invariant culture keeps parsing independent of the machine's locale. Null, blank or
    /// non-numeric text such as "abc" yields the fallback, while "-3" parses to -3 and is left for
    /// the caller to clamp.
    /// </summary>
    internal static int ParseInt(string? text, int fallback) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;

    /// <summary>
    /// Any text that DateOnly cannot parse in invariant culture, including null, returns the
    /// fallback instead of throwing.
    /// </summary>
    internal static DateOnly ParseDate(string? text, DateOnly fallback) =>
        DateOnly.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly d) ? d : fallback;

    internal static DateTime ParseMoment(string? dateText, string? timeText, DateTime fallback) {
        // The date decides everything: without a valid date the whole fallback moment is used, and
        // the time text is ignored even if it is valid.
        if (!DateOnly.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly d)) {
            return fallback;
        }

        // A valid date with a missing or unparsable time becomes that date at 12:00; for example,
        // a date with time "abc" yields noon of that date.
        TimeOnly t = TimeOnly.TryParse(timeText, CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly parsed)
            ? parsed
            : new TimeOnly(12, 0);
        return d.ToDateTime(t);
    }

    /// <summary>ファイル名に使えない文字を「_」に変える。</summary>
    private static string Segment(string name) => string.Join("_", name.Split(Path.GetInvalidFileNameChars()));

    /// <summary>顧客ストアを初期化し、顧客一覧（最大500件）を読み込む。</summary>
    private static IReadOnlyList<CustomerListItemDto> LoadCustomers(IServiceProvider provider) {
        // The store is initialized before the search runs, and both tasks are awaited by blocking.
        // The search returns at most 500 customers, so every tool that uses this list sees no more
        // than that.
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        return provider.GetRequiredService<SearchCustomersUseCase>()
            .ExecuteAsync(new CustomerSearchQuery(string.Empty, 500, 0))
            .GetAwaiter().GetResult();
    }

    private static KimonMonthAnalyzer NewAnalyzer(IServiceProvider provider) {
        // Every analyzer uses the standard profile preset with the registered chart calculator and
        // scorer. A new instance is made per call, so no analyzer state carries between tools.
        KimonProfile profile = KimonProfilePresets.Standard;
        return new KimonMonthAnalyzer(
            profile,
            provider.GetRequiredService<IKimonChartCalculator>(),
            provider.GetRequiredService<IHoiScorer>());
    }

    /// <summary>流派比較PDF（<c>--kind ruleset</c>）。</summary>
    public static bool ExportRuleset(IServiceProvider provider, string outputDirectory, string? momentDate, string? momentTime, string? kindText) {
        if (!RequirePremium("流派比較PDF")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // Without a valid date the current local time is used, so two runs give different charts
        // unless a date is given.
        DateTime when = ParseMoment(momentDate, momentTime, DateTime.Now);
        string kind = (kindText ?? "").Trim();
        // Only the exact trimmed values "日盤", "hi" or "day" select BanKind.Hi. The comparison is
        // case-sensitive, so "Day", an empty option or null falls to BanKind.Toki.
        BanKind ban = kind == "日盤" || kind == "hi" || kind == "day"
            ? BanKind.Hi
            : BanKind.Toki;
        KimonRulesetComparisonContent content = KimonRulesetComparisonBuilder.Build(
            when, ban, provider.GetRequiredService<KimonReadingComposer>());

        // The practitioner profile is loaded fresh from its store for this export and is passed
        // with the flag false and the shared design theme.
        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        KimonRulesetPdfResult result = provider.GetRequiredService<IKimonRulesetComparisonPdfExporter>().Export(
            new KimonRulesetPdfRequest(content, dir, profile, false, DesignThemeId));
        WriteJson(dir, "ruleset-pdf-result.json", result);
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>家族相性マトリクスPDF（<c>--kind family</c>）。</summary>
    public static bool ExportFamily(IServiceProvider provider, string outputDirectory, string? countText) {
        if (!RequirePremium("家族相性マトリクスPDF")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // A missing or unparsable count becomes 6 before ClampCount bounds it; the clamped value
        // is what the summary reports as RequestedCount.
        int count = KimonFamilySelector.ClampCount(ParseInt(countText, 6));
        // 顧客一覧から直近の <paramref name="count"/> 名を SelectRecent で選ぶ。
        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider);
        // Only id, name, birth date and update time reach the selector. The summary records both
        // RequestedCount and MemberCount, so any shortfall is visible.
        IReadOnlyList<KimonFamilyMember> members = KimonFamilySelector.SelectRecent(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.UpdatedAt)), count);

        // The matrix is computed against the current local time with the standard preset.
        KimonFamilyMatrixContent content = KimonFamilyMatrixBuilder.Build(
            members, DateTime.Now, KimonProfilePresets.Standard,
            provider.GetRequiredService<IKimonCompatibilityComposer>());

        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        KimonFamilyPdfResult result = provider.GetRequiredService<IKimonFamilyMatrixPdfExporter>().Export(
            new KimonFamilyPdfRequest(content, dir, profile, false, DesignThemeId));
        WriteJson(dir, "family-pdf-result.json", new {
            RequestedCount = count, MemberCount = members.Count, Members = members.Select(m => new { m.CustomerId, m.DisplayName }).ToList(),
            Result = result
        });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>メール鑑定パック：鑑定テキスト＋定型文のPDF（<c>--kind mail</c>）。</summary>
    public static bool ExportMailDraft(IServiceProvider provider, string outputDirectory, string? charsText, string? themeText, string? name, string? momentDate, string? momentTime) {
        if (!RequirePremium("メール鑑定パック")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // Length is clamped to 200–6000 characters: "100" becomes 200, "9000" becomes 6000, and an
        // unparsable value becomes 1600.
        int chars = Math.Clamp(ParseInt(charsText, 1600), 200, 6000);
        MailDraftBuilder.CategoryOption category = MailDraftBuilder.ResolveCategoryFromLoose(themeText);
        // A blank or missing name falls back to the sample name, and that same name fills the
        // {customerName} placeholder in the templates.
        string displayName = string.IsNullOrWhiteSpace(name) ? "サンプル 太郎" : name.Trim();
        // Local helper applied to the greeting, closing and disclaimer. A null template becomes
        // empty text, then each {customerName} and {category} token is replaced by the display
        // name and the resolved category label.
        string Fill(string? t) => (t ?? "").Replace("{customerName}", displayName).Replace("{category}", category.Label);
        // Falls back to the fixed sample moment rather than the current time, so runs without a
        // date always produce the same chart.
        DateTime when = ParseMoment(momentDate, momentTime, SampleMoment);

        // The reading is always composed on BanKind.Toki with the standard preset. The narrative
        // built from it then goes, with the category id and target length, to
        // MailDraftBuilder.Build.
        KimonReadingDocument document = provider.GetRequiredService<KimonReadingComposer>().Compose(new KimonReadingRequest(
            displayName, CustomerId: null, MomentJst: when, Kind: BanKind.Toki, Profile: KimonProfilePresets.Standard));
        string narrative = ShellViewModel.BuildReadingNarrative(document);
        MailDraftBuilder.MailDraftResult built = MailDraftBuilder.Build(narrative, category.Id, chars);

        MailTemplateSet templates = provider.GetRequiredService<IMailTemplateStore>().Load();
        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The PDF receives the built text rather than the raw narrative, with IsTrial false
        // and no design theme in this request.
        MailReadingPdfResult result = provider.GetRequiredService<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
            displayName, category.Label, chars, built.Text, Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer),
            dir, profile, IsTrial: false));

        // 作成した鑑定テキストはファイルにも残す。
        File.WriteAllText(Path.Combine(dir, "mail-draft.txt"), built.Text, new System.Text.UTF8Encoding(true));
        // Records the target beside the actual character count, the bounds and whether the count
        // fell within them, so a length miss shows in the summary even when the PDF was written.
        WriteJson(dir, "mail-draft-result.json", new {
            Category = category.Label, TargetChars = chars, CharCount = built.CharCount,
            built.LowerBound, built.UpperBound, built.WithinBounds,
            Headings = built.UsedHeadings,
            Pdf = result
        });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>講師キットPDF（<c>--kind lecturer</c>）。</summary>
    public static bool ExportLecturerKit(IServiceProvider provider, string outputDirectory, string? levelText, string? name, string? momentDate, string? momentTime) {
        if (!RequirePremium("講師キットPDF")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // A missing level means beginner. The value is trimmed and lower-cased, so "Intermediate"
        // matches too, while anything unrecognised, such as "3", yields Beginner.
        string level = (levelText ?? "beginner").Trim().ToLowerInvariant();
        LecturerKitLevel lvl = level is "intermediate" or "中級" or "2" ? LecturerKitLevel.Intermediate : LecturerKitLevel.Beginner;
        DateTime when = ParseMoment(momentDate, momentTime, SampleMoment);
        string displayName = string.IsNullOrWhiteSpace(name) ? "題材の盤" : name.Trim();
        // Blank names get a placeholder title. The composed reading feeds the steps and the quiz,
        // while the FAQ comes from the text repository alone with the argument 14.
        KimonReadingDocument readingDoc = provider.GetRequiredService<KimonReadingComposer>().Compose(
            new KimonReadingRequest(displayName, CustomerId: null, MomentJst: when, Kind: BanKind.Toki, Profile: KimonProfilePresets.Standard));
        KimonTextRepository text = provider.GetRequiredService<KimonTextRepository>();

        IReadOnlyList<LecturerKitStepDto> steps = KimonLecturerKitContentBuilder.BuildSteps(readingDoc, lvl, text);
        IReadOnlyList<LecturerKitQuizDto> quiz = KimonLecturerKitContentBuilder.BuildQuiz(readingDoc, lvl, text);
        IReadOnlyList<LecturerKitFaqDto> faq = KimonLecturerKitContentBuilder.BuildFaq(text, 14);

        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        LecturerKitPdfResult result = provider.GetRequiredService<ILecturerKitPdfExporter>().Export(new LecturerKitPdfRequest(
            displayName, when, lvl, steps, faq, quiz, dir, profile, IsTrial: false, DesignThemeId));
        // The summary lists the titles of steps flagged IsMasked next to the counts, so masking
        // for the chosen level can be checked without opening the PDF.
        WriteJson(dir, "lecturer-kit-result.json", new {
            Level = lvl.ToString(), StepCount = steps.Count, MaskedSteps = steps.Where(s => s.IsMasked).Select(s => s.Title).ToList(), QuizCount = quiz.Count, Result = result
        });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>フォローセンターPDF（<c>--kind followup</c>）。</summary>
    public static bool ExportFollowUp(IServiceProvider provider, string outputDirectory, string? monthsText) {
        if (!RequirePremium("フォローセンターPDF")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // Months are limited to 1–3: "6" becomes 3, "0" or "-2" becomes 1, and a missing value
        // gives 3.
        int months = Math.Clamp(ParseInt(monthsText, 3), 1, 3);
        DateOnly rangeFrom = DateOnly.FromDateTime(DateTime.Now);
        // The range runs forward from today's local date by the month count. AddMonths keeps the
        // day where it can and clamps to the month's end otherwise.
        DateOnly rangeTo = rangeFrom.AddMonths(months);

        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider);
        KimonMonthAnalyzer analyzer = NewAnalyzer(provider);
        MailTemplateSet templates = provider.GetRequiredService<IMailTemplateStore>().Load();

        var letters = new List<FollowUpLetterInput>();
        var noDate = new List<string>();
        var failures = new List<object>();
        // Ordinal sorting gives a culture-independent, repeatable letter order.
        IOrderedEnumerable<CustomerListItemDto> byName = customers.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        foreach (CustomerListItemDto c in byName) {
            // Customers with no birth date are not analyzed; only their names are collected and
            // handed to the exporter as the noDate list.
            if (c.BirthDate == default) {
                noDate.Add(c.DisplayName);
                continue;
            }

            // A failure for one customer, in parsing the theme or detecting events, is recorded
            // with its message and the loop moves on, so one bad record never stops the PDF.
            try {
                HoiPurpose purpose = KimonPurposeParser.Parse(c.LastReadingTheme);
                IReadOnlyList<KimonFollowUpEvent> events = KimonFollowUpDetector.Detect(analyzer, c.CustomerId, c.DisplayName.Trim(), c.BirthDate, purpose, rangeFrom, months);
                // Customers with no events in the range get no letter but still count in
                // TotalCustomers.
                if (events.Count == 0) {
                    continue;
                }

                // The opening and closing texts are fixed strings filled with the trimmed name,
                // not taken from the template store. Only the disclaimer comes from the stored
                // templates.
                letters.Add(new FollowUpLetterInput(
                    c.CustomerId,
                    c.DisplayName.Trim(),
                    HoiPurposeLabel(purpose),
                    events,
                    KimonFollowUpTexts.Fill("{customerName} 様\n\nいつもご利用いただき、ありがとうございます。これから数か月の暦の上で、ご連絡のきっかけになりそうな節目をお知らせします。", c.DisplayName.Trim()),
                    KimonFollowUpTexts.Fill("ご予定やお気持ちに合わせて、無理のない範囲でお役立てください。気になることがあれば、いつでもお気軽にご相談ください。", c.DisplayName.Trim())));
            } catch (Exception ex) {
                failures.Add(new { c.CustomerId, c.DisplayName, Error = ex.Message });
            }
        }

        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        FollowUpCenterPdfResult result = provider.GetRequiredService<IFollowUpCenterPdfExporter>().Export(new FollowUpCenterPdfRequest(
            rangeFrom, rangeTo, months, customers.Count, letters, noDate, templates.Disclaimer, dir, profile, IsTrial: false, DesignThemeId));
        WriteJson(dir, "followup-result.json", new {
            Months = months, TotalCustomers = customers.Count, LetterCount = letters.Count,
            EventCount = letters.Sum(l => l.Events.Count), Errors = failures, Result = result
        });
        return Finish(result.OutputPath, result.Message);
    }

    private static string HoiPurposeLabel(HoiPurpose purpose) => HoiPurposeCatalog.Label(purpose);

    /// <summary>鑑定準備シートPDF（<c>--kind prepsheet</c>）。指定日の予約ごとに準備シートを組み立てる。</summary>
    public static bool ExportPrepSheet(IServiceProvider provider, string outputDirectory, string? dateText) {
        if (!RequirePremium("鑑定準備シートPDF")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // A missing or unparsable date means today's local date.
        DateOnly target = ParseDate(dateText, DateOnly.FromDateTime(DateTime.Now));

        // The practice store is initialized before listing. Up to 5000 appointments are fetched,
        // and the day's list is drawn only from those.
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        IReadOnlyList<AppointmentDto> all = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();
        // Each appointment time is converted to local time before its date is compared, so the day
        // boundary follows the machine's time zone; matches are sorted by time.
        IReadOnlyList<AppointmentDto> onDay = [.. (from a in all where DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == target orderby a.ScheduledAt select a)];
        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider);
        KimonReadingComposer composer = provider.GetRequiredService<KimonReadingComposer>();
        KimonMonthAnalyzer analyzer = NewAnalyzer(provider);
        ICockpitNoteStore cockpitNotes = provider.GetRequiredService<ICockpitNoteStore>();
        ListReadingSessionsUseCase listSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();

        var inputs = new List<PrepSheetAppointmentInput>();
        foreach (AppointmentDto appointment in onDay) {
            // Customers are matched by exact, trimmed, ordinal name equality. Two or more matches
            // set the duplicate flag and, like zero matches, leave no lookup, so history is
            // fetched only for a unique match.
            var matched = customers.Where(c => string.Equals(c.DisplayName.Trim(), appointment.CustomerName.Trim(), StringComparison.Ordinal)).ToList();
            bool duplicateNameOnTheDay = matched.Count > 1;
            CustomerListItemDto? unique = matched.Count == 1 ? matched[0] : null;
            KimonPrepSheetContentBuilder.CustomerLookup lookup = unique is null
                ? null!
                : new KimonPrepSheetContentBuilder.CustomerLookup(unique.CustomerId, unique.DisplayName, unique.BirthDate, unique.LastReadingTheme);

            ReadingSessionDto? latestSession = null;
            CockpitNoteEntry? latestNote = null;
            if (unique is not null) {
                // One session is requested and the newest is taken. Any exception here is
                // swallowed and the sheet is built without a previous session, but the note
                // store's Load call is not caught.
                try { latestSession = listSessions.ExecuteAsync(unique.CustomerId, 1).GetAwaiter().GetResult().OrderByDescending(s => s.CreatedAt).FirstOrDefault(); } catch { /* セッション履歴の取得失敗は無視 */ }
                latestNote = cockpitNotes.Load(unique.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();
            }

            // Builds one input per appointment, in appointment time order, combining the target
            // date, the duplicate flag and any history found.
            inputs.Add(KimonPrepSheetContentBuilder.Build(appointment, lookup, target, latestSession, latestNote, composer, analyzer, KimonProfilePresets.Standard, duplicateNameOnTheDay));
        }

        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        PrepSheetPdfResult result = provider.GetRequiredService<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(
            target, inputs, dir, profile, IsTrial: false, DesignThemeId));
        // The date is written as yyyy-MM-dd; on a day without appointments the export still runs
        // with an empty list.
        WriteJson(dir, "prepsheet-result.json", new { Date = target.ToString("yyyy-MM-dd"), AppointmentCount = inputs.Count, Result = result });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>SNS/メルマガ用素材スタジオ（<c>--kind sns</c>。1枚／週見渡し、テンプレ×サイズ×カラーの組み合わせで量産）。</summary>
    public static bool ExportSns(IServiceProvider provider, string outputDirectory, string? dateText, string? templateText, string? sizeText, string? colorText, bool week) {
        if (!RequirePremium("SNS素材スタジオ")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        DateOnly date = ParseDate(dateText, DateOnly.FromDateTime(DateTime.Now));

        // "all" yields all three templates, "2"/"door" and "3"/"kakkyoku" pick one each, and
        // anything else, including the default "1", picks TodayHoi.
        SnsCardTemplateKind[] templates = (templateText ?? "1").Trim().ToLowerInvariant() switch {
            "all" => [SnsCardTemplateKind.TodayHoi, SnsCardTemplateKind.TodayDoor, SnsCardTemplateKind.TodayKakkyoku],
            "2" or "door" => [SnsCardTemplateKind.TodayDoor],
            "3" or "kakkyoku" => [SnsCardTemplateKind.TodayKakkyoku],
            _ => [SnsCardTemplateKind.TodayHoi]
        };
        // Sizes and colors follow the same pattern: an unknown value falls back to the first kind,
        // so a typo never fails but produces the default.
        SnsCardSizeKind[] sizes = (sizeText ?? "square").Trim().ToLowerInvariant() switch {
            "all" => [SnsCardSizeKind.Square, SnsCardSizeKind.Portrait],
            "portrait" or "tate" or "縦長" => [SnsCardSizeKind.Portrait],
            _ => [SnsCardSizeKind.Square]
        };
        SnsCardColorThemeKind[] colors = (colorText ?? "white").Trim().ToLowerInvariant() switch {
            "all" => [SnsCardColorThemeKind.White, SnsCardColorThemeKind.Ink, SnsCardColorThemeKind.Kinari],
            "ink" or "墨" => [SnsCardColorThemeKind.Ink],
            "kinari" or "生成り" => [SnsCardColorThemeKind.Kinari],
            _ => [SnsCardColorThemeKind.White]
        };

        IKimonChartCalculator calculator = provider.GetRequiredService<IKimonChartCalculator>();
        IHoiScorer scorer = provider.GetRequiredService<IHoiScorer>();
        KimonReadingComposer composer = provider.GetRequiredService<KimonReadingComposer>();
        KimonTextRepository text = provider.GetRequiredService<KimonTextRepository>();
        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        ISnsCardImageExporter exporter = provider.GetRequiredService<ISnsCardImageExporter>();
        KimonProfile displayProfile = KimonProfilePresets.Standard;

        var results = new List<SnsCardExportResult>();
        // Requests number templates × sizes × colors. With all three options set to "all" that is
        // 3 × 2 × 3 = 18 requests, each giving one card, or several through ExportWeek in week
        // mode.
        foreach (SnsCardTemplateKind template in templates) {
            // Week content is built only for TodayHoi. Door and kakkyoku keep single-day content,
            // yet in week mode every request still goes through ExportWeek.
            bool isWeek = week && template == SnsCardTemplateKind.TodayHoi;
            // Content is built once per template and reused for every size and color combination.
            SnsCardContent content = template switch {
                SnsCardTemplateKind.TodayDoor => KimonSnsContentBuilder.BuildTodayDoor(date, displayProfile, calculator, scorer, text),
                SnsCardTemplateKind.TodayKakkyoku => KimonSnsContentBuilder.BuildTodayKakkyoku(date, displayProfile, composer),
                _ => isWeek
                    ? KimonSnsContentBuilder.BuildWeekHoi(date, displayProfile, calculator, scorer)
                    : KimonSnsContentBuilder.BuildTodayHoi(date, displayProfile, calculator, scorer)
            };
            foreach (SnsCardSizeKind size in sizes) {
                foreach (SnsCardColorThemeKind color in colors) {
                    var request = new SnsCardExportRequest(template, content, date, size, color, profile, dir, isWeek);
                    if (week) {
                        results.AddRange(exporter.ExportWeek(request));
                    } else {
                        results.Add(exporter.Export(request));
                    }
                }
            }
        }

        // Success needs at least one result and a path on every one. With no results, allOk is
        // false and neither message below is printed.
        bool allOk = results.Count > 0 && results.All(r => !string.IsNullOrEmpty(r.OutputPath));
        WriteJson(dir, "sns-export-result.json", new { Mode = week ? "week" : "single", Count = results.Count, Files = results });
        // Only the first result's message is printed; every result's path and message is in the
        // JSON summary.
        if (!allOk && results.Count > 0) {
            Console.Error.WriteLine(results[0].Message);
        } else if (allOk) {
            Console.WriteLine($"SNS素材を{results.Count}枚作成しました。");
        }

        return allOk;
    }

    /// <summary>月運深掘りレポートPDF（<c>--kind monthly</c>）。</summary>
    public static bool ExportMonthly(IServiceProvider provider, string outputDirectory, string? yearText, string? name) {
        if (!RequirePremium("月運深掘りレポートPDF")) {
            return false;
        }

        // The year defaults to the current one, and an out-of-range value stops before any
        // directory is created.
        int year = ParseInt(yearText, DateTime.Now.Year);
        if (year is < 1901 or > 2099) {
            Console.Error.WriteLine("--year は1901〜2099で指定してください。");
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // A missing name becomes empty text, and the report is built from a new analyzer with the
        // standard preset.
        KimonMonthlyDeepContent content = KimonMonthlyDeepBuilder.Build(year, (name ?? "").Trim(), NewAnalyzer(provider));
        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        KimonMonthlyDeepPdfResult result = provider.GetRequiredService<IKimonMonthlyDeepPdfExporter>().Export(
            new KimonMonthlyDeepPdfRequest(content, dir, profile, false, DesignThemeId));
        WriteJson(dir, "monthly-pdf-result.json", result);
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>テキスト/RTF書き出し（<c>--kind text</c>。サンプル鑑定をTxt/RTFに）。</summary>
    public static bool ExportText(IServiceProvider provider, string outputDirectory, string? formatText, string? name, string? momentDate, string? momentTime) {
        if (!RequirePremium("テキスト/RTF書き出し")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        // "rtf" or "word", in any case, selects RTF; anything else, including an unknown format,
        // writes plain text.
        string format = (formatText ?? "txt").Trim().ToLowerInvariant();
        TextReportFormat textFormat = format is "rtf" or "word" ? TextReportFormat.Rtf : TextReportFormat.Txt;
        string displayName = string.IsNullOrWhiteSpace(name) ? "サンプル 太郎" : name.Trim();
        DateTime when = ParseMoment(momentDate, momentTime, SampleMoment);

        KimonReadingDocument document = provider.GetRequiredService<KimonReadingComposer>().Compose(new KimonReadingRequest(
            displayName, CustomerId: null, MomentJst: when, Kind: BanKind.Toki, Profile: KimonProfilePresets.Standard));
        string narrative = ShellViewModel.BuildReadingNarrative(document);
        IReadOnlyList<ReadingLineDto> summary = KimonTextReportSummary.Build(document);
        PractitionerProfile profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        // The theme label is fixed, and the profile name comes from the standard preset. The
        // narrative and a separate summary, both built from the same document, go to the exporter.
        TextReportExportResult result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(
            displayName, "総合", KimonProfilePresets.Standard.DisplayName, narrative, summary, dir, textFormat, profile));
        WriteJson(dir, "text-export-result.json", new { Format = textFormat.ToString(), result.OutputPath, result.BytesWritten, result.Message });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>カレンダー書き出し（<c>--kind ics</c>。<c>.ics</c> を出力フォルダに作る）。</summary>
    public static bool ExportIcs(IServiceProvider provider, string outputDirectory, string? fromText, string? daysText) {
        if (!RequirePremium("予約のカレンダー書き出し（.ics）")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);
        DateOnly from = ParseDate(fromText, DateOnly.FromDateTime(DateTime.Now));
        // At least one day is exported: "0" or "-7" becomes 1, and missing or unparsable text
        // gives 30.
        int days = Math.Max(ParseInt(daysText, 30), 1);

        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        IReadOnlyList<AppointmentDto> appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();
        // The whole fetched appointment list is passed along with the start date and the day
        // count.
        IcsExportResult result = provider.GetRequiredService<IIcsExporter>().Export(new IcsExportRequest(appointments, from, days, dir));
        WriteJson(dir, "ics-export-result.json", new { FromDate = from.ToString("yyyy-MM-dd"), Days = days, result.EventCount, result.OutputPath, result.Message });
        return Finish(result.OutputPath, result.Message);
    }

    /// <summary>量産（<c>--kind batch</c>）：全顧客／指定顧客（<c>--ids</c>）に選択種別のPDFを指定年（<c>--year</c>）で作り、
    /// 結果サマリ（<c>batch-summary.json</c>）を書く。個別の失敗はエラーとして積み、次の対象へ進む。</summary>
    public static bool ExportBatch(IServiceProvider provider, string outputDirectory, string? kindsText, string? yearText, string? idsText) {
        if (!RequirePremium("一括量産")) {
            return false;
        }

        string dir = PrepareDirectory(outputDirectory);

        // The kinds come from PremiumBatchKinds.Parse, and the same kinds are applied to every
        // target.
        IReadOnlyList<PremiumBatchKind> kinds = PremiumBatchKinds.Parse(kindsText);
        // One timestamp serves the whole batch, so every diff report uses the same "now" and the
        // year default is taken from it.
        DateTime now = DateTime.Now;
        int year = ParseInt(yearText, now.Year);

        // Ids are split on commas, trimmed, and empty entries dropped, so " a, ,b " gives [a, b].
        // A blank option passes null to the planner instead.
        var explicitIds = string.IsNullOrWhiteSpace(idsText)
            ? null
            : idsText.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider);
        // The planner gets id, name and last theme for each loaded customer and returns targets
        // plus skipped names, both reported in the summary.
        PremiumBatchPlanner.SelectionResult selection = PremiumBatchPlanner.SelectTargets(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.LastReadingTheme)), explicitIds);

        var generated = new List<object>();
        var failed = new List<object>();

        // Work runs only when there are targets and the year is in 1901–2099; otherwise the
        // summary is still written with nothing generated.
        if (selection.Targets.Count > 0 && year is >= 1901 and <= 2099) {
            var calculator = provider.GetRequiredService<IKimonChartCalculator>();
            var scorer = provider.GetRequiredService<IHoiScorer>();
            KimonReadingComposer composer = provider.GetRequiredService<KimonReadingComposer>();
            ListReadingSessionsUseCase listSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
            // 印刷プロフィールはここで一度だけ読み込んで全PDFへ渡す。
            PractitionerProfile printProfile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
            // Exporters and services are resolved once before the loop and reused for every
            // customer.
            var techoExporter = provider.GetRequiredService<IKimonTechoPdfExporter>();
            var diffExporter = provider.GetRequiredService<IKimonDiffReportPdfExporter>();
            var monthlyExporter = provider.GetRequiredService<IKimonMonthlyDeepPdfExporter>();
            KimonMonthAnalyzer analyzer = NewAnalyzer(provider);

            // 手帳・月運深掘りの内容は一度だけ作り、顧客名だけ差し替えて使う。
            KimonTechoContent? sharedTecho = null;
            // Both caches stay null until the first customer that needs that kind. A builder
            // exception leaves a cache null, so the next customer retries the build.
            KimonMonthlyDeepContent? sharedMonthly = null;

            foreach (PremiumBatchTarget target in selection.Targets) {
                string folder;
                try {
                    // 顧客ごとの下位フォルダに出力する。
                    folder = Path.Combine(dir, Segment(PremiumBatchPlanner.CustomerFolderName(target)));
                    // A folder failure is recorded once, with a placeholder kind, and skips all of
                    // that customer's kinds.
                    Directory.CreateDirectory(folder);
                } catch (Exception ex) {
                    failed.Add(new { target.CustomerId, target.DisplayName, Kind = "(フォルダ作成)", Error = ex.Message });
                    continue;
                }

                foreach (PremiumBatchKind kind in kinds) {
                    try {
                        switch (kind) {
                            case PremiumBatchKind.Techo: {
                                // Built once with an empty customer name. Each customer then gets
                                // a copy from a with expression that replaces only CustomerName,
                                // leaving the shared instance unchanged.
                                sharedTecho ??= KimonTechoBuilder.Build(year, "", KimonProfilePresets.Standard, calculator, scorer);
                                KimonTechoContent content = sharedTecho with { CustomerName = target.DisplayName };
                                KimonTechoPdfResult result = techoExporter.Export(new KimonTechoPdfRequest(content, folder, printProfile, false, DesignThemeId));
                                generated.Add(new { target.CustomerId, target.DisplayName, Kind = "techo", result.OutputPath, result.PageCount });
                                break;
                            }

                            case PremiumBatchKind.Diff: {
                                // 現在より前の直近の鑑定日時。取得に失敗したら前回なしで比較する。
                                DateTime? lastReadingAt;
                                try {
                                    // Up to 50 sessions are read and converted to local time, and
                                    // only those before the batch timestamp count. Casting to
                                    // DateTime? makes FirstOrDefault return null, not
                                    // DateTime.MinValue, when none qualify.
                                    lastReadingAt = listSessions.ExecuteAsync(target.CustomerId, 50).GetAwaiter().GetResult()
                                        .Select(s => s.CreatedAt.ToLocalTime().DateTime)
                                        .Where(t => t < now)
                                        .OrderByDescending(t => t)
                                        .Cast<DateTime?>().FirstOrDefault();
                                } catch {
                                    lastReadingAt = null;
                                }
                                // The current reading uses the batch timestamp. The previous
                                // reading is recomposed at the last session time, or is null for
                                // KimonDiffBuilder when there was none.
                                KimonReadingDocument thisReading = composer.Compose(new KimonReadingRequest(target.DisplayName, target.CustomerId, now, BanKind.Toki, KimonProfilePresets.Standard));
                                KimonReadingDocument? lastReading = lastReadingAt is { } at ? composer.Compose(new KimonReadingRequest(target.DisplayName, target.CustomerId, at, BanKind.Toki, KimonProfilePresets.Standard)) : null;
                                KimonDiffPdfResult result = diffExporter.Export(new KimonDiffPdfRequest(
                                    KimonDiffBuilder.Build(target.DisplayName, lastReading, thisReading), folder, printProfile, false, DesignThemeId));
                                generated.Add(new { target.CustomerId, target.DisplayName, Kind = "diff", result.OutputPath, result.PageCount });
                                break;
                            }

                            case PremiumBatchKind.Monthly: {
                                // Same lazy sharing as the Techo content: built once for the year
                                // from the shared analyzer, then copied per customer with only
                                // CustomerName changed.
                                sharedMonthly ??= KimonMonthlyDeepBuilder.Build(year, "", analyzer);
                                KimonMonthlyDeepContent content = sharedMonthly with { CustomerName = target.DisplayName };
                                KimonMonthlyDeepPdfResult result = monthlyExporter.Export(new KimonMonthlyDeepPdfRequest(content, folder, printProfile, false, DesignThemeId));
                                generated.Add(new { target.CustomerId, target.DisplayName, Kind = "monthly", result.OutputPath, result.PageCount });
                                break;
                            }
                        }
                    } catch (Exception ex) {
                        // Failures are recorded per customer and kind, and the remaining kinds and
                        // customers still run.
                        failed.Add(new { target.CustomerId, target.DisplayName, Kind = kind.ToString(), Error = ex.Message });
                    }
                }
            }
        } else if (selection.Targets.Count > 0) {
            // With targets but an out-of-range year, the message is printed, yet the summary below
            // is still written and the method returns true.
            Console.Error.WriteLine("--year は1901〜2099で指定してください。");
        }

        // The summary is always written, even with no targets or an invalid year, so every run
        // past the gate leaves a batch-summary.json.
        WriteJson(dir, "batch-summary.json", new {
            Year = year,
            Kinds = kinds.Select(k => k.ToString()).ToList(),
            CustomerCount = customers.Count,
            TargetCount = selection.Targets.Count,
            SkippedCount = selection.SkippedNames.Count,
            SkippedNames = selection.SkippedNames,
            GeneratedCount = generated.Count,
            ErrorCount = failed.Count,
            Generated = generated,
            Errors = failed
        });

        if (selection.Targets.Count == 0) {
            Console.Error.WriteLine("一括量産の対象0件です（対象となる顧客が見つかりませんでした）。");
        } else {
            Console.WriteLine($"一括量産: 生成{generated.Count}件・エラー{failed.Count}件（対象{selection.Targets.Count}名）。");
        }

        // Always true once past the gate; zero targets, an invalid year and per-item errors show
        // only on the console and in the summary.
        return true;
    }
}
