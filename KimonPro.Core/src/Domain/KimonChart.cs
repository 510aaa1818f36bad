/*
 * Holds one computed chart as an immutable record: every property is required and init-only, so a
 * chart must be built whole in one object initializer and cannot change after that. Palace-keyed
 * maps hold the stems, stars, doors and deities for each palace.
 */
namespace KimonPro.Core.Domain;

// ═══════════════════════════════════════════════════════
// 局（きょく）= 盤の状態。1つの時刻に対して1つだけ存在する。
// 入力：時刻（日時）＋盤の種類
// ═══════════════════════════════════════════════════════
public sealed record KimonChart
{
    // ── 入力情報 ──
    /// <summary>盤の種類</summary>
    public required BanKind Kind { get; init; }
    /// <summary>入力日時</summary>
    public required DateTime Moment { get; init; }

    // ── 基礎情報（局の背骨）──
    public required FourPillars Pillars { get; init; }
    /// <summary>二十四節気の区間情報。</summary>
    public required SolarTermInfo SolarTerm { get; init; }
    /// <summary>
    /// Dun, JuNumber and Yuan are stored independently, and nothing here checks that they agree
    /// with each other or with SolarTerm.
    /// </summary>
    public required Dun Dun { get; init; }
    public required int JuNumber { get; init; }
    public required Yuan Yuan { get; init; }

    /// <summary>旬の符頭干支。旬の先頭の甲干。</summary>
    public required GanZhi FuTou { get; init; }

    /// <summary>旬首儀。甲子旬は戊 / 甲戌旬は己。</summary>
    public required Stem XunshuGi { get; init; }
    /// <summary>
    /// Each palace maps to one stem here, whereas TianPan maps to a list, and record equality
    /// compares these dictionaries by reference, not by content.
    /// </summary>
    public required IReadOnlyDictionary<Palace, Stem> DiPan { get; init; }
    /// <summary>天盤の割当（複数干を持てる）。</summary>
    public required IReadOnlyDictionary<Palace, IReadOnlyList<Stem>> TianPan { get; init; }

    // ── 九星 ──
    public required IReadOnlyDictionary<Palace, Star> Stars { get; init; }

    public required Palace ChinYadorePalace { get; init; }

    // ── 八門 ──
    public required IReadOnlyDictionary<Palace, Door> Doors { get; init; }
    /// <summary>各宮の神。</summary>
    public required IReadOnlyDictionary<Palace, Deity> Deities { get; init; }

    /// <summary>値符の九星とその宮。</summary>
    public required (Star Hoshi, Palace Palace) ZhiFu { get; init; }

    /// <summary>値使の八門とその宮。</summary>
    public required (Door Mon, Palace Palace) ZhiShi { get; init; }

    /// <summary>
    /// These flags are stored as given, and the record does not derive them from the plates.
    /// </summary>
    public required bool IsChuguKyogu { get; init; }

    /// <summary>旬空の地支ペア。例：甲子旬 → 戌亥。</summary>
    public required IReadOnlyList<Branch> KongWang { get; init; }
    /// <summary>馬星の地支。</summary>
    public required Branch MaStar { get; init; }

    public required bool IsFukugin { get; init; }

    public required bool IsGofuguji { get; init; }
}
