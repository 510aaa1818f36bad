using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>
/// 月間観測深彫りPDFの出力依頼。
/// </summary>
public sealed record KimonMonthlyDeepPdfRequest(
    KimonMonthlyDeepContent Content,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
