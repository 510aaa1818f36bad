using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>
/// 択日レポートPDFの出力依頼。
/// </summary>
public sealed record KimonTakujitsuPdfRequest(
    KimonTakujitsuReportContent Content,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
