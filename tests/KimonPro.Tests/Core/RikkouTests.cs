using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using Xunit;

namespace KimonPro.Tests.CoreTests;

public class RikkouTests
{
    private static readonly RikkouBanCalculator Rikkou = new(Masters.Calendar, Masters.Charts);
    private static DateTime At(string s) => DateTime.ParseExact(s, "yyyy-MM-dd HH:mm", null);

    // 2023 四緑 and 2024 三碧, each from its 立春 to the next; 坎/離 hold 九紫/八白 under 四緑中宮, 八白/七赤 under 三碧中宮.
    [Theory]
    [InlineData("2024-02-04 17:26", 4, "2023-02-04 11:43", "2024-02-04 17:27", 9, 8)]
    [InlineData("2024-06-01 12:00", 3, "2024-02-04 17:27", "2025-02-03 23:10", 8, 7)]
    public void YearBoard(string moment, int centre, string from, string to, int kan, int ri)
    {
        var b = Rikkou.CalculateYear(At(moment), KimonProfilePresets.Standard);
        Assert.Equal((centre, At(from), At(to)), (b.CenterKyusei, b.ValidFrom, b.ValidTo));
        Assert.Equal((centre, kan, ri), (b.Kyusei[Palace.Chu5], b.Kyusei[Palace.Kan1], b.Kyusei[Palace.Ri9]));
    }

    // 卯年 丑月 六白; 辰年 寅月 五黄, 卯月 四緑 (the chart's 局 is that centre too); a month runs from its 節 to the next 節, also when asked in its 中気.
    [Theory]
    [InlineData("2024-01-15 12:00", 6, "2024-01-06 05:49", "2024-02-04 17:27")]
    [InlineData("2024-02-10 12:00", 5, "2024-02-04 17:27", "2024-03-05 11:23")]
    [InlineData("2024-03-25 12:00", 4, "2024-03-05 11:23", "2024-04-04 16:02")]
    public void MonthBoard(string moment, int centre, string from, string to)
    {
        var b = Rikkou.CalculateMonth(At(moment), KimonProfilePresets.Standard);
        Assert.Equal((centre, centre, At(from), At(to)), (b.CenterKyusei, b.Chart.JuNumber, b.ValidFrom, b.ValidTo));
    }
}
