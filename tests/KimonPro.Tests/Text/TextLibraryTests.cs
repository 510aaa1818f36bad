/*
 * Checks the static purpose, jikkan kokuo and kakkyoku libraries and KimonTextRepository against
 * the keys other code builds. Every enum combination must resolve to an entry, and malformed,
 * mismatched or misspelled keys must return null rather than a fallback.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text;
using KimonPro.Text.Library;
using Xunit;

namespace KimonPro.Tests.Text;

public class TextLibraryTests
{
    /// <summary>
    /// Built from every Stem value, so the pair test covers the full square of stems without a
    /// hand-written list.
    /// </summary>
    private static readonly string[] Stems = Enum.GetValues<Stem>().Select(s => s.ToKanji()).ToArray();
    private static readonly string[] Directions = ["北", "北東", "東", "南東", "南", "南西", "西", "北西"];

    // 深読みが組み立てるキー（PremiumLibraryKeys）で全組み合わせが引け、未知のキーは null になる。
    [Fact]
    public void PurposeLibraries_FindEveryKeyTheDeepReadingBuilds_AndNullForUnknown()
    {
        foreach (var purpose in Enum.GetValues<HoiPurpose>())
        {
            var pk = PremiumLibraryKeys.PurposeKey(purpose);
            foreach (var door in Enum.GetValues<Door>())
                Assert.Equal(HachimonPurposeLibrary.CategoryName,
                    HachimonPurposeLibrary.Find(PremiumLibraryKeys.DoorKey(door), pk)?.Category);
            foreach (var deity in Enum.GetValues<Deity>())
                Assert.NotNull(HasshinPurposeLibrary.Find(PremiumLibraryKeys.DeityKey(deity), pk));
            foreach (var dir in Directions)
                Assert.NotNull(DirectionPurposeLibrary.Find(dir, pk));
        }

        Assert.Null(HachimonPurposeLibrary.Find("休門", "占い"));
        Assert.Null(HasshinPurposeLibrary.Find("天蓬", "総合"));
        Assert.Null(DirectionPurposeLibrary.Find("中央", "総合"));
    }

    [Fact]
    public void JikkanKokuo_LibraryAndMasterHoldAllHundredPairs()
    {
        var text = new KimonTextRepository();
        foreach (var h in Stems)
            foreach (var e in Stems)
            {
                Assert.NotNull(JikkanKokuoLibrary.Find(h, e));
                Assert.NotNull(text.FindJikkanKokuo(h, e));
            }
        // The argument order matters: 戊 as the first stem and 丙 as the second give 青龍返首.
        Assert.Equal("青龍返首", text.FindJikkanKokuo("戊", "丙")!.Name);
        // A combined label and a non-stem character are not keys and must return null.
        Assert.Null(JikkanKokuoLibrary.Find("甲/乙", "丙"));
        Assert.Null(text.FindJikkanKokuo("子", "丙"));
    }

    // 格局は解析 id で本文を引き、その名前で深読みライブラリを引く。
    [Theory]
    [InlineData("seiryu_henshu", "青龍返首", "吉格")]
    public void Kakkyoku_IdLeadsToNameAndLibraryEntry(string id, string name, string kind)
    {
        var text = new KimonTextRepository();
        var entry = text.FindKakkyoku(id);
        Assert.Equal((name, kind), (entry!.Name, entry.Kind));
        // Every kakkyoku the repository holds must have a deep-reading entry under its name.
        Assert.All(text.Kakkyoku, k => Assert.NotNull(KakkyokuLibrary.Find(k.Name)));
        Assert.Null(text.FindKakkyoku(name));
        Assert.Null(KakkyokuLibrary.Find(id));
    }

    [Fact]
    public void Repository_FindsElementsThemesNavAndGlossary_AndNullForUnknown()
    {
        var text = new KimonTextRepository();
        Assert.Contains("三吉", text.FindHachimon("kyu")!.Classification);
        Assert.Contains("大凶", text.FindHachimon("shi")!.Classification);
        // The ids do not follow the readings: tenchu gives 天冲星 and tenchu2 gives 天柱星.
        Assert.Equal("天冲星", text.FindKyusei("tenchu")!.Name);
        Assert.Equal("天柱星", text.FindKyusei("tenchu2")!.Name);
        Assert.Equal("凶神", text.FindHasshin("byakko")!.Classification);
        Assert.NotNull(text.FindHasshin("chokufu"));
        Assert.NotNull(text.FindThemeReading("relationship", "大凶"));
        Assert.NotNull(text.FindHoiNav("negotiation", "平"));
        Assert.NotNull(text.FindGlossaryTerm("値使"));
        // This is a lower bound only, so adding glossary terms keeps the test passing.
        Assert.True(text.Glossary.Count >= 14);

        // Only the short id works; the longer form kyumon misses, as do the unlisted rank, the
        // capitalised purpose and the doubled term.
        Assert.Null(text.FindHachimon("kyumon"));
        Assert.Null(text.FindThemeReading("general", "中吉"));
        Assert.Null(text.FindHoiNav("Negotiation", "吉"));
        Assert.Null(text.FindGlossaryTerm("天盤盤"));
    }
}
