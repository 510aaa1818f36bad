using KimonPro.Core.Services;
using KimonPro.Core.Domain;
using Xunit;

namespace KimonPro.Tests.CoreTests;

public class CalendarTests
{
    private static DateTime At(string s) => DateTime.ParseExact(s, "yyyy-MM-dd HH:mm", null);

    // Almanac pillars (year month day hour); the 立春 2024-02-04 17:27 switch moves year and month.
    [Theory]
    [InlineData("2024-01-01 12:00", "癸卯 甲子 甲子 庚午")]
    [InlineData("2024-02-04 17:26", "癸卯 乙丑 戊戌 辛酉")]
    [InlineData("2024-02-04 17:27", "甲辰 丙寅 戊戌 辛酉")]
    public void FourPillarsMatchAlmanac(string moment, string expected)
    {
        var p = Masters.Calendar.GetFourPillars(At(moment), DayBoundaryMode.Midnight);
        Assert.Equal(expected, $"{p.Year.ToKanji()} {p.Month.ToKanji()} {p.Day.ToKanji()} {p.Hour.ToKanji()}");
    }

    // Known onsets (NAOJ, JST): the term starts at its minute and not a minute before.
    [Theory]
    [InlineData("2024-02-04 17:27", "立春", "lichun")]
    [InlineData("2024-12-21 18:21", "冬至", "dongzhi")]
    [InlineData("2000-03-20 16:35", "春分", "chunfen")]
    public void SolarTermStartsAtKnownOnset(string onset, string name, string id)
    {
        var term = Masters.Calendar.GetSolarTerm(At(onset));
        Assert.Equal((name, id, At(onset)), (term.TermName, term.TermId, term.OnsetJst));
        Assert.NotEqual(name, Masters.Calendar.GetSolarTerm(At(onset).AddMinutes(-1)).TermName);
    }
}
