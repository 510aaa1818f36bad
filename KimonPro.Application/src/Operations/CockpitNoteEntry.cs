/*
 * One saved session note per client; empty EntryId means none assigned.
 */
namespace KimonPro.Application.Operations;

public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");
