/*
 * Converts stem-branch pairs to and from a 0..59 cycle index, and groups one pair each for year,
 * month, day and hour.
 */
namespace KimonPro.Core.Domain;

/// <summary>四柱ペア（§2.3・§9.5）。</summary>
public readonly record struct FourPillars(GanZhi Year, GanZhi Month, GanZhi Day, GanZhi Hour);

/// <summary>
/// 干支（天干＋地支）。六十干支 index は `(stem.ordinal, branch.ordinal)` から一意に決まる（§A-3）。
/// </summary>
public readonly record struct GanZhi(Stem Stem, Branch Branch)
{
    /// <summary>六十干支 index（0..59）。甲子=0、癸亥=59。同じ index は同じ干支。</summary>
    public int SexagenaryIndex
    {
        get
        {
            int si = (int)Stem, bi = (int)Branch;
            // Finds the index matching both remainders, so stem 2 with branch 4 gives 52. It
            // returns -1 when the two ordinals differ in parity.
            for (int i = 0; i < 60; i++)
                if (i % 10 == si && i % 12 == bi) return i;
            return -1;
        }
    }

    public static GanZhi FromSexagenaryIndex(int index)
    {
        // Wraps any integer into 0..59, so -1 becomes 59.
        int i = ((index % 60) + 60) % 60;
        return new GanZhi((Stem)(i % 10), (Branch)(i % 12));
    }
}
