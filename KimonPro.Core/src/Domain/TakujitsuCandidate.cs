/*
 * Holds one scored candidate date with the identifiers of its reasons.
 */
namespace KimonPro.Core.Domain;

public sealed record TakujitsuCandidate
{
    public required DateOnly Date { get; init; }
    public required int Score { get; init; }
    public required IReadOnlyList<string> RationaleIds { get; init; }
}
