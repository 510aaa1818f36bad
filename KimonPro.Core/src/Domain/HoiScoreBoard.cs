/*
 * Holds scores for each direction palace under one purpose, each with the identifiers of its
 * reasons.
 */
using KimonPro.Core.Services;

namespace KimonPro.Core.Domain;

public sealed record HoiScoreBoard
{
    public required HoiPurpose Purpose { get; init; }
    public required IReadOnlyList<HoiDirectionScore> Directions { get; init; }
}

public sealed record HoiDirectionScore
{
    public required Palace Palace { get; init; }
    public required int Score { get; init; }
    public required IReadOnlyList<string> RationaleIds { get; init; }
}
