/*
 * Adds premium-only features to the shell view model: two extra report design themes, and two
 * commands. One command exports the last reading as plain text or RTF, and the other exports a
 * range of appointments as a calendar file. Both commands refuse non-premium use first, then check
 * that their exporter and inputs exist. Each builds a request aimed at the same output folder and
 * shows the exporter's message in its own status and in the general status. Exceptions are caught
 * and shown only in that command's own status.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;

namespace KimonPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase {
    /// <summary>
    /// The list is rebuilt on every read; premium appends two theme ids after the base entries, so
    /// base order and positions are unchanged.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions =>
        AppEdition.IsPremium
            ? [.. base.DesignThemeOptions,
               new ReportDesignThemeInfo("kimon-sumi-ai", "墨藍（遁甲・プレミアム限定）"),
               new ReportDesignThemeInfo("kimon-kinari-kin", "生成り金（遁甲・プレミアム限定）")]
            : base.DesignThemeOptions;

    /// <summary>
    /// Non-premium gets an empty note, so nothing extra appears.
    /// </summary>
    public string DesignThemeSessionNote =>
        AppEdition.IsPremium
            ? "※ プレミアム限定テーマの選択は、アプリを終了すると既定に戻ります（このセッションのみ有効）。"
            : "";

    [RelayCommand]
    private void ExitPresentationMode() => SelectedScreen = AppScreen.LiveCockpit;

    [RelayCommand]
    private void ExportOfficeText(string format) {
        if (!AppEdition.IsPremium) {
            OfficeTextExportStatus = "テキスト/RTF書き出しはプロプレミアム版限定の機能です。";
            return;
        }
        // An exporter, a finished reading and non-blank preview text are all required; any one
        // missing gives the same message.
        if (_textReportExporter is null || LastDocument is null || string.IsNullOrWhiteSpace(PreviewText)) {
            OfficeTextExportStatus = "テキスト/RTF書き出しは鑑定実行後に行えます。";
            return;
        }
        try {
            var doc = LastDocument;
            // Any format other than "rtf" in any letter case, null included, falls back to plain
            // text.
            bool asRtf = string.Equals(format, "rtf", StringComparison.OrdinalIgnoreCase);
            string outputDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "KimonPro", "Exports");
            // Edited text takes precedence over the preview; an empty but non-null editor text is
            // still sent as is.
            var request = new TextReportExportRequest(
                doc.Subject.DisplayName,
                HoiPurposeCatalogLabel(doc),
                SelectedRuleSetName,
                ReadingEditorText ?? PreviewText ?? "",
                KimonTextReportSummary.Build(doc),
                outputDir,
                asRtf ? TextReportFormat.Rtf : TextReportFormat.Txt,
                CurrentProfile());
            var result = _textReportExporter.Export(request);
            OfficeTextExportStatus = string.IsNullOrEmpty(result.OutputPath)
                ? result.Message
                : result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        } catch (Exception ex) {
            OfficeTextExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }

    private static string HoiPurposeCatalogLabel(KimonReadingDocument doc) =>
        HoiPurposeCatalog.Label(doc.Subject.PrimaryPurpose);

    [RelayCommand]
    private void ExportAppointmentsIcs() {
        if (!AppEdition.IsPremium) {
            IcsExportStatus = "予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。";
            return;
        }
        if (_icsExporter is null) {
            IcsExportStatus = "書き出し機能を利用できません。";
            return;
        }
        // Parsing follows the current culture.
        if (!DateOnly.TryParse(IcsFromDateText, out var from)) {
            IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        // Unparseable, zero or negative input becomes 30 days, e.g. "-5" gives 30; there is no
        // upper limit.
        if (!int.TryParse(IcsDaysText, out var days) || days < 1) {
            days = 30;
        }
        try {
            string outputDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "KimonPro", "Exports");
            var result = _icsExporter.Export(new IcsExportRequest(
                Appointments.ToList(), from, days, outputDir));
            IcsExportStatus = string.IsNullOrEmpty(result.OutputPath)
                ? result.Message
                : result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        } catch (Exception ex) {
            // On failure StatusMessage keeps its previous value.
            IcsExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }
}
