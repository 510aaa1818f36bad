/*
 * An immutable summary of a whole chart for one reading. Every property is required, so code that
 * builds one must set each property in the object initializer.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Application.Readings;

public sealed record KimonOverviewSection
{
    public required BanKind Kind { get; init; }
    public required DateTime MomentJst { get; init; }
    public required string SolarTermName { get; init; }
    public required Dun Dun { get; init; }
    public required int JuNumber { get; init; }

    public required Yuan Yuan { get; init; }
    public required string FuTouKanji { get; init; }
    public required string XunshuGiKanji { get; init; }
    public required string ZhiFuText { get; init; }
    public required string ZhiShiText { get; init; }

    /// <summary>
    /// Each flag is held as ready-made text, so readers of this record need no further lookup.
    /// </summary>
    public required IReadOnlyList<string> SpecialFlagTexts { get; init; }
}
