/*
 * Builds yearly and monthly boards. Each call gets the four pillars and the current solar term
 * from the calendar and derives an effective year and a position in a 180-step cycle. That
 * position gives a center star and a yuan, which go to the chart calculator with Dun.Yin. The
 * center is then spread through the nine palaces to form the Kyusei map, and a validity span is
 * read back from solar-term onsets. The monthly board returns the center of a branch-group table,
 * which is the value it passed to the chart.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>
/// Calculates Rikkōban (六向盤) — six-direction energy boards for year and month.
/// </summary>
public sealed class RikkouBanCalculator : IRikkouBanCalculator
{
    private const int YearAnchor = 1864;
    private const int MonthAnchorYear = 1984;

    /// <summary>
    /// Month center-star table by year-branch group.
    /// Rows: [0]=Zi/Wu/Mao/You, [1]=Chen/Xu/Chou/Wei, [2]=Yin/Shen/Si/Hai.
    /// </summary>
    private static readonly int[][] MonthCenterTable =
    [
        [8, 7, 6, 5, 4, 3, 2, 1, 9, 8, 7, 6],
        [5, 4, 3, 2, 1, 9, 8, 7, 6, 5, 4, 3],
        [2, 1, 9, 8, 7, 6, 5, 4, 3, 2, 1, 9],
    ];

    /// <summary>
    /// Flight order starting from Chu5 (center): 5→6→7→8→9→1→2→3→4.
    /// </summary>
    private static readonly Palace[] FlightOrder =
    [
        Palace.Chu5, Palace.Ken6, Palace.Da7, Palace.Gon8, Palace.Ri9,
        Palace.Kan1, Palace.Kon2, Palace.Shin3, Palace.Son4,
    ];

    private static readonly HashSet<string> SetsuIds =
    [
        "xiaohan", "lichun", "jingzhe", "qingming", "lixia", "mangzhong",
        "xiaoshu", "liqiu", "bailu", "hanlu", "lidong", "daxue",
    ];

    private readonly IKimonCalendar _calendar;
    private readonly KimonChartCalculator _chartCalculator;

    public RikkouBanCalculator(IKimonCalendar calendar, KimonChartCalculator chartCalculator)
    {
        _calendar = calendar;
        _chartCalculator = chartCalculator;
    }

    /// <inheritdoc />
    public RikkouBoard CalculateYear(DateTime momentJst, KimonProfile profile)
    {
        FourPillars pillars = _calendar.GetFourPillars(momentJst, profile.DayBoundary);
        SolarTermInfo term = _calendar.GetSolarTerm(momentJst);

        int effectiveYear = EffectiveYear(momentJst, pillars.Year);
        // Worked example: effective year 2024 gives 160 mod 180 = 160, so the center is
        // Mod1To9(-159) = 3 and the yuan index is 160/60 = 2, which is Lower.
        int sexagenary = Mod(effectiveYear - YearAnchor, 180);
        int center = Mod1To9(1 - sexagenary);
        Yuan yuan = YuanOf(sexagenary / 60);

        KimonChart chart = _chartCalculator.BuildBoard(
            BanKind.RikkouNen, momentJst, pillars, term,
            _calendar.GetFuTou(pillars.Year), yuan, Dun.Yin, center, pillars.Year,
            isGofuguji: false, profile);

        // The span runs from the onset of the term in force at noon on 10 February of the
        // effective year to the matching onset one year later.
        DateTime from = _calendar.GetSolarTerm(new DateTime(effectiveYear, 2, 10, 12, 0, 0)).OnsetJst;
        DateTime to = _calendar.GetSolarTerm(new DateTime(effectiveYear + 1, 2, 10, 12, 0, 0)).OnsetJst;
        return new RikkouBoard
        {
            Chart = chart,
            Kyusei = FlyKyusei(center),
            CenterKyusei = center,
            ValidFrom = from,
            ValidTo = to,
        };
    }

    /// <inheritdoc />
    public RikkouBoard CalculateMonth(DateTime momentJst, KimonProfile profile)
    {
        FourPillars pillars = _calendar.GetFourPillars(momentJst, profile.DayBoundary);
        SolarTermInfo term = _calendar.GetSolarTerm(momentJst);

        int effectiveYear = EffectiveYear(momentJst, pillars.Year);
        // Shifts the month branch's enum value down by two and wraps it into 0–11. The result is
        // used both in the month count below and as the MonthCenterTable column.
        int monthBranch = Mod((int)pillars.Month.Branch - 2, 12);
        int sexagenary = Mod((effectiveYear - MonthAnchorYear) * 12 + monthBranch, 180);
        // The center steps back one star a month from 8 at the 寅 month of 1984. Example: 2024 with
        // monthBranch 0 gives 480 mod 180 = 120 and a center of Mod1To9(8 - 120) = 5, with yuan
        // Lower; this is the MonthCenterTable value below.
        int center = Mod1To9(8 - sexagenary);
        Yuan yuan = YuanOf(sexagenary / 60);

        KimonChart chart = _chartCalculator.BuildBoard(
            BanKind.RikkouGetsu, momentJst, pillars, term,
            _calendar.GetFuTou(pillars.Month), yuan, Dun.Yin, center, pillars.Month,
            isGofuguji: false, profile);

        int master = MonthCenterTable[YearBranchGroup(pillars.Year.Branch)][monthBranch];
        (DateTime from, DateTime to) = SetsuSpan(term);
        return new RikkouBoard
        {
            Chart = chart,
            Kyusei = FlyKyusei(master),
            CenterKyusei = master,
            ValidFrom = from,
            ValidTo = to,
        };
    }

    private static int EffectiveYear(DateTime momentJst, GanZhi yearPillar)
    {
        int yearIndex = yearPillar.SexagenaryIndex;
        // Mod(year - 4, 60) is 40 for 2024. If the year pillar disagrees, the moment is taken to
        // fall before the pillar changed, and the previous calendar year is tried next.
        if (Mod(momentJst.Year - 4, 60) == yearIndex)
        {
            return momentJst.Year;
        }

        if (Mod(momentJst.Year - 1 - 4, 60) == yearIndex)
        {
            return momentJst.Year - 1;
        }

        throw new InvalidOperationException(
            $"Year pillar {yearIndex} is inconsistent with {momentJst:yyyy-MM-dd}.");
    }

    private (DateTime From, DateTime To) SetsuSpan(SolarTermInfo current)
    {
        // A setsu term runs from its own onset to the onset after the term that follows it. For
        // any other term, the setsu is found one minute before the current onset, so the span
        // always covers a setsu plus the term after it.
        if (SetsuIds.Contains(current.TermId))
        {
            SolarTermInfo next = _calendar.GetSolarTerm(current.NextOnsetJst);
            return (current.OnsetJst, next.NextOnsetJst);
        }

        SolarTermInfo prior = _calendar.GetSolarTerm(current.OnsetJst.AddMinutes(-1));
        return (prior.OnsetJst, current.NextOnsetJst);
    }

    private static IReadOnlyDictionary<Palace, int> FlyKyusei(int center)
    {
        var result = new Dictionary<Palace, int>();
        // Example: center 3 puts 3 in Chu5 and 4 through 7 in Ken6 to Ri9, then 8, 9, 1 and 2 in
        // Kan1 to Son4.
        for (int i = 0; i < FlightOrder.Length; i++)
        {
            result[FlightOrder[i]] = Mod1To9(center + i);
        }

        return result;
    }

    private static int YearBranchGroup(Branch branch) => branch switch
    {
        Branch.Ne or Branch.U or Branch.Uma or Branch.Tori => 0,
        Branch.Ushi or Branch.Tatsu or Branch.Hitsuji or Branch.Inu => 1,
        _ => 2,
    };

    private static Yuan YuanOf(int third) => third switch
    {
        0 => Yuan.Upper,
        1 => Yuan.Middle,
        _ => Yuan.Lower,
    };

    private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;

    /// <summary>
    /// Wraps any integer, including negatives, into 1–9: 10 becomes 1 and 0 becomes 9.
    /// </summary>
    private static int Mod1To9(int value) => (((value - 1) % 9) + 9) % 9 + 1;
}
