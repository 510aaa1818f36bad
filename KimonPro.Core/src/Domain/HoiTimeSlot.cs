/*
 * Holds a start and end time with one palace and its score for that window.
 */
namespace KimonPro.Core.Domain;

public sealed record HoiTimeSlot
{
    public required TimeOnly Start { get; init; }
    public required TimeOnly End { get; init; }
    public required Palace BestPalace { get; init; }
    public required int Score { get; init; }
}
