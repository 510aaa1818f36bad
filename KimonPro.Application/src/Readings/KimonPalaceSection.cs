/*
 * Describes one palace of the chart as an immutable record. Each domain value (palace, star, door
 * and deity) sits next to its display string. Because all members are required, whoever builds the
 * record must fill both halves together.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Application.Readings;

public sealed record KimonPalaceSection
{
    public required Palace Palace { get; init; }        // 宮
    public required string PalaceNameKanji { get; init; } // 表示用

    public required string DirectionName { get; init; } // 宮の方位（表示用）

    public required Star Star { get; init; }            // 九星
    public required string StarName { get; init; }      // 表示用

    public required Door Door { get; init; }            // 八門
    public required string DoorName { get; init; }      // 表示用

    public required Deity Deity { get; init; }          // 八神
    public required string DeityName { get; init; }     // 表示用

    public required string HeavenStemKanji { get; init; } // 天盤干
    public required string EarthStemKanji { get; init; }  // 地盤干

    public required string? JikkanKokuoName { get; init; }      // 十干十二旺
    public required string? JikkanKokuoMeaning { get; init; }   // 表示用

    /// <summary>
    /// Each entry carries its own name and meaning, so the list can be shown without the catalog.
    /// </summary>
    public required IReadOnlyList<KimonKakkyokuText> Kakkyoku { get; init; }
    /// <summary>
    /// These flags are set independently; the record does not check them against each other or
    /// against the pattern list.
    /// </summary>
    public required bool IsMonpaku { get; init; }

    public required bool IsGekikei { get; init; }
    public required bool IsNyubo { get; init; }
    public required bool IsKuBo { get; init; }

    public required string ReadingText { get; init; }   // 本文（「巽宮...」）
}
