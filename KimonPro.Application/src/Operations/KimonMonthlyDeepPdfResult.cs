using System;

namespace KimonPro.Application.Operations;

/// <summary>
/// 月間観測深彫りPDF生成の戻り値。
/// </summary>
/// <param name="OutputPath">出力したPDFのパス。</param>
/// <param name="BytesWritten">書き込みバイト数。</param>
/// <param name="PageCount">ページ数。</param>
/// <param name="CreatedAt">生成日時。</param>
/// <param name="Message">生成結果メッセージ。</param>
public sealed record KimonMonthlyDeepPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
