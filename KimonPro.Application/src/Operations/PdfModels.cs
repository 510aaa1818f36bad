using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>Ruleset comparison PDF render request.</summary>
public sealed record KimonRulesetPdfRequest(KimonRulesetComparisonContent Content, string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);

/// <summary>Ruleset comparison PDF output.</summary>
public sealed record KimonRulesetPdfResult(string OutputPath, long BytesWritten, int PageCount,
    DateTimeOffset CreatedAt, string Message);

/// <summary>Family/template PDF render request.</summary>
public sealed record KimonFamilyPdfRequest(KimonFamilyMatrixContent Content, string OutputDirectory,
    PractitionerProfile? Profile = null, bool IsTrial = false, string? DesignThemeId = null);
