// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種類。</summary>
public enum ReportExportKind
{
    FullReading,
    GuardianSummary,
    KimonCompatibility,
    HoiTakujitsu,
}

/// <summary>鑑定書（PDF）を作るための入力一式。</summary>
public sealed record ReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile = null,
    IReadOnlyList<string>? ChartSvgs = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>書き出した鑑定書の場所・大きさ・作成日時・案内文。</summary>
public sealed record ReportExportResultDto(string OutputPath, long FileSizeBytes, DateTimeOffset CreatedAt, string Message);

/// <summary>鑑定書をファイルへ書き出す（アプリ側が実装する）。</summary>
public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書の各ページを画像（PNG）として描く（アプリ側が実装する）。</summary>
public interface IReadingReportPreviewer
{
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>画面で選べる鑑定書デザインの ID と表示名。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);

/// <summary>入力を確かめてから、アプリの書き出し処理へ鑑定書の作成を渡す。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("保存先フォルダが指定されていません。", nameof(request));
        }

        return exporter.ExportAsync(request, cancellationToken);
    }
}
