/*
 * Records that carry the inputs and the outcome of a text report export. A companion class holds
 * the editable placeholder for the practitioner's message and the summary groups to write out.
 */
using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>
/// Profile is optional and defaults to null.
/// </summary>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile = null);

/// <summary>
/// The result reports the path that was written, the byte count, the creation time and a message.
/// </summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

public static class TextReportSections
{
    public const string MessagePlaceholderHeading = "■鑑定士からのメッセージ";
    /// <summary>
    /// The body is a placeholder that tells the practitioner to edit and add to the text before
    /// delivery.
    /// </summary>
    public const string MessagePlaceholderBody = "（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）";

    // 立盤結果として書き出すサマリーグループ。
    public static readonly IReadOnlyList<string> RelevantSummaryGroups = ["盤", "方位ナビ"];
}
