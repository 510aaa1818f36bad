using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>
/// 暦PDFの出力依頼。
/// </summary>
public sealed record KimonCalendarPdfRequest(
    KimonCalendarContent Content,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
