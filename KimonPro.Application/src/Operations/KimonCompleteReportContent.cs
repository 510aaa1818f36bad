using KimonPro.Core.Domain;

namespace KimonPro.Application.Operations;

/// <summary>鑑定書に並べる1行（区分・項目・値・補足）</summary>
public sealed record KimonCompleteRow(string Group, string Label, string Value, string? Note);

/// <summary>鑑定書の本体</summary>
public sealed record KimonCompleteReportContent(
    string ReadingText,
    IReadOnlyList<KimonCompleteRow> Rows,
    DateOnly ScanFrom,
    IReadOnlyList<TakujitsuCandidate> Days,
    IReadOnlyList<HoiTimeSlot> TodaySlots);
