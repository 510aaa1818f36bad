/*
 * Composes one reading for a fixed date and time with BanKind.Toki and the Standard profile, using
 * the shared Masters charts and a fresh KimonTextRepository. It then checks that each palace's
 * names come from PremiumLibraryKeys, that those names appear in the palace text, and that theme
 * and direction texts never contain the word "master".
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using KimonPro.Text;
using KimonPro.Text.Library;
using Xunit;

namespace KimonPro.Tests.Text;

public class ReadingComposerTextTests
{
    // 合成した鑑定の各宮に、八門・九星・八神の master 名と十干剋応の名が入り、テーマと吉方の本文も master から引ける。
    [Fact]
    public void ComposedReading_NamesEachPalacesDoorStarDeityAndJikkanKokuo()
    {
        var composer = new KimonReadingComposer(Masters.Charts, Masters.Analyzer, Masters.Scorer,
            new TakujitsuScanner(Masters.Charts, Masters.Scorer), new KimonTextRepository());

        var doc = composer.Compose(new KimonReadingRequest("テスト", null, new DateTime(2024, 1, 1, 12, 0, 0),
            BanKind.Toki, KimonProfilePresets.Standard));

        // The composed document must hold exactly eight palaces before the per-palace checks run.
        Assert.Equal(8, doc.Palaces.Count);
        // 天冲（Tensho）と天柱（Tenchu）はそれぞれ自分の本文で名付けられる。
        Assert.Contains(doc.Palaces, p => p.Star == Star.Tensho);
        foreach (var s in doc.Palaces)
        {
            Assert.Equal(PremiumLibraryKeys.DoorKey(s.Door), s.DoorName);
            // Unlike the door and deity names, the star name is its key with the suffix 星
            // appended.
            Assert.Equal(PremiumLibraryKeys.StarKey(s.Star) + "星", s.StarName);
            Assert.Equal(PremiumLibraryKeys.DeityKey(s.Deity), s.DeityName);
            // The three names must appear joined by the middle dot in the order star, door, deity.
            Assert.Contains($"{s.StarName}・{s.DoorName}・{s.DeityName}", s.ReadingText);
            Assert.Contains($"「{s.JikkanKokuoName}」", s.ReadingText);
        }
        Assert.All(doc.Themes, t => Assert.DoesNotContain("master", t.ConclusionText));
        Assert.All(doc.HoiNav, n => Assert.DoesNotContain("master", n.NavText));
    }
}
