/*
 * Runs the four pro tools (calendar, lucky-day report, yearly planner, repeater diff) without the
 * desk window, driven by command-line options. Each Export method follows the PremiumOfficeCli
 * pattern: the edition gate first, then a full output folder, loose options parsed with fallbacks,
 * content built by the Application builders, the registered exporter, and a JSON summary beside
 * the PDF. The trial mark follows the licence state, so a PDF made before activation carries it.
 * The return value is true when the exporter reported an output path.
 */
using System;
using System.Globalization;
using System.IO;
using FortuneKit.Application.Operations;
using FortuneKit.Licensing;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using Microsoft.Extensions.DependencyInjection;

namespace KimonPro.Desktop.Cli;

/// <summary>
/// プロ向け運用ツール（奇門暦PDF／目的別択日レポートPDF／年間開運手帳PDF／リピーター差分レポートPDF）の無人実行経路。
/// 作成した結果は出力先ディレクトリに <c>*-result.json</c> として書き記す。
/// </summary>
internal static class ProToolsCli {
    /// <summary>奇門暦PDF（<c>--export-calendar-pdf DIR [--year --month]</c>）。</summary>
    public static bool ExportCalendar(IServiceProvider provider, string outputDirectory, string? yearText, string? monthText) {
        if (!RequirePremium(KimonProToolMessages.CalendarRefused)) {
            return false;
        }

        // Missing or non-numeric values fall back to the current year and month; out-of-range
        // numbers stop before any folder is created.
        int year = PremiumOfficeCli.ParseInt(yearText, DateTime.Now.Year);
        int month = PremiumOfficeCli.ParseInt(monthText, DateTime.Now.Month);
        if (!CheckYear(year)) {
            return false;
        }

        if (month is < 1 or > 12) {
            Console.Error.WriteLine("--month は1〜12で指定してください。");
            return false;
        }

        return Run(outputDirectory, "calendar-pdf-result.json", dir => {
            KimonCalendarContent content = KimonCalendarBuilder.Build(year, month, KimonProfilePresets.Standard,
                provider.GetRequiredService<IKimonChartCalculator>());
            KimonCalendarPdfResult result = provider.GetRequiredService<IKimonCalendarPdfExporter>().Export(
                new KimonCalendarPdfRequest(content, dir, LoadProfile(provider), IsTrial(provider)));
            return (result.OutputPath, result.Message, new { Year = year, Month = month, DayCount = content.Days.Count, Result = result });
        });
    }

    /// <summary>目的別択日レポートPDF（<c>--export-takujitsu-pdf DIR [--from --days]</c>）。</summary>
    public static bool ExportTakujitsu(IServiceProvider provider, string outputDirectory, string? fromText, string? daysText) {
        if (!RequirePremium(KimonProToolMessages.TakujitsuRefused)) {
            return false;
        }

        // The start defaults to today and the span to 30 days; the builder pulls the span into
        // 7–120 days and reports the value it used.
        DateOnly from = PremiumOfficeCli.ParseDate(fromText, DateOnly.FromDateTime(DateTime.Now));
        int days = PremiumOfficeCli.ParseInt(daysText, 30);
        return Run(outputDirectory, "takujitsu-pdf-result.json", dir => {
            KimonTakujitsuReportContent content = KimonTakujitsuReportBuilder.Build(from, days, KimonProfilePresets.Standard,
                provider.GetRequiredService<ITakujitsuScanner>(), provider.GetRequiredService<IKimonChartCalculator>());
            KimonTakujitsuPdfResult result = provider.GetRequiredService<IKimonTakujitsuReportPdfExporter>().Export(
                new KimonTakujitsuPdfRequest(content, dir, LoadProfile(provider), IsTrial(provider)));
            return (result.OutputPath, result.Message, new { FromDate = from.ToString("yyyy-MM-dd"), RequestedDays = days, Result = result });
        });
    }

    /// <summary>年間開運手帳PDF（<c>--export-techo-pdf DIR [--year --name]</c>）。</summary>
    public static bool ExportTecho(IServiceProvider provider, string outputDirectory, string? yearText, string? name) {
        if (!RequirePremium(KimonProToolMessages.TechoRefused)) {
            return false;
        }

        int year = PremiumOfficeCli.ParseInt(yearText, DateTime.Now.Year);
        if (!CheckYear(year)) {
            return false;
        }

        // A missing name leaves the planner without a customer name.
        string customerName = (name ?? "").Trim();
        return Run(outputDirectory, "techo-pdf-result.json", dir => {
            KimonTechoContent content = KimonTechoBuilder.Build(year, customerName, KimonProfilePresets.Standard,
                provider.GetRequiredService<IKimonChartCalculator>(), provider.GetRequiredService<IHoiScorer>());
            KimonTechoPdfResult result = provider.GetRequiredService<IKimonTechoPdfExporter>().Export(
                new KimonTechoPdfRequest(content, dir, LoadProfile(provider), IsTrial(provider)));
            return (result.OutputPath, result.Message, new { Year = year, CustomerName = customerName, Result = result });
        });
    }

    /// <summary>リピーター差分レポートPDF（<c>--export-diff-pdf DIR [--from --name --moment-date --moment-time]</c>）。</summary>
    public static bool ExportDiff(IServiceProvider provider, string outputDirectory, string? fromText, string? name, string? momentDate, string? momentTime) {
        if (!RequirePremium(KimonProToolMessages.DiffRefused)) {
            return false;
        }

        string displayName = string.IsNullOrWhiteSpace(name) ? "サンプル 太郎" : name.Trim();
        // This reading is at --moment-date/--moment-time (now when no valid date is given). The
        // previous reading is at --from; without a valid --from the report has no previous board.
        DateTime when = PremiumOfficeCli.ParseMoment(momentDate, momentTime, DateTime.Now);
        DateTime? before = DateOnly.TryParse(fromText, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly f)
            ? f.ToDateTime(new TimeOnly(12, 0))
            : null;
        return Run(outputDirectory, "diff-pdf-result.json", dir => {
            KimonReadingComposer composer = provider.GetRequiredService<KimonReadingComposer>();
            KimonReadingDocument after = composer.Compose(new KimonReadingRequest(displayName, null, when, BanKind.Toki, KimonProfilePresets.Standard));
            KimonReadingDocument? previous = before is { } at
                ? composer.Compose(new KimonReadingRequest(displayName, null, at, BanKind.Toki, KimonProfilePresets.Standard))
                : null;
            KimonDiffContent content = KimonDiffBuilder.Build(displayName, previous, after);
            KimonDiffPdfResult result = provider.GetRequiredService<IKimonDiffReportPdfExporter>().Export(
                new KimonDiffPdfRequest(content, dir, LoadProfile(provider), IsTrial(provider)));
            return (result.OutputPath, result.Message, new {
                CustomerName = displayName, Before = before?.ToString("yyyy-MM-dd HH:mm"), After = when.ToString("yyyy-MM-dd HH:mm"),
                content.HasPriorReading, Result = result
            });
        });
    }

    /// <summary>
    /// プロ向けツールの共通ゲート。プレミアム版以外は生成しない（PremiumOfficeCli と同じ判定）。
    /// </summary>
    private static bool RequirePremium(string refusal) {
        if (KimonPro.Presentation.Navigation.AppEdition.IsPremium) {
            return true;
        }

        Console.Error.WriteLine(refusal);
        return false;
    }

    private static bool CheckYear(int year) {
        if (year is >= 1901 and <= 2099) {
            return true;
        }

        Console.Error.WriteLine("--year は1901〜2099で指定してください。");
        return false;
    }

    /// <summary>
    /// Creates the folder, runs the export and writes the summary. A folder or file that cannot be
    /// written is reported on standard error and gives false, so the exit code is 1.
    /// </summary>
    private static bool Run(string outputDirectory, string jsonName, Func<string, (string OutputPath, string Message, object Summary)> export) {
        try {
            string dir = PremiumOfficeCli.PrepareDirectory(outputDirectory);
            var (outputPath, message, summary) = export(dir);
            PremiumOfficeCli.WriteJson(dir, jsonName, summary);
            if (string.IsNullOrEmpty(outputPath)) {
                Console.Error.WriteLine(message);
                return false;
            }

            Console.WriteLine(message);
            Console.WriteLine(outputPath);
            return true;
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
            Console.Error.WriteLine("書き出せませんでした: " + ex.Message);
            return false;
        }
    }

    private static PractitionerProfile LoadProfile(IServiceProvider provider) =>
        provider.GetRequiredService<IPractitionerProfileStore>().Load();

    // 未認証（体験版）のあいだは体験版の印を付ける。
    private static bool IsTrial(IServiceProvider provider) =>
        !provider.GetRequiredService<ILicenseManager>().GetStatus().IsActivated;
}
