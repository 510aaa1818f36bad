/*
 * Turns a Japan-time moment into year, month, day and hour pillars, and reports the solar terms on
 * either side of it. The constructor loads every term row once and keeps a sorted copy of the 節
 * rows only. GetFourPillars dates the day and hour stem through the boundary mode, gets the day
 * pillar from Julian-Day arithmetic, and gets the hour stem from the day stem. The year comes from
 * that calendar year's 立春 row and the month from the last 節 reached. GetSolarTerm and the year
 * lookup scan the full list, and GetFuTou works on a day pillar alone.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

/// <summary>
/// Calculates the 年干支 / 月干支 / 日干支 / 時干支 from a Japan-time moment using
/// the 節入り data of the solar-term-24 master and day-pillar arithmetic.
///
/// Rules implemented:
///   - Year pillar changes at 立春.
///   - Month branch follows the "節" in effect (立春, 啓蟄, 清明, ...),
///     never the 中気 (雨水, 穀雨, 大暑, ...).
///   - Month stem is derived forward from the year stem (五虎遁).
///   - Day pillar uses the Julian-Day-Number formula.
///   - Hour: 23:00+ attaches per the caller's DayBoundaryMode; 23:00-00:59 is 子.
/// </summary>
public sealed class KimonCalendar : IKimonCalendar
{
    /// <summary>
    /// Maps each Japanese term name to the id returned by GetSolarTerm; a row whose name is missing
    /// here makes that call throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> TermNameToId = new(StringComparer.Ordinal)
    {
        ["冬至"] = "dongzhi", ["小寒"] = "xiaohan", ["大寒"] = "dahan",
        ["立春"] = "lichun", ["雨水"] = "yushui", ["啓蟄"] = "jingzhe", ["春分"] = "chunfen",
        ["清明"] = "qingming", ["穀雨"] = "guyu", ["立夏"] = "lixia", ["小満"] = "xiaoman",
        ["芒種"] = "mangzhong", ["夏至"] = "xiazhi", ["小暑"] = "xiaoshu", ["大暑"] = "dashu",
        ["立秋"] = "liqiu", ["処暑"] = "chushu", ["白露"] = "bailu", ["秋分"] = "qiufen",
        ["寒露"] = "hanlu", ["霜降"] = "shuangjiang", ["立冬"] = "lidong",
        ["小雪"] = "xiaoxue", ["大雪"] = "daxue",
    };

    // Each 節 (non-中気) marks the beginning of one 月支.
    private static readonly Dictionary<string, (Branch Branch, int MonthNumber)> SetsuToMonth = new(StringComparer.Ordinal)
    {
        ["立春"] = (Branch.Tora, 1),
        ["啓蟄"] = (Branch.U, 2),
        ["清明"] = (Branch.Tatsu, 3),
        ["立夏"] = (Branch.Mi, 4),
        ["芒種"] = (Branch.Uma, 5),
        ["小暑"] = (Branch.Hitsuji, 6),
        ["立秋"] = (Branch.Saru, 7),
        ["白露"] = (Branch.Tori, 8),
        ["寒露"] = (Branch.Inu, 9),
        ["立冬"] = (Branch.I, 10),
        ["大雪"] = (Branch.Ne, 11),
        ["小寒"] = (Branch.Ushi, 12),
    };

    /// <summary>
    /// Kept in loader order; FindPreviousOrEqual and the next-term search in GetSolarTerm scan it
    /// front to back, so the rows must be ascending by onset.
    /// </summary>
    private readonly IReadOnlyList<SolarTerm24Row> _allTerms;
    /// <summary>
    /// Sorted by onset here, so the setsu search is correct whatever order the loader returns.
    /// </summary>
    private readonly IReadOnlyList<SolarTerm24Row> _setsuTerms;

    public KimonCalendar(string solarTermCsvPath)
    {
        _allTerms = SolarTerm24Loader.Load(solarTermCsvPath);
        _setsuTerms = _allTerms
            .Where(t => t.IsSetsu)
            .OrderBy(t => t.OnsetJst)
            .ToList();
    }

    public FourPillars GetFourPillars(DateTime momentJst, DayBoundaryMode dayBoundary)
    {
        // Division: 23:00-23:59 attaches per the caller-selected rule. Everything
        // else (incl. the 0:00-02:59 band) is dated to the moment itself.
        var (dayReferenceDate, hourReferenceDate) = ResolveDayDates(momentJst, dayBoundary);

        // Only the date part is used, so a 23:xx attached to tomorrow takes tomorrow's pillar
        // under both LateZiNextDay and ZiSplit-free modes alike via the reference date.
        var dayPillar = DayPillarOf(dayReferenceDate);

        // Hour stem reference also follows the same attachment rule: a 23:xx
        // attached to tomorrow reads the hour stem from tomorrow's day stem.
        // When both reference dates are equal, the day stem is reused.
        Stem hourStemReference = hourReferenceDate == dayReferenceDate
            ? dayPillar.Stem
            : DayPillarOf(hourReferenceDate).Stem;

        // Example: day stem index 1 with a 03:30 moment gives base 1 % 5 * 2 = 2, branch index 2,
        // so hour stem index 4.
        var hourBranchIndex = HourBranchIndex(momentJst.TimeOfDay);
        // 五鼠遁: hour-stem base = (day stem % 5) * 2; 甲己 -> 甲子, 乙庚 -> 丙子, etc.
        var hourStemIndex = Mod((int)hourStemReference % 5 * 2 + hourBranchIndex, 10);
        var hourPillar = new GanZhi((Stem)hourStemIndex, (Branch)hourBranchIndex);

        // The year and month use the raw moment, not the reference dates, so a 23:xx attached to
        // the next day never moves them. Example: effective year 1984 gives (1984 - 4) mod 60 = 0,
        // index 0.
        var yearPillar = GanZhi.FromSexagenaryIndex(Mod(ResolveEffectiveYear(momentJst) - 4, 60));

        // SetsuToMonth holds every 節, and _setsuTerms holds only 節 rows, so this lookup cannot
        // miss for a known name.
        var lastSetsu = FindPreviousSetsuOrThrow(momentJst);
        var (monthBranch, monthNumber) = SetsuToMonth[lastSetsu.TermNameJa];
        // 五虎遁: month 1 starts at base (year stem % 5) * 2 + 2. Example: year stem index 0 gives
        // month 1 stem 2, and month 12 (小寒) gives 13 mod 10 = 3.
        var monthStemIndex = Mod((int)yearPillar.Stem % 5 * 2 + 2 + monthNumber - 1, 10);
        var monthPillar = new GanZhi((Stem)monthStemIndex, monthBranch);

        return new FourPillars(yearPillar, monthPillar, dayPillar, hourPillar);
    }

    /// <summary>
    /// A moment exactly at an onset counts as inside that term; throws when no term lies before or
    /// after the moment.
    /// </summary>
    public SolarTermInfo GetSolarTerm(DateTime momentJst)
    {
        var prev = FindPreviousOrEqual(_allTerms, momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is before the solar-term-24 master range.");
        var next = _allTerms.FirstOrDefault(t => t.OnsetJst > momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is after the solar-term-24 master range.");

        return new SolarTermInfo(
            TermNameToId[prev.TermNameJa], prev.TermNameJa, prev.OnsetJst,
            TermNameToId[next.TermNameJa], next.TermNameJa, next.OnsetJst);
    }

    /// <summary>
    /// Rounds the day's 60-cycle index down to a multiple of 5, the start of its five-day block;
    /// example: index 37 gives 35.
    /// </summary>
    public GanZhi GetFuTou(GanZhi day)
    {
        var index = day.SexagenaryIndex;
        return GanZhi.FromSexagenaryIndex(index - index % 5);
    }

    /// <summary>
    /// Uses the 立春 row of the moment's calendar year: before its onset the pillar year is the
    /// previous one, at or after it the current one. January and early February therefore fall in
    /// the previous year.
    /// </summary>
    private int ResolveEffectiveYear(DateTime momentJst)
    {
        var lichun = _allTerms.FirstOrDefault(t => t.Year == momentJst.Year && t.TermNameJa == "立春")
            ?? throw new InvalidOperationException($"立春 is missing for {momentJst.Year} in the solar-term-24 master.");

        return momentJst >= lichun.OnsetJst ? momentJst.Year : momentJst.Year - 1;
    }

    private SolarTerm24Row FindPreviousSetsuOrThrow(DateTime momentJst)
        => FindPreviousOrEqual(_setsuTerms, momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is before the setsu master range.");

    /// <summary>
    /// Returns the last row whose onset is at or before the moment, or null when the list is empty
    /// or its first onset is already later.
    /// </summary>
    private static SolarTerm24Row? FindPreviousOrEqual(IReadOnlyList<SolarTerm24Row> terms, DateTime momentJst)
    {
        SolarTerm24Row? match = null;
        foreach (var row in terms)
        {
            if (row.OnsetJst > momentJst) break;
            match = row;
        }

        return match;
    }

    /// <summary>
    /// Returns (day-pillar date, hour-stem date). Before 23:00 both are the moment's date. Example:
    /// 23:30 on the 10th gives (11th, 11th) for LateZiNextDay, (10th, 11th) for ZiSplit, and (10th,
    /// 10th) for any other mode.
    /// </summary>
    private static (DateTime DayDate, DateTime HourDate) ResolveDayDates(DateTime momentJst, DayBoundaryMode mode)
    {
        var date = momentJst.Date;
        if (momentJst.Hour < 23)
            return (date, date);

        return mode switch
        {
            DayBoundaryMode.LateZiNextDay => (date.AddDays(1), date.AddDays(1)),
            DayBoundaryMode.ZiSplit => (date, date.AddDays(1)),
            _ => (date, date),
        };
    }

    private static GanZhi DayPillarOf(DateTime dateOnly)
    {
        // Day index = (JDN + 49) mod 60, with index 0 = 甲子.
        var jdd = JulianDayNumber(dateOnly.Year, dateOnly.Month, dateOnly.Day) + 49;
        // Example: 2000-01-01 has JDN 2451545; plus 49 gives 2451594, and mod 60 gives index 54.
        return GanZhi.FromSexagenaryIndex(Mod((int)(jdd % 60), 60));
    }

    private static int HourBranchIndex(TimeSpan timeOfDay)
    {
        // 23:00-00:59 -> 子, 01:00-02:59 -> 丑, ... 21:00-22:59 -> 亥.
        var raw = (timeOfDay.TotalHours + 1.0) / 2.0;
        // Shifts by one hour so each two-hour band starts on an odd hour. Examples: 23:30 gives
        // 24.5 / 2 = 12.25, floor 12, mod 12 = 0; 00:59 gives about 0.99, floor 0; 01:00 gives 1.
        return Mod((int)Math.Floor(raw), 12);
    }

    // Integer-division Julian Day Number. Gregorian calendar only.
    private static long JulianDayNumber(int year, int month, int day)
    {
        // a is 1 for January and February only, so the computed year starts in March and the leap
        // day ends it.
        int a = (14 - month) / 12;
        int y = year + 4800 - a;
        int m = month + 12 * a - 3;
        // Example: 2000-01-01 gives a = 1, y = 6799, m = 10, and 1 + 306 + 2481635 + 1699 - 67 +
        // 16 - 32045 = 2451545.
        return day + (153L * m + 2) / 5 + 365L * y + y / 4 - y / 100 + y / 400 - 32045L;
    }

    /// <summary>
    /// Keeps the result in 0..divisor-1 even when value is negative, which the plain % operator
    /// does not.
    /// </summary>
    private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;
}
