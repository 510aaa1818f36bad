/*
 * Records for the lecturer kit: the worked steps, the quiz with its labelled choices, the glossary
 * FAQ, and the PDF request and result. A masked step hides its result on the student half.
 */
using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>講師キットの手順1件（根拠・導出・結論、穴埋め対象か）。</summary>
public sealed record LecturerKitStepDto(string No, string Title, string Rule, string Derivation, string Result, bool IsMasked);

/// <summary>練習問題の選択肢1件。</summary>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>練習問題1問（選択肢・正解の文・解説）。</summary>
public sealed record LecturerKitQuizDto(
    string No,
    string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices,
    string Correct,
    string Explanation);

/// <summary>用語Q&amp;A 1件。</summary>
public sealed record LecturerKitFaqDto(string Question, string Answer);

/// <summary>講師キットPDFの出力依頼。</summary>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateTime Moment,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitStepDto> Steps,
    IReadOnlyList<LecturerKitFaqDto> Faq,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>講師キットPDFの出力結果（穴埋め箇所数つき）。</summary>
public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCount,
    DateTimeOffset CreatedAt,
    string Message);
