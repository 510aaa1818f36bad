/*
 * Immutable request and result records for PDF generation. The three result records share one
 * shape, so callers can read path, size, page count, timestamp and message the same way for every
 * report kind.
 */
using System.Security.Cryptography;
using System.Text.Json;
using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

public sealed record KimonTakujitsuPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// Only Content and OutputDirectory are required; omitted arguments mean no profile, a non-trial
/// run and a null theme id.
/// </summary>
public sealed record KimonTechoPdfRequest(
    KimonTechoContent Content,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record KimonTechoPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

public sealed record KimonDiffPdfRequest(
    KimonDiffContent Content,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record KimonDiffPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// Pairs a chapter key with an on/off flag.
/// </summary>
public sealed record ReportChapterSetting(
    string Key,
    bool Enabled);
