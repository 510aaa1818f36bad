/*
 * Records for one purpose's best directions and days, and for one day's scores, mark and notes.
 */
namespace KimonPro.Application.Operations;

public sealed record KimonTechoPurposeSummary(
    string PurposeLabel,
    IReadOnlyList<string> BestDirections,
    IReadOnlyList<KimonTakujitsuDayLine> BestDays);

public sealed record KimonTechoDayRow(
    DateOnly Date,
    string Weekday,
    string DunJu,
    IReadOnlyList<int> Scores,
    string Mark,
    string GoodFor,
    string TermNote);
