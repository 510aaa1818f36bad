namespace KimonPro.Application.Operations;

/// <summary>
/// SNSカード出力結果。
/// </summary>
public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes,
    string Message);
