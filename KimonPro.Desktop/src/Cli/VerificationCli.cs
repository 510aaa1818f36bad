/*
 * Drives the app's real view model and services from the command line to record reference charts,
 * screen and lock state, sample PDF reports, licence-key results, AI chat timing and window
 * snapshots as JSON or PNG. Every public entry point resolves the shared ShellViewModel from the
 * service provider, fills in the same inputs a user would type, runs the same commands the UI
 * binds to, and then reads properties back into an anonymous object that is serialized. Several
 * entry points set IsActivated or SelectedScreen on that shared instance, so a later call on the
 * same provider starts from the state an earlier one left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using FortuneKit.LocalAi;
using KimonPro.Application.Readings;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;
using KimonPro.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace KimonPro.Desktop.Cli;

/// <summary>
/// Holds no state of its own beyond the fixed golden moments; all mutable state lives in the
/// resolved ShellViewModel.
/// </summary>
internal static class VerificationCli
{
    /// <summary>ゴールデン観測の固定日時。</summary>
    private static readonly (string Name, DateTime At)[] GoldenCases =
    {
        ("G-2024-01-01_12:00", new DateTime(2024, 1, 1, 12, 0, 0)),
        ("G-2024-03-25_12:00", new DateTime(2024, 3, 25, 12, 0, 0)),
        ("G-2024-03-26_12:00", new DateTime(2024, 3, 26, 12, 0, 0)),
        ("G-2026-08-31_18:37", new DateTime(2026, 8, 31, 18, 37, 0))
    };

    public static void RunSelfTest(IServiceProvider provider, string path)
    {
        // The report's folder is created from the absolute form of path, so a relative path
        // resolves against the current directory and a missing folder does not make the final
        // write fail.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        var composer = provider.GetRequiredService<KimonReadingComposer>();
        var profile = KimonPro.Rulesets.KimonProfilePresets.Standard;

        // ゴールデン観測
        var goldens = new List<object>();
        // Each of the four fixed moments gets a fresh request with the Standard profile and
        // general purpose, so these results do not depend on anything typed into the shell.
        foreach (var g in GoldenCases)
        {
            var req = new KimonReadingRequest("ゴールデン検証", null, g.At, KimonPro.Core.Domain.BanKind.Toki, profile, HoiPurpose.General);
            var d = composer.Compose(req);
            var ch = d.Chart;
            // Palaces are ordered by the integer value of their enum so the JSON order stays
            // stable between runs; NarrativeNonEmpty is true only when ZhiFuText has visible text
            // and exactly 8 palace sections came back.
            goldens.Add(new
            {
                Case = g.Name,
                Moment = g.At.ToString("yyyy-MM-dd HH:mm"),
                Dun = ChartPresenter.DunLabel(ch.Dun), ch.JuNumber,
                Yuan = ChartPresenter.YuanLabel(ch.Yuan),
                d.Overview.FuTouKanji, d.Overview.XunshuGiKanji,
                d.Overview.ZhiFuText, d.Overview.ZhiShiText,
                SpecialFlags = d.Overview.SpecialFlagTexts,
                CenterPalaceStem = ch.DiPan[KimonPro.Core.Domain.Palace.Chu5].ToString(),
                Palaces = d.Palaces.OrderBy(p => (int)p.Palace).Select(p => new
                {
                    Palace = p.PalaceNameKanji, p.DirectionName, p.StarName, p.DoorName,
                    p.DeityName, Stems = p.HeavenStemKanji + "/" + p.EarthStemKanji,
                    p.JikkanKokuoName,
                    Kakkyoku = p.Kakkyoku.Select(k => k.Name).ToList(),
                    Flags = FlagsOf(p)
                }).ToList(),
                GlobalKakkyoku = d.GlobalKakkyoku.Select(k => k.Name).ToList(),
                ThemeCount = d.Themes.Count, HoiNavCount = d.HoiNav.Count,
                ReadingLength = d.AiSummary.Length,
                NarrativeNonEmpty = !string.IsNullOrWhiteSpace(d.Overview.ZhiFuText) && d.Palaces.Count == 8
            });
        }

        // 画面観測
        var initialLocked = shell.IsLocked;
        // Captured before StartWorkCommand runs, so the report can compare the startup navigation
        // count with the count after the reading.
        var navBefore = shell.NavItems.Count;
        // The intake fields must be set before RecomputeChart, which is what produces LastDocument
        // for the reading checks below.
        shell.StartWorkCommand.Execute(null);
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/08/31";
        shell.IntakeMomentTimeText = "18:37";
        shell.SelectedBanKindLabel = "時盤";
        shell.SelectedPurposeLabel = "総合";
        shell.RecomputeChart();
        var doc = shell.LastDocument;
        // Runs after the reading so the locked-state snapshot is taken with a chart already
        // loaded; ProbeTrial restores activation and the selected screen before returning.
        var trial = ProbeTrial(shell);

        // Result is the fixed text PASS, written only if every step above returned without
        // throwing. ReadingSectionCount counts the 【 markers: a preview of 【A】x【B】y splits into 3
        // parts, giving 2, and an empty preview gives 0. ReadingPreviewHead keeps the first 60
        // characters, or the whole text or null when it is 60 or shorter.
        var report = new
        {
            Result = "PASS",
            GoldenCases = goldens,
            shell.ProductName, Edition = AppEdition.Kind.ToString(), shell.CurrentScreenTitle,
            LicenseState = shell.LicenseState, IsTrialAtStartup = shell.IsTrial,
            StartupIsLocked = initialLocked, StartupNavCount = navBefore, NavCount = shell.NavItems.Count,
            NavScreens = string.Join("/", shell.NavItems.Select(n => n.Screen)),
            RuleSetCount = shell.RuleSets.Count, CustomerCount = shell.Customers.Count,
            DiagnosticsCount = shell.DiagnosticsLines.Count,
            shell.RecommendedAiMode,
            ReadingExecuted = doc != null && !string.IsNullOrEmpty(shell.PreviewText),
            ReadingLength = (shell.PreviewText ?? string.Empty).Length,
            ReadingSectionCount = (shell.PreviewText ?? string.Empty).Split('【').Length - 1,
            ReadingPreviewHead = (shell.PreviewText ?? string.Empty).Length > 60
                ? shell.PreviewText![..60] : shell.PreviewText,
            AfterChartJuNumber = doc?.Chart.JuNumber,
            AfterChartZhiFu = doc?.Overview.ZhiFuText, AfterChartZhiShi = doc?.Overview.ZhiShiText,
            Trial = trial
        };
        File.WriteAllText(path, JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Flags come out in a fixed order and the list is empty, never null, when the palace has none
    /// of the four markers.
    /// </summary>
    private static List<string> FlagsOf(KimonPalaceSection p)
    {
        var flags = new List<string>();
        if (p.IsMonpaku) flags.Add("門迫");
        if (p.IsGekikei) flags.Add("撃刑");
        if (p.IsNyubo) flags.Add("入墓");
        if (p.IsKuBo) flags.Add("空亡");
        return flags;
    }

    /// <summary>未登録状態の画面を観測し、終了時に <see cref="ShellViewModel.IsActivated"/> と選択画面を必ず戻す。</summary>
    private static object ProbeTrial(ShellViewModel shell)
    {
        // Both values are saved first so the finally block can put them back even if reading a
        // property throws.
        var savedActivated = shell.IsActivated;
        var savedScreen = shell.SelectedScreen;
        try
        {
            shell.IsActivated = false;     // 未登録状態にする
            // The anonymous object is fully built inside try, so every property is read while
            // IsActivated is still false, before finally restores it.
            return new
            {
                shell.ProductName, shell.IsLocked,
                NavCount = shell.NavItems.Count,
                NavScreens = string.Join("/", shell.NavItems.Select(n => n.Screen)),
                RuleSetCount = shell.RuleSets.Count,
                shell.TrialNotice
            };
        }
        finally
        {
            shell.IsActivated = savedActivated;      // 登録状態を復元する
            shell.SelectedScreen = savedScreen;
        }
    }

    /// <summary>サンプル PDF を実際に保存し、結果を JSON で記録する。
    /// kindText: standard | summary | compatibility | houi |（Premium版のみ）complete。</summary>
    public static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string kindText)
    {
        // This absolute path is used for the folder, the PdfSaveFolder setting and the
        // OutputDirectory field, so all three agree.
        var directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);
        // A null kind means standard; matching ignores surrounding spaces and ASCII case, so "
        // Summary " matches summary, and any unmatched text falls back to standard.
        var key = (kindText ?? "standard").Trim().ToLowerInvariant();
        var exportKindArg = key switch
        {
            "summary" or "要約" or "要約版" => "summary",
            "相性" or "compatibility" => "compatibility",
            "方位" or "択日" or "hoi" or "houi" or "takujitsu" => "houi",
            "完全" or "complete" => "complete",
            _ => "standard"
        };

        // 完全鑑定書は Premium版限定。Premium版でなければ保存せず、拒否した結果だけを記録する。
        if (exportKindArg == "complete" && !AppEdition.IsPremium)
        {
            // The refusal check comes before the shell is resolved, so this path writes only this
            // fixed-name JSON and never changes view-model state or creates a PDF.
            File.WriteAllText(Path.Combine(directory, "sample-complete-pdf-result.json"), JsonSerializer.Serialize(new
            {
                Kind = exportKindArg, Refused = true,
                PdfStatusMessage = "完全鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。",
                OutputDirectory = directory
            }, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }), Encoding.UTF8);
            return;
        }

        var shell = provider.GetRequiredService<ShellViewModel>();
        // 登録済み状態にし、保存先を毎回尋ねずに固定する。
        shell.IsActivated = true;
        // Turning off the per-save prompt and setting the folder lets the export command write
        // straight into the given directory without a dialog.
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = directory;
        // 相性書は2名のカスタマーが必要。
        // 個人鑑定書／方位択日はチャートが必要なため、入力→鑑定の順序で導線を通す。
        if (exportKindArg == "compatibility")
        {
            // The compatibility path skips the individual intake entirely; it needs the two
            // customers chosen inside SetupCompatibilitySample instead of a moment chart.
            SetupCompatibilitySample(shell);
            shell.ExecuteCompatibilityCommand.Execute(null);
        }
        else
        {
            SetupIndividualSample(shell);
            // Task.Run runs the async command on the thread pool and GetAwaiter().GetResult()
            // blocks until it finishes, rethrowing its original exception, so the chart exists
            // before the export starts.
            Task.Run(() => shell.ExecuteReadingCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
            if (exportKindArg == "houi")
            {
                // For the houi kind, direction and day-selection data are refreshed after the
                // chart is computed, because the report draws on both.
                shell.RefreshHoiNowCommand.Execute(null);
                shell.RefreshTakujitsuCommand.Execute(null);
            }
        }
        // The normalized kind is passed as the command parameter, so the export picks the report
        // type from the same text used in the result file name.
        Task.Run(() => shell.ExportPdfReportCommand.ExecuteAsync(exportKindArg)).GetAwaiter().GetResult();
        // All counters are recorded whatever the kind, so a standard export still reports zero or
        // stale hoi counts instead of leaving the fields out.
        var result = new
        {
            Kind = exportKindArg,
            shell.PdfStatusMessage,
            StatusMessage = shell.StatusMessage, OutputDirectory = directory,
            ChartComputed = shell.LastDocument != null, CompatibilityComputed = shell.LastCompatibility != null,
            HoiDirectionsCount = shell.HoiDirections.Count, TakujitsuDaysCount = shell.TakujitsuDays.Count
        };
        // The file name follows the normalized kind, for example sample-houi-pdf-result.json, so
        // exports of different kinds into one folder do not overwrite each other.
        File.WriteAllText(Path.Combine(directory, $"sample-{exportKindArg}-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>個人鑑定書／方位択日書の保存用に個人盤を構成する（日付＋時刻の時盤）。</summary>
    private static void SetupIndividualSample(ShellViewModel shell)
    {
        // Uses the same name, date and time as RunSelfTest, so the sample report shows the chart
        // that the self-test records.
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/08/31";
        shell.IntakeMomentTimeText = "18:37";
        shell.SelectedBanKindLabel = "時盤";           // BanKind.Toki
        shell.SelectedPurposeLabel = "総合";           // HoiPurpose.General
    }

    /// <summary>相性書の保存用に男女2名のカスタマーを作成し、1人目を基準、2人目を相手として選択する。</summary>
    private static void SetupCompatibilitySample(ShellViewModel shell)
    {
        shell.NewCustomerDisplayName = "サンプル 太郎";
        shell.NewCustomerBirthDateText = "1985/06/15";
        shell.NewCustomerBirthTimeText = "10:30";
        shell.NewCustomerGenderText = "男";
        shell.CreateCustomerCommand.Execute(null);
        // This assumes CreateCustomerCommand leaves the new customer selected; the base selection
        // is captured before the second create changes it.
        var baseSelection = shell.SelectedCustomer;        // 男（先に登録したため）
        shell.NewCustomerDisplayName = "サンプル 花子";
        shell.NewCustomerBirthDateText = "1988/03/03";
        shell.NewCustomerBirthTimeText = "14:00";
        shell.NewCustomerGenderText = "女";
        shell.CreateCustomerCommand.Execute(null);
        var otherSelection = shell.SelectedCustomer;
        // The selection is set back to the first customer, because creating the second one moved
        // SelectedCustomer to her.
        shell.SelectedCustomer = baseSelection;
        shell.SelectedCompatibilityCustomerB = otherSelection;
    }

    /// <summary>登録キーを実アプリの検証ロジックで検証・保存し、画面状態の変化を観測する。</summary>
    public static void VerifyLicenseKey(IServiceProvider provider, string key, string? path)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        // Activation state and product name are read before the command, so the JSON shows the
        // change the key caused.
        var wasActivated = shell.IsActivated;
        var before = shell.ProductName;
        // The key goes through the same input property and command as the on-screen form, so
        // validation and saving follow the app's normal path.
        shell.ActivationKeyInput = key;
        shell.ActivateLicenseCommand.Execute(null);
        var json = JsonSerializer.Serialize(new
        {
            beforeIsActivated = wasActivated, beforeProductName = before,
            AfterIsActivated = shell.IsActivated, AfterProductName = shell.ProductName,
            shell.LicenseState, StatusMessage = shell.StatusMessage,
            AfterNavCount = shell.NavItems.Count, AfterRuleSetCount = shell.RuleSets.Count
        }, new JsonSerializerOptions { WriteIndented = true });
        // The output file is optional; the same JSON is always printed to the console.
        if (!string.IsNullOrWhiteSpace(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, json, Encoding.UTF8);
        }
        Console.WriteLine(json);
    }

    /// <summary>AI問答の応答を待ち、応答時間と応答文を記録する。</summary>
    public static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        // Activation is set before the chart so the chat runs in registered mode; the chart type
        // and purpose keep whatever the shell already holds.
        shell.IsActivated = true;
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/08/31";
        shell.IntakeMomentTimeText = "18:37";
        shell.RecomputeChart();
        // The stopwatch wraps only the send, so RecomputeChart time is not part of ElapsedMs.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        sw.Stop();
        // Takes the last message that is neither from the user nor the welcome text, and writes
        // the fixed no-answer text when there is none.
        var answer = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var result = new
        {
            Question = question,
            Answer = answer,
            ElapsedMs = sw.ElapsedMilliseconds,
            ChartLoaded = shell.LastDocument != null,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable()
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>指定画面へ遷移して MainWindow を PNG 保存する（UIスモーク）。</summary>
    public static void RenderUi(IServiceProvider provider, string path, string screen,
                                string? momentDate, string? momentTime, string? name, double renderHeight,
                                int? tabIndex = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        // Blank or missing arguments leave the existing intake values untouched, and given ones
        // are trimmed before use.
        if (!string.IsNullOrWhiteSpace(name)) shell.IntakeDisplayName = name.Trim();
        if (!string.IsNullOrWhiteSpace(momentDate)) shell.IntakeMomentDateText = momentDate.Trim();
        if (!string.IsNullOrWhiteSpace(momentTime)) shell.IntakeMomentTimeText = momentTime.Trim();
        // The chart is recomputed before the screen is chosen, so the rendered screen shows data
        // from these inputs.
        shell.RecomputeChart();
        ApplyScreen(shell, screen);
        var window = provider.GetRequiredService<MainWindow>();
        // The tab index, when given, is applied on the window after the screen change and before
        // rendering; renderHeight is passed through to the PNG render as is.
        if (tabIndex.HasValue) window.SelectTab(tabIndex.Value);
        window.RenderToPng(path, renderHeight);
    }

    /// <summary>画面名から表示画面を選ぶ。activation / manual-activation は未登録のまま手動登録画面を、
    /// そのほかは登録済み状態で該当画面を表示する。不明な名前は盤面。</summary>
    public static void ApplyScreen(ShellViewModel shell, string screen)
    {
        // The name is trimmed and lowercased, so " Chart " selects the chart screen and any
        // unknown name also falls back to it. IsActivated is only ever set to true here; for the
        // activation names it keeps whatever value it already had.
        var key = screen.Trim().ToLowerInvariant();
        if (key is not ("activation" or "manual-activation"))
            shell.IsActivated = true;  // 登録済み状態。activation / manual-activation は手動登録画面の
                                       // 見た目を確認できるよう未登録のまま
        shell.SelectedScreen = key switch
        {
            "diagnostics" or "first-run" => AppScreen.FirstRunDiagnostics,
            "activation" or "manual-activation" => AppScreen.ManualActivation,
            "dashboard" => AppScreen.Dashboard,
            "customers" or "customer" => AppScreen.CustomerManagement,
            "intake" => AppScreen.IntakeExecution,
            "workbench" or "banmen" or "chart" => AppScreen.ChartWorkbench,
            "details" or "palaces" => AppScreen.ChartDetails,
            "cycles" or "fortune" => AppScreen.FortuneCycles,
            "comparison" or "ruleset" => AppScreen.RuleSetComparison,
            "compatibility" => AppScreen.Compatibility,
            "editor" or "reading-editor" => AppScreen.ReadingTextEditor,
            "pdf" => AppScreen.PdfReport,
            "ruleset-settings" => AppScreen.RuleSetSettings,
            "master-data" or "master" => AppScreen.MasterDataManagement,
            "takujitsu" or "practice" or "hoi" => AppScreen.Practice,
            "assistant" or "ai" or "ai-assistant" or "chat" => AppScreen.AiAssistant,
            "social-post" or "social" => AppScreen.SocialPost,
            "settings" => AppScreen.Settings,
            "studio" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" or "reading-library" => AppScreen.LibraryViewer,
            "cockpit" or "live-cockpit" or "live" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "presentation-mode" or "present" or "presentation" => AppScreen.PresentationMode,
            _ => AppScreen.ChartWorkbench
        };
    }
}
