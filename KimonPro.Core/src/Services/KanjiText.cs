/*
 * Converts between the Stem and Branch enums and their single kanji, using each enum's integer
 * value as an index into a fixed array in one direction and the array position in the other.
 * Parsing needs an exact match, so callers trim first, and unknown text raises FormatException.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

public static class KanjiText
{
    private static readonly string[] StemKanji =
    {
        "甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸"
    };

    private static readonly string[] BranchKanji =
    {
        "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"
    };

    public static string ToKanji(this Stem stem) => StemKanji[(int)stem];

    public static string ToKanji(this Branch branch) => BranchKanji[(int)branch];

    public static string ToKanji(this GanZhi ganZhi) => ganZhi.Stem.ToKanji() + ganZhi.Branch.ToKanji();

    public static Stem ParseStem(string kanji)
    {
        var idx = Array.IndexOf(StemKanji, kanji);
        if (idx < 0)
        {
            throw new FormatException("Unknown stem kanji: '" + kanji + "'");
        }

        return (Stem)idx;
    }

    public static Branch ParseBranch(string kanji)
    {
        var idx = Array.IndexOf(BranchKanji, kanji);
        if (idx < 0)
        {
            throw new FormatException("Unknown branch kanji: '" + kanji + "'");
        }

        return (Branch)idx;
    }

    /// <summary>
    /// The text must be exactly two characters, stem then branch; for example, 甲子 gives stem index
    /// 0 and branch index 0.
    /// </summary>
    public static GanZhi ParseGanZhi(string kanji)
    {
        if (kanji.Length != 2)
        {
            throw new FormatException("Invalid ganzhi text: '" + kanji + "'");
        }

        return new GanZhi(ParseStem(kanji.Substring(0, 1)), ParseBranch(kanji.Substring(1, 1)));
    }
}
