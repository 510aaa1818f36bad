/*
 * Records for the mail reading pack: the editable template set (greeting, closing, disclaimer) and
 * the PDF request and result. The templates may hold {customerName} and {category} placeholders,
 * which callers fill in before building the request.
 */
using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>メール鑑定パックの定型文一式。</summary>
public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer)
{
    /// <summary>保存がないときの既定の定型文。</summary>
    public static MailTemplateSet Default { get; } = new(
        "{customerName} 様\n\nこのたびは鑑定のご依頼をいただき、ありがとうございます。「{category}」についての鑑定結果をお届けします。",
        "ご不明な点があれば、このメールへの返信でお気軽にお尋ねください。",
        "本鑑定は奇門遁甲の考え方にもとづく参考情報です。最終的なご判断はご自身でなさってください。");
}

/// <summary>メール鑑定パックPDFの出力依頼（定型文は差し込み済み）。</summary>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>メール鑑定パックPDFの出力結果（本文字数つき）。</summary>
public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);
