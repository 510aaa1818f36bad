/*
 * Compares two clients by computing each person's day pillar from their birth date and one shared
 * chart for the request moment. Their day stems are looked up as an ordered pair in the ten-stem
 * relation text, and their day branches are tested for a six-harmony pair. Everything is packed
 * into one compatibility document together with plain-text relationship notes and a short summary.
 */
using System.Text;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text;
using KimonPro.Text.Models;

namespace KimonPro.Application.Compatibility;

public sealed class KimonCompatibilityComposer : IKimonCompatibilityComposer
{
    /// <summary>
    /// Each pair is stored in both orders, so the branch test gives the same answer whichever
    /// person is A.
    /// </summary>
    private static readonly HashSet<(Branch First, Branch Second)> LiuHePairs =
    [
        (Branch.Ne, Branch.Ushi), (Branch.Ushi, Branch.Ne),
        (Branch.Tora, Branch.I), (Branch.I, Branch.Tora),
        (Branch.U, Branch.Inu), (Branch.Inu, Branch.U),
        (Branch.Tatsu, Branch.Tori), (Branch.Tori, Branch.Tatsu),
        (Branch.Mi, Branch.Saru), (Branch.Saru, Branch.Mi),
        (Branch.Uma, Branch.Hitsuji), (Branch.Hitsuji, Branch.Uma),
    ];

    private IKimonCalendar calendar;
    private IKimonChartCalculator chartCalculator;
    private IKimonAnalyzer analyzer;
    private KimonTextRepository text;

    public KimonCompatibilityComposer(
        IKimonCalendar calendar,
        IKimonChartCalculator chartCalculator,
        IKimonAnalyzer analyzer,
        KimonTextRepository text)
    {
        this.calendar = calendar;
        this.chartCalculator = chartCalculator;
        this.analyzer = analyzer;
        this.text = text;
    }

    /// <summary>
    /// Both birth dates are read at midnight and use the profile's day boundary, so the time of
    /// birth never affects the day pillar here.
    /// </summary>
    public KimonCompatibilityDocument Compose(KimonCompatibilityRequest request)
    {
        GanZhi dayA = calendar.GetFourPillars(request.PersonA.BirthDate.ToDateTime(TimeOnly.MinValue), request.Profile.DayBoundary).Day;
        GanZhi dayB = calendar.GetFourPillars(request.PersonB.BirthDate.ToDateTime(TimeOnly.MinValue), request.Profile.DayBoundary).Day;
        // The shared chart depends only on the request moment and profile, not on either person.
        KimonChart sharedChart = chartCalculator.Calculate(request.MomentJst, BanKind.Toki, request.Profile);
        KimonAnalysis sharedAnalysis = analyzer.Analyze(sharedChart, request.Profile);
        // The key joins A's stem kanji before B's, so swapping the two people can find a different
        // entry or none. The first match wins, and no match leaves the relation null.
        JikkanKokuoEntry? dayRelation = text.JikkanKokuo.FirstOrDefault(e => e.Key == KanjiText.ToKanji(dayA.Stem) + KanjiText.ToKanji(dayB.Stem));
        bool isLiuHe = LiuHePairs.Contains((dayA.Branch, dayB.Branch));
        KimonCompatibilitySubject subject = new KimonCompatibilitySubject(request.PersonA, request.PersonB, request.MomentJst, request.Profile.Id);
        var notes = BuildRelationshipNotes(dayRelation, isLiuHe);
        var aiSummary = BuildCompatibilityAiSummary(dayA, dayB, dayRelation, isLiuHe, sharedChart);
        return new KimonCompatibilityDocument {
            Subject = subject,
            SharedChart = sharedChart,
            SharedAnalysis = sharedAnalysis,
            PersonADayPillar = dayA,
            PersonBDayPillar = dayB,
            DayStemRelation = dayRelation,
            IsBranchLiuHe = isLiuHe,
            RelationshipNotes = notes,
            AiSummary = aiSummary,
        };
    }

    /// <summary>
    /// Always returns one or two notes: the stem relation note only when an entry was found, then a
    /// branch note stating whether or not the six-harmony pair holds.
    /// </summary>
    private static IReadOnlyList<string> BuildRelationshipNotes(JikkanKokuoEntry? relation, bool isLiuHe)
    {
        List<string> notes = [];
        if (relation != null)
        {
            notes.Add($"日干同士の十干剋応は「{relation.Name}」（{relation.Rank}）の傾向です。{relation.Meaning}");
        }
        notes.Add(isLiuHe ? "日支同士が六合の関係にあり、穏やかに支え合いやすい傾向があります。" : "日支同士は六合の関係にはなく、日干の組合せを中心に読むとよい傾向です。");
        return notes;
    }

    /// <summary>
    /// Produces five lines: a heading, both day pillars, the stem relation or a no-data marker, the
    /// six-harmony result, and the shared chart's dun, ju number and yuan.
    /// </summary>
    private static string BuildCompatibilityAiSummary(
        GanZhi dayA,
        GanZhi dayB,
        JikkanKokuoEntry? relation,
        bool isLiuHe,
        KimonChart chart)
    {
        var builder = new StringBuilder();
        var dun = chart.Dun == Dun.Yang ? "陽遁" : "陰遁";
        // Any yuan other than Upper or Middle falls to the last label.
        var yuan = chart.Yuan switch
        {
            Yuan.Upper => "上元",
            Yuan.Middle => "中元",
            _ => "下元",
        };
        builder.AppendLine("【奇門遁甲相性サマリー】");
        builder.AppendLine($"対象者A 日柱={KanjiText.ToKanji(dayA)}／対象者B 日柱={KanjiText.ToKanji(dayB)}");
        builder.AppendLine($"日干同士の十干剋応: {(relation != null ? $"{relation.Name}（{relation.Rank}）" : "該当データなし")}");
        builder.AppendLine($"日支の六合: {(isLiuHe ? "成立" : "不成立")}");
        builder.AppendLine($"基準日時の共通盤: {dun}{chart.JuNumber}局・{yuan}");
        return builder.ToString();
    }
}
