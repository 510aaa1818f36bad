using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using Xunit;

namespace KimonPro.Tests.CoreTests;

public class HoiScorerTests
{
    private static readonly KimonProfile Profile = KimonProfilePresets.Standard;

    private static HoiScoreBoard Score(DateTime moment, HoiPurpose purpose) =>
        Masters.Scorer.Score(Masters.Charts.Calculate(moment, BanKind.Toki, Profile), purpose);

    private static HoiDirectionScore Best(HoiScoreBoard board) => board.Directions.OrderByDescending(d => d.Score).First();

    // 旅行 over a week: the best day, its best 時辰 and that direction's reasons (開門 is the 用神).
    [Fact]
    public void ScanRanksDaysAndHoursForAPurpose()
    {
        var scanner = new TakujitsuScanner(Masters.Charts, Masters.Scorer);
        var days = scanner.ScanDays(new DateOnly(2024, 3, 1), new DateOnly(2024, 3, 7), HoiPurpose.Travel, Profile);
        var top = days.OrderByDescending(c => c.Score).First();
        Assert.Equal((new DateOnly(2024, 3, 3), 7), (top.Date, top.Score));
        Assert.Contains("yojin:primary", top.RationaleIds);

        var slots = scanner.ScanHours(top.Date, HoiPurpose.Travel, Profile);
        Assert.Equal(12, slots.Count);
        // Each slot's first and last minute lie in the 時辰 whose chart gave its result.
        foreach (var s in slots)
        {
            foreach (var t in new[] { s.Start, s.End.AddMinutes(-1) })
            {
                var best = Best(Score(top.Date.ToDateTime(t), HoiPurpose.Travel));
                Assert.Equal((s.BestPalace, s.Score), (best.Palace, best.Score));
            }
        }

        var bestSlot = slots.OrderByDescending(s => s.Score).First();
        Assert.Equal((new TimeOnly(13, 0), new TimeOnly(15, 0), Palace.Kan1, 9), (bestSlot.Start, bestSlot.End, bestSlot.BestPalace, bestSlot.Score));
        var board = Score(top.Date.ToDateTime(bestSlot.Start), HoiPurpose.Travel);
        Assert.Equal(Enum.GetValues<Palace>().Where(p => p != Palace.Chu5), board.Directions.Select(d => d.Palace));
        Assert.Equal(["door:kaimon", "star:tennin", "deity:kyuten", "yojin:primary", "kakkyoku:sanki_tokushi"], Best(board).RationaleIds);
    }

    // Each rule decides the best direction: 求財's 生門 in 巽4 gets 5 + 2 and passes 総合's best 艮8 (6);
    // 朱雀投江 takes 震3 from 6 to 4, under 坎1's 5; 空亡 halves 乾6 from 9 to 4, under 坤2's 5.
    [Theory]
    [InlineData("2024-01-01 04:00", HoiPurpose.Wealth, "yojin:primary", Palace.Son4, 7, Palace.Son4)]
    [InlineData("2024-03-06 16:00", HoiPurpose.General, "kakkyoku:suzaku_toko", Palace.Shin3, 4, Palace.Kan1)]
    [InlineData("2024-01-05 14:00", HoiPurpose.General, "kubo_half", Palace.Ken6, 4, Palace.Kon2)]
    public void RuleDecidesTheBestDirection(string moment, HoiPurpose purpose, string rule, Palace ruled, int ruledScore, Palace best)
    {
        var board = Score(DateTime.Parse(moment), purpose);
        var hit = board.Directions.Single(d => d.Palace == ruled);
        Assert.Contains(rule, hit.RationaleIds);
        Assert.Equal(ruledScore, hit.Score);
        Assert.Equal(best, Best(board).Palace);
    }

    // 択日 follows where each purpose's 用神 stands that day: over January 2027 求財 (生門) and 旅行 (開門)
    // rank other days first, and each top day counts its 用神.
    [Fact]
    public void DayScanFollowsEachPurposesYojin()
    {
        var scanner = new TakujitsuScanner(Masters.Charts, Masters.Scorer);
        List<TakujitsuCandidate> Top(HoiPurpose purpose) => scanner
            .ScanDays(new DateOnly(2027, 1, 1), new DateOnly(2027, 1, 31), purpose, Profile)
            .OrderByDescending(c => c.Score).Take(5).ToList();
        var wealth = Top(HoiPurpose.Wealth);
        var travel = Top(HoiPurpose.Travel);

        Assert.NotEqual(wealth.Select(c => c.Date).Order(), travel.Select(c => c.Date).Order());
        Assert.Contains("yojin:primary", wealth[0].RationaleIds);
        Assert.Contains("yojin:primary", travel[0].RationaleIds);
    }
}
