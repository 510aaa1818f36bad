using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;
using KimonPro.Text;
using Xunit;

namespace KimonPro.Tests.ApplicationTests;

public class ApplicationBuilderTests
{
    private static readonly KimonProfile Profile = KimonProfilePresets.Standard;
    private static readonly Lazy<KimonTextRepository> Text = new(() => new KimonTextRepository());
    private static readonly Lazy<TakujitsuScanner> Scanner = new(() => new TakujitsuScanner(Masters.Charts, Masters.Scorer));
    private static readonly Lazy<KimonReadingDocument> Doc = new(() =>
        new KimonReadingComposer(Masters.Charts, Masters.Analyzer, Masters.Scorer, Scanner.Value, Text.Value)
            .Compose(new KimonReadingRequest("山田 花子", "C1", new DateTime(2024, 3, 25, 12, 0, 0), BanKind.Toki, Profile)));

    // The reading's HoiNav and the direction wheel both run over the 7 purposes, 総合 first, and the
    // wheel's first column is the 総合 score of each direction.
    [Fact]
    public void ReadingAndWheel_UseTheSevenPurposes_GeneralFirst()
    {
        var seven = Enum.GetValues<HoiPurpose>();
        Assert.Equal(HoiPurpose.General, seven[0]);
        Assert.Equal(seven, Doc.Value.HoiNav.Select(n => n.Purpose));
        var wheel = KimonDirectionWheel.Build(Doc.Value);
        Assert.Equal(seven, wheel.Purposes);
        var general = Doc.Value.HoiNav[0].AllDirections.ToDictionary(d => d.Palace, d => d.Score);
        Assert.All(wheel.Spokes, s => Assert.Equal((7, general[s.Palace]), (s.Scores.Count, s.Scores[0])));
        Assert.Equal(HoiPurpose.Study, KimonPurposeParser.Parse("学業"));
    }

    // The complete report lists the nine palaces once each, 1 to 9 with the centre fifth.
    [Fact]
    public void CompleteReport_ListsNinePalacesInLoShuOrder()
    {
        var content = KimonCompleteReport.Build(Doc.Value, Profile, Scanner.Value);
        var labels = content.Rows.Where(r => r.Group == KimonCompleteReport.GroupNinePalaces && !r.Label.StartsWith("全局格"))
            .Select(r => r.Label[..3]);
        Assert.Equal(["坎一宮", "坤二宮", "震三宮", "巽四宮", "中五宮", "乾六宮", "兌七宮", "艮八宮", "離九宮"], labels);
    }

    // Entry days of the month's terms carry the onset time; other days carry nothing.
    [Fact]
    public void Calendar_NotesTheTermEntryDays()
    {
        var content = KimonCalendarBuilder.Build(2024, 2, Profile, Masters.Charts);
        Assert.Equal(29, content.Days.Count);
        var notes = content.Days.Where(d => d.TermNote is { Length: > 0 }).Select(d => (d.Date.Day, d.TermNote));
        Assert.Equal([(4, "立春入り 17:27"), (19, "雨水入り 13:13")], notes);
        Assert.Equal("立春", content.Days[10].SolarTerm);
        Assert.All(content.Days, d => Assert.Equal(12, d.HourCells.Count));
    }

    // Four members give six pairs, each unordered pair once with IndexA < IndexB; the reverse
    // relation is the one read with B's day stem on the heaven plate.
    [Fact]
    public void FamilyMatrix_CoversEveryPairOnce()
    {
        var composer = new KimonCompatibilityComposer(Masters.Calendar, Masters.Charts, Masters.Analyzer, Text.Value);
        var updated = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var members = KimonFamilySelector.SelectRecent(
        [
            ("A", "父", new DateOnly(1970, 5, 3), updated.AddDays(1)), ("B", "母", new DateOnly(1972, 8, 19), updated.AddDays(2)),
            ("C", "長男", new DateOnly(2001, 1, 7), updated.AddDays(3)), ("D", "長女", new DateOnly(2004, 11, 23), updated.AddDays(4)),
            ("E", "", new DateOnly(1990, 1, 1), updated.AddDays(9)), ("F", "祖父", new DateOnly(1940, 2, 2), updated),
        ], 4);
        Assert.Equal(["長女", "長男", "母", "父"], members.Select(m => m.DisplayName));

        var content = KimonFamilyMatrixBuilder.Build(members, new DateTime(2024, 3, 25, 12, 0, 0), Profile, composer);
        var expected = from a in Enumerable.Range(0, 4) from b in Enumerable.Range(a + 1, 3 - a) select (a, b);
        Assert.Equal(expected, content.Pairs.Select(p => (p.IndexA, p.IndexB)));
        var pair = content.Pairs[0];
        var reverse = composer.Compose(new KimonCompatibilityRequest(
            new(members[1].DisplayName, members[1].CustomerId, members[1].BirthDate),
            new(members[0].DisplayName, members[0].CustomerId, members[0].BirthDate), content.Moment, Profile));
        Assert.Equal(reverse.DayStemRelation?.Name ?? "―", pair.ReverseRelationName);
    }

    // A month whose best direction differs from the month before yields an event on its first day;
    // a birthday inside the range yields one too (29 February kept in a leap year).
    [Fact]
    public void FollowUp_DetectsBestDirectionChangesAndBirthday()
    {
        var analyzer = new KimonMonthAnalyzer(Profile, Masters.Charts, Masters.Scorer);
        var events = KimonFollowUpDetector.Detect(analyzer, "C1", "山田 花子", new DateOnly(1992, 2, 29), HoiPurpose.Wealth, new DateOnly(2028, 1, 15), 3);

        var expected = new List<DateOnly>();
        for (var m = 2; m <= 4; m++)
        {
            if (analyzer.Get(2028, m).Stat(HoiPurpose.Wealth).Best.Palace != analyzer.Get(2028, m - 1).Stat(HoiPurpose.Wealth).Best.Palace)
                expected.Add(new DateOnly(2028, m, 1));
        }
        Assert.InRange(expected.Count, 1, 2); // both a change and a month without one
        Assert.Equal(expected, events.Where(e => e.Kind == KimonFollowUpDetector.DirectionChangeKind).Select(e => e.Date));
        var birthday = Assert.Single(events, e => e.Kind == KimonFollowUpDetector.BirthdayKind);
        Assert.Equal((new DateOnly(2028, 2, 29), "36歳を迎えられます。"), (birthday.Date, birthday.Detail));
        Assert.Equal(events.OrderBy(e => e.Date), events);
    }

    [Fact]
    public void Builders_RejectWhatTheyCannotBuild()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => KimonCalendarBuilder.Build(2024, 13, Profile, Masters.Charts));
        var other = KimonProfilePresets.UserDefined(DayBoundaryMode.ZiSplit, ZhiShiCountOrigin.RawPalace, DoorFollowMode.RigidRing);
        Assert.Throws<ArgumentException>(() => KimonCompleteReport.Build(Doc.Value, other, Scanner.Value));
        var analyzer = new KimonMonthAnalyzer(Profile, Masters.Charts, Masters.Scorer);
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            KimonFollowUpDetector.Detect(analyzer, "C1", "山田 花子", null, HoiPurpose.General, new DateOnly(2024, 1, 15), 0));
    }

    // The SNS cards' contents as --export-sns builds them: the day's best 総合 direction, the door
    // standing in it, and a 格局 of that day's chart.
    [Fact]
    public void SnsContents_NameTheDaysBestDirectionItsDoorAndAKakkyoku()
    {
        var date = new DateOnly(2024, 3, 25);
        var composer = new KimonReadingComposer(Masters.Charts, Masters.Analyzer, Masters.Scorer, Scanner.Value, Text.Value);
        var read = composer.Compose(new KimonReadingRequest("SNS", null, date.ToDateTime(new TimeOnly(12, 0)), BanKind.Hi, Profile));
        var best = read.HoiNav[0].BestDirectionName;

        var hoi = KimonSnsContentBuilder.BuildTodayHoi(date, Profile, Masters.Charts, Masters.Scorer);
        Assert.Equal((best, 7), (hoi.Headline, hoi.Rows.Count));
        var door = KimonSnsContentBuilder.BuildTodayDoor(date, Profile, Masters.Charts, Masters.Scorer, Text.Value);
        Assert.Equal(read.Palaces.Single(p => p.DirectionName == best).DoorName, door.Headline);
        var kakkyoku = KimonSnsContentBuilder.BuildTodayKakkyoku(date, Profile, composer);
        Assert.Contains(kakkyoku.Headline, read.GlobalKakkyoku.Concat(read.Palaces.SelectMany(p => p.Kakkyoku)).Select(k => k.Name));
    }
}
