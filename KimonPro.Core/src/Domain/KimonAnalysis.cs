/*
 * Combines a computed chart with its per-palace readings and chart-wide pattern ids into one
 * immutable result whose properties are all required.
 */
namespace KimonPro.Core.Domain;

/// <summary>各宮の評価結果。</summary>
public sealed record PalaceReading
{
    public required Palace Palace { get; init; }
    public required string JikkanKokuoId { get; init; }
    public required IReadOnlyList<string> KakkyokuIds { get; init; }
    public required bool IsMonpaku { get; init; }
    public required bool IsGekikei { get; init; }
    public required bool IsNyubo { get; init; }       // 入墓
    public required bool IsKuBo { get; init; }
}

/// <summary>解析の最終結果。</summary>
public sealed record KimonAnalysis
{
    public required KimonChart Chart { get; init; }
    /// <summary>
    /// Nothing ties this list to Chart's palaces, so order, count and duplicate Palace values are
    /// not checked here.
    /// </summary>
    public required IReadOnlyList<PalaceReading> Palaces { get; init; }
    public required IReadOnlyList<string> GlobalKakkyokuIds { get; init; }
}
