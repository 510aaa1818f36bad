/*
 * Carries a built chart, its map of stars per palace, the center star, and the span during which
 * the board applies.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>
/// 六向盤 (年盤/月盤) — a KimonChart together with its nine-star layout and validity span.
/// </summary>
public sealed record RikkouBoard
{
    /// <summary>The underlying chart.</summary>
    public required KimonChart Chart { get; init; }

    /// <summary>Each palace's 年/月九星 number (1-9).</summary>
    public required IReadOnlyDictionary<Palace, int> Kyusei { get; init; }

    /// <summary>Center kyusei for the board (年盤: computed from the year; 月盤: table value).</summary>
    public required int CenterKyusei { get; init; }

    /// <summary>Start of validity (JST): 立春 for 年盤, the current 節 for 月盤.</summary>
    public required DateTime ValidFrom { get; init; }

    /// <summary>
    /// End of validity: for a year board, the February term onset of the following year; for a
    /// month board, the onset that ends the term after the setsu.
    /// </summary>
    public required DateTime ValidTo { get; init; }
}
