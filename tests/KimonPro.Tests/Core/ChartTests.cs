using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using Xunit;

namespace KimonPro.Tests.CoreTests;

public class ChartTests
{
    private static KimonProfile Profile(DayBoundaryMode day = DayBoundaryMode.Midnight, ZhiShiCountOrigin origin = ZhiShiCountOrigin.RawPalace) =>
        KimonProfilePresets.UserDefined(day, origin, DoorFollowMode.RigidRing);

    private static KimonChart Hour(string moment, KimonProfile? profile = null) =>
        Masters.Charts.Calculate(DateTime.Parse(moment), BanKind.Toki, profile ?? KimonProfilePresets.Standard);

    // 冬至上元 陽1局; 甲子日 庚午時: 値符 天蓬 goes to 庚's palace 震3, 値使 休門 walks 6 from 坎1 to 兌7; 甲子旬 空亡 戌亥.
    [Fact]
    public void HourChartOfYangDun()
    {
        var c = Hour("2024-01-01 12:00");
        Assert.Equal((Dun.Yang, 1, Yuan.Upper), (c.Dun, c.JuNumber, c.Yuan));
        Assert.Equal((Star.Tenpo, Palace.Shin3), c.ZhiFu);
        Assert.Equal((Door.Kyu, Palace.Da7), c.ZhiShi);
        Assert.Equal([Branch.Inu, Branch.I], c.KongWang);
    }

    // 夏至 中元 (符頭 己巳) is 陰3局.
    [Fact]
    public void HourChartOfYinDun()
    {
        var c = Hour("2024-07-04 12:00");
        Assert.Equal((Dun.Yin, 3, Yuan.Middle), (c.Dun, c.JuNumber, c.Yuan));
    }

    // 春分 中元 陽9局, 戊午時 of 甲寅旬: 旬首儀 癸 sits in 中宮, so 値符 is 天禽 on 戊's palace 離9;
    // 値使 死門 walks 4 from 中5 (raw) or from 坤2 (yadore). 戊子日 is in 甲申旬: 空亡 午未.
    [Theory]
    [InlineData(ZhiShiCountOrigin.RawPalace, Palace.Ri9)]
    [InlineData(ZhiShiCountOrigin.YadorePalace, Palace.Ken6)]
    public void CentrePalaceChokufuAndZhiShiOrigin(ZhiShiCountOrigin origin, Palace zhiShiPalace)
    {
        var c = Hour("2024-03-25 12:00", Profile(origin: origin));
        Assert.Equal((Dun.Yang, 9, Yuan.Middle, true), (c.Dun, c.JuNumber, c.Yuan, c.IsChuguKyogu));
        Assert.Equal((Star.Tenkin, Palace.Ri9), c.ZhiFu);
        Assert.Equal((Door.Shi, zhiShiPalace), c.ZhiShi);
        Assert.Equal([Branch.Uma, Branch.Hitsuji], c.KongWang);
    }

    // 23:30 after 甲子日: the profile decides whether the day and the 子 hour stem move to 乙丑.
    [Theory]
    [InlineData(DayBoundaryMode.Midnight, "甲子", "甲子")]
    [InlineData(DayBoundaryMode.LateZiNextDay, "乙丑", "丙子")]
    [InlineData(DayBoundaryMode.ZiSplit, "甲子", "丙子")]
    public void DayBoundaryModes(DayBoundaryMode mode, string day, string hour)
    {
        var p = Hour("2024-01-01 23:30", Profile(mode)).Pillars;
        Assert.Equal((day, hour), (p.Day.ToKanji(), p.Hour.ToKanji()));
    }
}
